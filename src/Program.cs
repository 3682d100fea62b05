/*
 * Opens a USB device by vendor and product ID and configures it. It uploads a firmware file over a
 * bulk endpoint, then runs a fixed script of control transfers mixed with endpoint reads and
 * writes. Main does every step in order and shares the device and endpoint handles with DoRead and
 * DoWrite through static fields, so those two helpers work only after Main has opened the
 * endpoints. Control replies are printed next to the value each one is expected to match. After
 * the scripted exchange, Main alternates two writes and two reads forever, and only an exception
 * ends that path.
 */
using LibUsbDotNet;
using LibUsbDotNet.Main;
using System;
using System.IO;

namespace WiiSpeakTest
{
    class Program
    {
        // Usb device descriptor.
        public static UsbDeviceFinder MyUsbFinder = new UsbDeviceFinder(0x57e, 0x308);

        // Global variables
        public static int TRANFER_SIZE_READ = 256;
        /// <summary>
        /// Size of the zero-filled buffer that each DoWrite sends.
        /// </summary>
        public static int TRANFER_SIZE_WRITE = 512;
        /// <summary>
        /// Passed to both transfer queues as the maximum number of outstanding transfers.
        /// </summary>
        public static readonly int TRANFER_MAX_OUTSTANDING_IO = 6;
        /// <summary>
        /// Set by Main before any endpoint is opened, and used by every control transfer in the
        /// script.
        /// </summary>
        public static UsbDevice MyUsbDevice = null;

        private static DateTime mStartTime = DateTime.MinValue;

        /// <summary>
        /// Endpoint 1 in, opened as isochronous; DoRead reads from it.
        /// </summary>
        static private UsbEndpointReader ISOreader;
        /// <summary>
        /// Endpoint 2 out, bulk; it carries only the firmware upload.
        /// </summary>
        static private UsbEndpointWriter writer;
        /// <summary>
        /// Endpoint 3 out, opened with EndpointType.Bulk; DoWrite sends on it.
        /// </summary>
        static private UsbEndpointWriter ISOwriter;
        static private UsbTransferQueue transferQueueRead;

        static void Main(string[] args)
        {
            // Only the firmware chunk writes store and check their result here.
            ErrorCode ec = ErrorCode.None;

            try
            {
                // Find and open the usb device.
                MyUsbDevice = UsbDevice.OpenUsbDevice(MyUsbFinder);
                MyUsbDevice.Open();
                

                // If this is a "whole" usb device (libusb-win32, linux libusb-1.0)
                // it exposes an IUsbDevice interface. If not (WinUSB) the 
                // 'wholeUsbDevice' variable will be null indicating this is 
                // an interface of a device; it does not require or support 
                // configuration and interface selection.
                if (MyUsbDevice == null)
                    throw new Exception("Device Not Found.");

                IUsbDevice wholeUsbDevice = MyUsbDevice as IUsbDevice;
                if (!ReferenceEquals(wholeUsbDevice, null))
                {
                    // Select config #1
                    wholeUsbDevice.SetConfiguration(1);

                    // Claim interface #0.
                    wholeUsbDevice.ClaimInterface(0);
                }

                // Receives byte counts from the control transfers and firmware writes; nothing
                // reads it back.
                int dummy = -1;
                

                ISOreader = MyUsbDevice.OpenEndpointReader(ReadEndpointID.Ep01, 0, EndpointType.Isochronous);
                writer = MyUsbDevice.OpenEndpointWriter(WriteEndpointID.Ep02, EndpointType.Bulk);
                ISOwriter = MyUsbDevice.OpenEndpointWriter(WriteEndpointID.Ep03, EndpointType.Bulk);

                // Resets the input endpoint before the first read.
                ISOreader.Reset();

                // Qneue up some data transfer to the device output endpoint
                UsbTransferQueue queue = new UsbTransferQueue(ISOwriter, TRANFER_MAX_OUTSTANDING_IO, TRANFER_SIZE_WRITE, 5000, 64);
                transferQueueRead = new UsbTransferQueue(ISOreader, TRANFER_MAX_OUTSTANDING_IO, TRANFER_SIZE_READ, 5000, 32);

                // Under the USB standard, 0x01/0x0B is SET_INTERFACE sent to an interface, with
                // value 1 and index 0, which selects alternate setting 1 of interface 0; there is
                // no data stage, so respOne stays zero.
                byte[] respOne = new byte[1];

                // Setup Command Request 01 0B 0001 0000 0000
                var setupPacket03 = new UsbSetupPacket(0x01, 0x0B, 0x0001, 0x0000, 0x0000);

                // Send command
                MyUsbDevice.ControlTransfer(ref setupPacket03, respOne, 0, out dummy);

                Console.WriteLine("Reply: " + BitConverter.ToString(respOne));

                byte[] status = new byte[1];
                // 0x81/0x0A is the standard GET_INTERFACE request, which returns interface 0's
                // current alternate setting in one byte; after the previous step it should read
                // 01.
                var setupPacket04 = new UsbSetupPacket(0x81, 0x0A, 0x0000, 0x0000, 0x0001);
                dummy = -1;

                // Send command
                MyUsbDevice.ControlTransfer(ref setupPacket04, status, sizeof(byte), out dummy);
                Console.WriteLine("Reply (expecting 01): " + BitConverter.ToString(status));

                byte[] completed = new byte[1];
                // Vendor request addressed to the interface, host to device, with no data stage.
                var setupPacket05 = new UsbSetupPacket(0b0100_0001, 0x00, 0x0000, 0x0000, 0x0000);
                dummy = -1;

                // Send command
                MyUsbDevice.ControlTransfer(ref setupPacket05, completed, 0, out dummy);
                Console.WriteLine("Reply: " + BitConverter.ToString(completed));


                byte[] status2 = new byte[1];
                // Vendor device-to-host request 0x06 with a one-byte reply; the same request is
                // sent again as setupPacket08 after the upload.
                var setupPacket06 = new UsbSetupPacket(0b1100_0001, 0x06, 0x0000, 0x0000, 0x0001);

                // Send command
                MyUsbDevice.ControlTransfer(ref setupPacket06, status2, sizeof(byte), out dummy);
                Console.WriteLine("Reply (expecting 00): " + BitConverter.ToString(status2));


                // Read whole from the working directory; a missing file throws, and the catch
                // below ends the run.
                byte[] encodedFirmwareFile = File.ReadAllBytes(@"Firmware-WiiSpeak.bin");

                int firmwareChunkTransferSize = 1024;
                byte[] firmwareChunkTransfer = new byte[firmwareChunkTransferSize];
                // Sends the file in 1024-byte pieces. For a 2500-byte file, i runs 0, 1024 and
                // 2048, giving chunks of 1024, 1024 and 452 bytes; an empty file sends nothing.
                // The reused buffer keeps old bytes past sizeOfCurrentChunk, but only
                // sizeOfCurrentChunk bytes are written.
                for (int i = 0; i < encodedFirmwareFile.Length; i += firmwareChunkTransferSize)
                {                    
                    int sizeOfCurrentChunk = firmwareChunkTransferSize;
                    // If our current chunk is going to index out of bounds, set to the remainder of the buffer
                    if (i + firmwareChunkTransferSize > encodedFirmwareFile.Length)
                        sizeOfCurrentChunk = (encodedFirmwareFile.Length - i);

                    Buffer.BlockCopy(encodedFirmwareFile, i, firmwareChunkTransfer, 0, sizeOfCurrentChunk);
                    ec = writer.Write(firmwareChunkTransfer, 0, sizeOfCurrentChunk, 5000, out dummy);
                    // A failed chunk stops the upload by throwing, so every later step is skipped.
                    if (ec != ErrorCode.None) throw new Exception("Firmware upload failed: " + ec);
                }
                


                // Same request as setupPacket06, reusing status2; after the upload the expected
                // value changes from 00 to 01.
                var setupPacket08 = new UsbSetupPacket(0b1100_0001, 0x06, 0x0000, 0x0000, 0x0001);

                // Send command
                MyUsbDevice.ControlTransfer(ref setupPacket08, status2, sizeof(byte), out dummy);
                Console.WriteLine("Reply (expecting 01): " + BitConverter.ToString(status2));

                // Never modified, so every DoWrite sends the same all-zero buffer.
                byte[] isoOutBuffer = new byte[TRANFER_SIZE_WRITE];
                // From here the script mixes reads and writes in a fixed pattern between control
                // transfers.
                DoRead();
                DoRead();

                DoWrite(isoOutBuffer);
                DoWrite(isoOutBuffer);

                DoRead();
                DoRead();


                DoWrite(isoOutBuffer);



                //Setup Command Request
                byte[] unknownYetDataPac2 = new byte[10] { 0x9a, 0x02,    0x00,0x00,0x00, 0x00, 0x00,0x00,  0x00,0x00 };
                // Vendor host-to-device request 0x01 with a 10-byte data stage; packet2 is reused
                // later to send each following 10-byte payload.
                var packet2 = new UsbSetupPacket(0b0100_0001, 0x01, 0x0000, 0x0000, 0x000a);

                // Send command
                MyUsbDevice.ControlTransfer(ref packet2, unknownYetDataPac2, unknownYetDataPac2.Length, out dummy);

                DoWrite(isoOutBuffer);

                DoRead();
                DoRead();
                DoWrite(isoOutBuffer);


                // Filled by vendor device-to-host request 0x02, which reads 10 bytes; the reply is
                // printed so it can be compared with the payload last sent through packet2.
                byte[] data0114 = new byte[10];
                //response
                var response0114 = new UsbSetupPacket(0b1100_0001, 0x02, 0x0000, 0x0000, 0x000a);
                MyUsbDevice.ControlTransfer(ref response0114, data0114, data0114.Length, out dummy);
                Console.WriteLine("Reply (expecting repeat): " + BitConverter.ToString(data0114));



                DoWrite(isoOutBuffer);
                DoRead();
                DoRead();
                DoWrite(isoOutBuffer);
                DoWrite(isoOutBuffer);
                DoRead();
                DoRead();
                DoWrite(isoOutBuffer);
                DoWrite(isoOutBuffer);
                DoRead();
                DoRead();
                DoWrite(isoOutBuffer);
                DoWrite(isoOutBuffer);
                DoRead();
                DoRead();
                DoWrite(isoOutBuffer);
                DoWrite(isoOutBuffer);








                // Keeps the same first byte as the earlier payload; the last byte steps through
                // 01, 02 and 03 across this payload and the next two.
                byte[] unknownYetDataPac3 = new byte[10] { 0x9a, 0x03,    0x00, 0x00, 0x00, 0x00, 0x00, 0x00,    0x00, 0x01 };
                MyUsbDevice.ControlTransfer(ref packet2, unknownYetDataPac3, unknownYetDataPac3.Length, out dummy);


                DoRead();
                DoRead();
                DoWrite(isoOutBuffer);
                DoWrite(isoOutBuffer);

                DoRead();

                // Reuses response0114 and data0114, which overwrites the previous reply.
                MyUsbDevice.ControlTransfer(ref response0114, data0114, data0114.Length, out dummy);
                Console.WriteLine("Reply (expecting repeat): " + BitConverter.ToString(data0114));

                DoRead();
                DoWrite(isoOutBuffer);

                DoWrite(isoOutBuffer);
                DoRead();
                DoRead();
                DoWrite(isoOutBuffer);
                DoWrite(isoOutBuffer);
                DoRead();

                byte[] unknownYetDataPac4 = new byte[10] { 0x9a, 0x00,    0x00, 0x01, 0x00, 0x00, 0x00, 0x00,    0x00, 0x02 };
                MyUsbDevice.ControlTransfer(ref packet2, unknownYetDataPac4, unknownYetDataPac4.Length, out dummy);

                DoRead();

                DoWrite(isoOutBuffer);
                DoWrite(isoOutBuffer);
                DoRead();


                MyUsbDevice.ControlTransfer(ref response0114, data0114, data0114.Length, out dummy);
                Console.WriteLine("Reply (expecting repeat): " + BitConverter.ToString(data0114));


                DoRead();
                DoWrite(isoOutBuffer);

                DoWrite(isoOutBuffer);
                DoRead();
                DoRead();
                DoWrite(isoOutBuffer);
                DoWrite(isoOutBuffer);
                DoRead();
                DoRead();


                byte[] unknownYetDataPac5 = new byte[10] { 0x9a, 0x0c,    0x00, 0x00, 0x00, 0x00, 0x00, 0x00,    0x00, 0x03 };
                MyUsbDevice.ControlTransfer(ref packet2, unknownYetDataPac5, unknownYetDataPac5.Length, out dummy);


                DoWrite(isoOutBuffer);

                DoWrite(isoOutBuffer);
                DoRead();
                DoRead();

                MyUsbDevice.ControlTransfer(ref response0114, data0114, data0114.Length, out dummy);
                Console.WriteLine("Reply (expecting repeat): " + BitConverter.ToString(data0114));

                // Has no exit condition, so Console.ReadLine below is reached only after an
                // exception.
                while (true)
                {
                    DoWrite(isoOutBuffer);
                    DoWrite(isoOutBuffer);
                    DoRead();
                    DoRead();
                }
            }
            catch (Exception ex)
            {
                // Prints the exception with its stack trace and then falls through to wait for
                // Enter.
                Console.WriteLine(ex.ToString());
            }
            Console.ReadLine();
        }


        /// <summary>
        /// Reads into a new TRANFER_SIZE_READ-byte buffer with a 5000 ms timeout and prints the
        /// whole buffer, so positions past bytesRead print as zeros. A failed read prints only an
        /// empty line and does not throw, so the script keeps going. No caller in Main uses the
        /// returned buffer.
        /// </summary>
        private static byte[] DoRead()
        {
            byte[] readBuf = new byte[TRANFER_SIZE_READ];
            Console.WriteLine("Read");
            int bytesRead = 0;
            ErrorCode ec = ISOreader.Read(readBuf, 5000, out bytesRead);
            if (ec != ErrorCode.None) Console.WriteLine();

            
            Console.WriteLine("Packet: " + BitConverter.ToString(readBuf));
            Console.WriteLine();
            return readBuf;
        }


        /// <summary>
        /// Writes the whole buffer to endpoint 3 with a 5000 ms timeout. A failure prints only an
        /// empty line and returns normally, so callers cannot tell that a write failed.
        /// </summary>
        private static void DoWrite(byte[] isoOutBuffer)
        {
            int bytesWrote = 0;
            ErrorCode ec = ISOwriter.Write(isoOutBuffer, 5000, out bytesWrote);
            if (ec != ErrorCode.None) Console.WriteLine();
        }
    }
}
