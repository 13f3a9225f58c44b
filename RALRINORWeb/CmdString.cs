// Constants that RALRINORWeb.API reads. Where the values come from:
// - SuccessCode "89": API's own const SuccessCode has the same value.
// - CONTENT_TYPE / POST_METHOD: the form post that AuthAPI.ProcessAuth and PrinoLor.API make.
// - VivoCmdFact "5501": logged as "Command: 55 01"; byte [0] is the P2 command. SecurityResponse "5425":
//   logged as "Sent: 5425". KEYReuqestCommand "5565": the Spectrum call of the same step sends "5565".
// - Request parts (VM, MSCR, SER_NUM, SC, DEVID, DEVCER, ...): named after themselves, "name=" form
//   values joined by SEP, as the request lines build them ("DEVID" + "=" + serial + SEP + "DEVCER" + "=").
// - The other device ids and function ids: none shown; chosen to be distinct and consistent with use.
// - URLs: settings. KeyHost is the key host's base URL (default: the test host the code names);
//   a run points it at this machine. Test hosts sit under "test/" below it.
namespace RALRINORWeb
{
    public static class CmdString
    {
        /// <summary>
        /// KeyHost is a mutable setting, and the URL properties below read it on every access, so
        /// changing it at run time redirects all of them. It must end in "/": with KeyHost "h/",
        /// GetCustomKeys_Portal is "h/test/api/GetCustomKeys".
        /// </summary>
        public static string KeyHost = "https://keyhost.example/";
        public static string KeyHostTest => KeyHost + "test/";
        // the VP3300 key server of device_startRALRINOR (VP3300_device.cs), a setting likewise
        public static string KeyServer = "https://keyserver.example/";

        public static string GetCustomKeys_Portal => KeyHostTest + "api/GetCustomKeys";
        public static string GetCustomKeys_Portal_Prod => KeyHost + "api/GetCustomKeys";
        public static string GetCustomKeys_Portal_Mfg => KeyHost + "mfg/api/GetCustomKeys";
        public static string GetCustomKeys_Portal_Test_v2 => KeyHostTest + "api/v2/GetCustomKeys";
        public static string GetCustomKeys_Portal_Prod_v2 => KeyHost + "api/v2/GetCustomKeys";
        public static string GetCustomKeys_Portal_Mfg_v2 => KeyHost + "mfg/api/v2/GetCustomKeys";
        /// <summary>
        /// A relative path kept const; JsonRALRINOR joins it to KeyHost, not to KeyHostTest.
        /// </summary>
        public const string ProcessJson = "api/ProcessJson";
        public static string JsonRALRINOR => KeyHost + ProcessJson;
        public static string CALE_Sandbox_Test => KeyHostTest + "api/CALE";
        public static string CALE_Cert_Prod => KeyHost + "api/CALE";

        public const string CONTENT_TYPE = "application/x-www-form-urlencoded";
        public const string POST_METHOD = "POST";
        public const string SUCCESS = "SUCCESS";
        public const string SuccessCode = "89";
        public const string ERR_REMOTE_NAME_NOT_RESOLVED = "The remote name could not be resolved";

        /// <summary>
        /// VM, MSCR, SER_NUM and the SC values carry their own "=" or "&amp;". The DEV names do
        /// not, so callers add "=" and SEP themselves.
        /// </summary>
        public const string VM = "VM=";
        public const string MSCR = "&MSCR=";
        public const string SER_NUM = "SER_NUM=";
        public const string CertRALRINORJson = "CertRALRINORJson";
        public const string CertRALRINORLatest = "CertRALRINORLatest?";
        public const string CALERKMJson = "CALERKMJson";
        public const string SC = "SC=REQ&";
        public const string SCmanu = "SC=MANU&";
        public const string SCHSM = "SC=HSM&";
        public const string DEVID = "DEVID";
        public const string DEVCER = "DEVCER";
        public const string DEVCE2 = "DEVCE2";
        public const string DEVKR = "DEVKR";
        public const string DEVHK = "DEVHK";
        public const string DEVRES = "DEVRES";
        public const string DEVVD = "DEVVD";
        public const string SEP = "&";
        public const string COMMA = ",";

        /// <summary>
        /// FCIDG and CALEFuncID share one value, so a check by value cannot tell them apart.
        /// </summary>
        public const string FCIDG = "B9";
        public const string FCNGA = "27";
        public const string CALEFuncID = "B9";

        /// <summary>
        /// Two hex digits per byte: "5501" is command 55, sub-command 01.
        /// </summary>
        public const string VivoCmdFact = "5501";
        public const string VivoSending = "02";
        public const string VivoDefaultKeyRequest = "03";
        public const string VivoLoadKey = "04";
        public const string VivoVeriKey = "05";
        public const string KEYReuqestCommand = "5565";
        public const string KeyVerification = "5566";
        public const string SecurityCommandID = "5424";
        public const string SecurityResponse = "5425";
    }
}
