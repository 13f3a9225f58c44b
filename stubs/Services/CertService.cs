// Stand-in for the remote PKI "CertService" SOAP web service, as reached through the generated client
// proxies PKIWeb.PKIService (test cloud), PKIWeb.PKIServiceMFG (production) and SelnoLor.PKIService.
// It does the service's work locally with StandInCA: signs device CSRs into certificates, signs command
// data (PKCS#7), and lists the client certificates it issued to a device. Inputs travel in the
// SecuredWebServiceHeader, as with the real service.
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Org.BouncyCastle.X509;

namespace StandIns
{
    public class WebServiceHeader
    {
        public string Username, Password, DeviceSerialNumber, CertSerialNumber, ProductName,
                      AuthenticatedToken, EchoMsg, DataContent;
    }

    public abstract class CertServiceCore
    {
        protected abstract WebServiceHeader Header { get; }

        static string Error(int code, string message) =>
            "<Error><ErrorCode>" + code + "</ErrorCode><ErrorMessage>" + message + "</ErrorMessage></Error>";

        static string ChildCert(string type, X509Certificate c) =>
            "<ChildCert><Type>" + type + "</Type><Subject>" + c.SubjectDN + "</Subject><Cert>" +
            StandInCA.Hex(c.GetEncoded()) + "</Cert></ChildCert>";

        string Sign(string csrHex, bool chain)
        {
            X509Certificate cert;
            try { cert = StandInCA.SignCsr(StandInCA.FromHex(csrHex), Header.DeviceSerialNumber); }
            catch (Exception e) { return Error(2, "Invalid CSR: " + e.Message.Split('\n')[0].Trim()); }
            return "<SigningCertMessage>" + ChildCert("Device", cert) +
                   (chain ? ChildCert("CA", StandInCA.Cert) : "") + "</SigningCertMessage>";
        }

        public string Signing(string csrHex) => Sign(csrHex, true);

        public string SigningSingleCert(string csrHex) => Sign(csrHex, false);

        public string MFGCommandSigning()
        {
            try { return StandInCA.SignPkcs7(StandInCA.FromHex(Header.DataContent)); }
            catch (FormatException) { return Error(3, "DataContent is not hex"); }
        }

        public string MSGSigning() => MFGCommandSigning();

        public string DeviceClientCerts()
        {
            X509Certificate[] certs = StandInCA.IssuedTo(Header.DeviceSerialNumber);
            if (certs.Length == 0)
                return "<ERROR><DESCRIPTION>No client certificate for device " + Header.DeviceSerialNumber + "</DESCRIPTION></ERROR>";
            return "<CERTS>" + string.Concat(certs.Select(c => "<CERT><SERIAL>" + c.SerialNumber + "</SERIAL><NAME>" +
                   c.SubjectDN + "</NAME><HEXVALUE>" + StandInCA.Hex(c.GetEncoded()) + "</HEXVALUE></CERT>")) + "</CERTS>";
        }
    }
}

namespace PKIWeb.PKIService
{
    public class SecuredWebServiceHeader : StandIns.WebServiceHeader { }

    public class CertService : StandIns.CertServiceCore
    {
        public SecuredWebServiceHeader SecuredWebServiceHeaderValue;
        protected override StandIns.WebServiceHeader Header => SecuredWebServiceHeaderValue;
    }
}

namespace PKIWeb.PKIServiceMFG
{
    public class SecuredWebServiceHeader : StandIns.WebServiceHeader { }

    public class CertService : StandIns.CertServiceCore
    {
        public SecuredWebServiceHeader SecuredWebServiceHeaderValue;
        protected override StandIns.WebServiceHeader Header => SecuredWebServiceHeaderValue;
    }
}

namespace SelnoLor.PKIService
{
    public class SecuredWebServiceHeader : StandIns.WebServiceHeader { }

    public class CertService : StandIns.CertServiceCore
    {
        public SecuredWebServiceHeader SecuredWebServiceHeaderValue;
        protected override StandIns.WebServiceHeader Header => SecuredWebServiceHeaderValue;

        // This proxy's MFGCommandSigning is typed XmlNode (the service returns an XML element).
        public new XmlNode MFGCommandSigning()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement e = doc.CreateElement("MFGCommandSigningResult");
            e.InnerText = base.MFGCommandSigning();
            return e;
        }
    }
}
