// Stand-in for the LibUsbDotNet package's device classes (not served here); since this machine has
// no USB, it lists a root hub and then the Wii Speak, the stand-ins of WiiSpeak.cs.
using LibUsbDotNet.Main;
using System.Collections.Generic;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        // New devices on each enumeration.
        public static List<UsbRegistry> AllLibUsbDevices
        {
            get
            {
                return new List<UsbRegistry>
                {
                    new UsbRegistry(0x1d6b, 0x0002, new RootHub()),
                    new UsbRegistry(0x057e, 0x0308, new WiiSpeak())
                };
            }
        }

        // The first listed device that the finder matches, opened; null when there is none.
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder usbDeviceFinder)
        {
            foreach (UsbRegistry usbRegistry in AllLibUsbDevices)
            {
                if (usbDeviceFinder.Check(usbRegistry) && usbRegistry.Device.Open())
                    return usbRegistry.Device;
            }
            return null;
        }

        // The stand-in device has no handle to open.
        public bool Open()
        {
            return true;
        }

        public abstract bool ControlTransfer(ref UsbSetupPacket setupPacket, byte[] buffer, int bufferLength, out int lengthTransferred);

        /// <summary>
        /// readBufferSize and endpointType are ignored in this stub, unlike LibUsbDotNet, which
        /// uses them for the reader's buffer and transfer type.
        /// </summary>
        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID, int readBufferSize, EndpointType endpointType)
        {
            return new UsbEndpointReader(this, (byte)readEndpointID);
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID, EndpointType endpointType)
        {
            return new UsbEndpointWriter(this, (byte)writeEndpointID);
        }

        // One bulk or isochronous transfer on the endpoint at this address.
        internal abstract ErrorCode Transfer(byte endpointAddress, byte[] buffer, int offset, int count, out int transferLength);
    }

    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceID);
    }

    public class UsbRegistry
    {
        public UsbRegistry(int vid, int pid, UsbDevice device)
        {
            Vid = vid;
            Pid = pid;
            Device = device;
        }

        public int Vid { get; }

        public int Pid { get; }

        public UsbDevice Device { get; }
    }
}
