namespace PKIWeb {
    using System;
    using System.Linq;
    using System.Net;
    using System.Web;
    public static class SiteGlobal {
        public static bool isProduction = false;

        /// <summary>
        /// Runs once, before the first member access; changing isProduction later, for example
        /// through IsProductionIP, does not rerun it, so the URLs set here stay until a setter
        /// changes them.
        /// </summary>
        static SiteGlobal() {
            SiteUserName = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
            IDTechSecurityKey = "ID/TECH";
            if (isProduction) {
                SecureLockURL = "https://secure.mivoto.com/ScriptProcess.aspx";
                AuthServiceURL = "http://pki.wse.int.mivoto.com/PKIWeb/PKIServices/PKIServices.asmx";
                RegServiceURL = "http://pki.wse.int.mivoto.com/SPED_PKIService/PKIServices/PKIServices.asmx";
                RALRINORServiceURL = "http://pki.wse.int.mivoto.com/RALRINORWeb/PKIServices/PKIServices.asmx";
            }
            else {
                SecureLockURL = "https://secure.mivoto.com/ScriptProcess.aspx";
            }
        }

        public static string SiteUserName { get; set; }

        public static string SecureLockURL { get; set; }

        public static string AuthServiceURL { get; set; }

        public static string RegServiceURL { get; set; }

        public static string RALRINORServiceURL { get; set; }

        public static string IDTechSecurityKey { get; set; }

        public static bool IsProductionIP() {
            SecureLockURL = "https://secure.mivoto.com/ScriptProcess.aspx";
            try {
                IPAddress[] IPArr = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (IPAddress _address in IPArr) {

                    // The address text is matched with Contains, so any address whose text
                    // includes either pattern counts, even one with longer octets starting with
                    // the same digits; a match only ever sets the flag to true, never back to
                    // false.
                    if (_address.ToString().Contains("172.29.1") || _address.ToString().Contains("10.1.10.36")) {
                        {
                            isProduction = true;
                            SecureLockURL = "https://secure.mivoto.com/ScriptProcess.aspx";
                        }
                    }
                }
            }
            catch { }

            // If the host lookup throws, the exception is swallowed and the flag is returned as it
            // stood.
            return isProduction;
        }

    }
}
