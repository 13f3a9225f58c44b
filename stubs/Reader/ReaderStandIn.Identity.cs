// Stand-in for the card reader device: device identity (firmware version, product type, serial number),
// answered in the layout each engine parses. Bytes an engine does not read are zero.
namespace IDTechSDK.Stubs
{
    public partial class ReaderStandIn
    {
        // VP3300 device_getFirmwareVersion: status [7], length [9..10], ASCII from [11].
        [P2(0x00, 0x04)]
        byte[] FirmwareVersionReply(Command c)
        {
            byte[] v = Ascii(FirmwareVersion);
            return Cat(new byte[7], new byte[] { 0x00, 0x00 }, BE16(v.Length), v);
        }

        // VP3300 device_getProductType: command echo [0..1], status [2], type from [3].
        [P2(0x01, 0x05)]
        byte[] ProductTypeReply(Command c)
        {
            return Cat(new[] { c.Cmd, c.Sub, (byte)0x00 }, Ascii(Model));
        }

        // VP3300 config_getSerialNumber: status [0], command echo [1..2], length [4..5], ASCII from [6].
        [P2(0xDF, 0xED)]
        byte[] VP3300SerialReply(Command c)
        {
            byte[] s = Ascii(SerialNumber);
            return Cat(new byte[] { 0x00, c.Cmd, c.Sub, 0x00 }, BE16(s.Length), s);
        }

        // NEO2 config_getSerialNumber ("internal" form): [4]=0x57 and [8]=0x07, status [13], length [14..15], ASCII from [16].
        [P2(0x12, 0x34)]
        byte[] NEO2SerialReply(Command c)
        {
            byte[] s = Ascii(SerialNumber);
            byte[] head = new byte[16];
            head[4] = 0x57; head[8] = 0x07;
            head[14] = (byte)(s.Length >> 8); head[15] = (byte)s.Length;
            return Cat(head, s);
        }
    }
}
