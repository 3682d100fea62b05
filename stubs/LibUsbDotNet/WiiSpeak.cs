// Stand-ins for the Wii Speak (USB 057e:0308) and a root hub listed before it, devices this machine
// lacks: plain devices whose replies are computed from what the program sends them.
using LibUsbDotNet.Main;
using System;

namespace LibUsbDotNet
{
    internal class WiiSpeak : UsbDevice, IUsbDevice
    {
        // The stand-in holds 64 KiB of firmware; a write past that times out.
        private const int FirmwareCapacity = 0x10000;

        private byte mAlternateSetting;
        private int mFirmwareLength;
        private byte[] mCommand = Array.Empty<byte>();
        private byte mRamp;

        /// <summary>
        /// Any configuration value is accepted here; a real device rejects one it does not have.
        /// </summary>
        public bool SetConfiguration(byte config)
        {
            return true;
        }

        public bool ClaimInterface(int interfaceID)
        {
            return true;
        }

        public override bool ControlTransfer(ref UsbSetupPacket setupPacket, byte[] buffer, int bufferLength, out int lengthTransferred)
        {
            lengthTransferred = 0;
            switch ((setupPacket.RequestType, setupPacket.Request))
            {
                case (0x01, 0x0B): // SET_INTERFACE
                    mAlternateSetting = (byte)setupPacket.Value;
                    return true;
                case (0x81, 0x0A): // GET_INTERFACE
                    return Reply(new[] { mAlternateSetting }, buffer, bufferLength, out lengthTransferred);
                case (0x41, 0x00):
                    return true;
                case (0xC1, 0x06): // 01 once firmware has arrived
                    return Reply(new[] { (byte)(mFirmwareLength > 0 ? 1 : 0) }, buffer, bufferLength, out lengthTransferred);
                case (0x41, 0x01): // keep the command
                    mCommand = buffer[..bufferLength];
                    lengthTransferred = bufferLength;
                    return true;
                case (0xC1, 0x02): // read back the last command
                    return Reply(mCommand, buffer, bufferLength, out lengthTransferred);
                default:
                    return false;
            }
        }

        private static bool Reply(byte[] reply, byte[] buffer, int bufferLength, out int lengthTransferred)
        {
            lengthTransferred = Math.Min(reply.Length, bufferLength);
            Array.Copy(reply, buffer, lengthTransferred);
            return true;
        }

        internal override ErrorCode Transfer(byte endpointAddress, byte[] buffer, int offset, int count, out int transferLength)
        {
            if (endpointAddress == 0x81)
            {
                // Microphone data: a rising byte ramp, continued from read to read.
                for (int i = offset; i < offset + count; i++)
                    buffer[i] = mRamp++;
            }
            else if (endpointAddress == 0x02)
            {
                if (mFirmwareLength + count > FirmwareCapacity)
                {
                    transferLength = 0;
                    return ErrorCode.IoTimedOut;
                }
                mFirmwareLength += count;
            }
            // Endpoint 0x03 takes the speaker data as it comes.
            transferLength = count;
            return ErrorCode.None;
        }
    }

    internal class RootHub : UsbDevice
    {
        // It takes none of the Wii Speak's requests.
        public override bool ControlTransfer(ref UsbSetupPacket setupPacket, byte[] buffer, int bufferLength, out int lengthTransferred)
        {
            lengthTransferred = 0;
            return false;
        }

        // It has none of the Wii Speak's endpoints, so nothing answers.
        internal override ErrorCode Transfer(byte endpointAddress, byte[] buffer, int offset, int count, out int transferLength)
        {
            transferLength = 0;
            return ErrorCode.IoTimedOut;
        }
    }
}
