// Stand-in for the LibUsbDotNet package's value types (not served here): the members WiiSpeakTest uses.
namespace LibUsbDotNet.Main
{
    public class UsbDeviceFinder
    {
        private readonly int mVid;
        private readonly int mPid;

        public UsbDeviceFinder(int vid, int pid)
        {
            mVid = vid;
            mPid = pid;
        }

        public bool Check(UsbRegistry usbRegistry)
        {
            return usbRegistry.Vid == mVid && usbRegistry.Pid == mPid;
        }
    }

    public struct UsbSetupPacket
    {
        public byte RequestType;
        public byte Request;
        public short Value;
        public short Index;
        public short Length;

        public UsbSetupPacket(byte requestType, byte request, short value, short index, short length)
        {
            RequestType = requestType;
            Request = request;
            Value = value;
            Index = index;
            Length = length;
        }
    }

    /// <summary>
    /// In LibUsbDotNet this enum has many more error codes; this stub keeps only None and
    /// IoTimedOut.
    /// </summary>
    public enum ErrorCode
    {
        None,
        IoTimedOut
    }

    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81
    }

    public enum WriteEndpointID : byte
    {
        Ep02 = 0x02,
        Ep03 = 0x03
    }

    public enum EndpointType
    {
        Isochronous,
        Bulk
    }
}
