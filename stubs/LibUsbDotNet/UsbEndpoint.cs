// Stand-in for the LibUsbDotNet package's endpoints (not served here): each transfer goes to the
// device that the endpoint was opened on, for the endpoint's address.
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public abstract class UsbEndpointBase
    {
        protected readonly UsbDevice mDevice;
        protected readonly byte mEndpointAddress;

        internal UsbEndpointBase(UsbDevice device, byte endpointAddress)
        {
            mDevice = device;
            mEndpointAddress = endpointAddress;
        }
    }

    public class UsbEndpointReader : UsbEndpointBase
    {
        internal UsbEndpointReader(UsbDevice device, byte endpointAddress) : base(device, endpointAddress)
        {
        }

        // The stand-in leaves no transfer pending, so there is nothing to clear.
        public bool Reset()
        {
            return true;
        }

        /// <summary>
        /// The timeout is ignored here and a transfer returns at once, where LibUsbDotNet waits up
        /// to timeout milliseconds.
        /// </summary>
        public ErrorCode Read(byte[] buffer, int timeout, out int transferLength)
        {
            return mDevice.Transfer(mEndpointAddress, buffer, 0, buffer.Length, out transferLength);
        }
    }

    public class UsbEndpointWriter : UsbEndpointBase
    {
        internal UsbEndpointWriter(UsbDevice device, byte endpointAddress) : base(device, endpointAddress)
        {
        }

        public ErrorCode Write(byte[] buffer, int offset, int count, int timeout, out int transferLength)
        {
            return mDevice.Transfer(mEndpointAddress, buffer, offset, count, out transferLength);
        }

        public ErrorCode Write(byte[] buffer, int timeout, out int transferLength)
        {
            return Write(buffer, 0, buffer.Length, timeout, out transferLength);
        }
    }

    public class UsbTransferQueue
    {
        // WiiSpeakTest only constructs it; its transfers go through the endpoints themselves.
        public UsbTransferQueue(UsbEndpointBase endpoint, int maxOutstandingIO, int bufferSize, int timeout, int isoPacketSize)
        {
        }
    }
}
