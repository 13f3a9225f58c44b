// Constants that SelnoLor.SMFG, SMSG and UMFG read. Where the values come from:
// - Command ids: the region titles around each use in SMFG.cs ("(0x44-0x01) - MASTER RESET",
//   "(0x44-0x03) - Delete All Certificates", "(0x44-0x02) - LOAD CERTIFICATE", "(0x52-0x01) - START
//   SECURE TASK", "(0x58-0x01) - GET CA CERT", "(0x58-0x04) - GET SubCA CERT"), as cmd+sub hex.
// - System ids: SMFG.GetDeviceCert's task ids, "72" and "AA" for the VP5300.
// - SCMD: start secure task is 52 01 (above); end secure task takes the next sub-command, 52 02.
// - NOT_PERMITTED, STR_NOT_INITIALIZED: no value shown; texts chosen to fit their use.
namespace SelnoLor
{
    public static class Constants
    {
        public static class InputReq
        {
            public static class MSG_STATUS
            {
                public const string NOT_PERMITTED = "NP";
            }
            public static class SYSTEM_ID
            {
                /// <summary>
                /// VP3300 and VP3300_ACA share "72", so a comparison by value treats them as the
                /// same device.
                /// </summary>
                public const string VP3300 = "72";
                public const string VP3300_ACA = "72";
                public const string VP5300 = "AA";
            }
            public static class COMMAND
            {
                /// <summary>
                /// Each value is the command byte followed by the sub-command byte, in hex.
                /// CMD_MASTERRESET and CMD_SIGN_MASTERRESET are the same command.
                /// </summary>
                public const string CMD_MASTERRESET = "4401";
                public const string CMD_SIGN_MASTERRESET = "4401";
                public const string CMD_SIGN_DELETEKEYS = "4403";
                public const string CMD_SIGN_VP3300 = "4402";
                public const string START_SECUREMFG = "5201";
                /// <summary>
                /// This is the sub-command byte of CMD_GET_CACERTIFICATE, so change both together.
                /// </summary>
                public const string GET_CA_CERTIFICATE_MAIN = "01";
                public const string CMD_GET_CACERTIFICATE = "5801";
                /// <summary>
                /// This is the sub-command byte of CMD_GET_CACERTIFICATE_SUB, so change both
                /// together.
                /// </summary>
                public const string GET_CA_CERTIFICATE_SUB = "04";
                public const string CMD_GET_CACERTIFICATE_SUB = "5804";
            }
        }
    }

    public static class SCMD
    {
        /// <summary>
        /// Same value as Constants.InputReq.COMMAND.START_SECUREMFG.
        /// </summary>
        public const string STARTSECURETASK = "5201";
        public const string ENDSECURETASK = "5202";
    }

    public static class StringConstant
    {
        public const string STR_NOT_INITIALIZED = "Not initialized: the command data is empty.";
    }
}
