// Stand-in for the LibUsbDotNet package's device classes (not served here); the one device it
// lists is the Wii Speak stand-in of WiiSpeak.cs, since this machine has no USB.
using LibUsbDotNet.Main;
using System.Collections.Generic;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        // A new Wii Speak on each enumeration.
        public static List<UsbRegistry> AllLibUsbDevices
        {
            get { return new List<UsbRegistry> { new UsbRegistry(new WiiSpeak()) }; }
        }

        // The stand-in device has no handle to open.
        public bool Open()
        {
            return true;
        }

        public abstract bool ControlTransfer(ref UsbSetupPacket setupPacket, byte[] buffer, int bufferLength, out int lengthTransferred);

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
        public UsbRegistry(UsbDevice device)
        {
            Device = device;
        }

        public UsbDevice Device { get; }
    }
}
