/*
 * Reads X.509 certificate data into a plain property holder. ReadFile loads a file's bytes.
 * X509ReadFromByte parses bytes with X509Certificate2, copies selected fields into a CertInfo
 * supplied by the caller, and reports success as a bool instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace RALRINORUtility
{
    public class Cert
    {
        public Cert()
        {
        }
        /// <summary>
        /// Plain holder of certificate details; no property validates or depends on another.
        /// </summary>
        public class CertInfo
        {
            public CertInfo()
            {

            }
            public string Subject
            {
                get;
                set;
            }
            public string Issuer
            {
                get; set;
            }
            public int Version
            {
                get; set;
            }
            public DateTime ValidDate
            {
                get; set;
            }
            public DateTime ExpiryDate
            {
                get;set;
            }
            public string Thumbprint
            {
                get;
                set;
            }
            public string ThumbpSerialNumberrint
            {
                get;
                set;
            }
            public string SerialNumber
            {
                get; set;
            }
            public string FriendlyName
            {
                get;set;
            }
            public string EncodedKeyValue
            {
                get;
                set;
            }
            public int RawDataLength
            {
                get;
                set;
            }
            public string PublicKeyFormat
            {
                get;
                set;
            }
            public string CertStringValue
            {
                get;
                set; }
            public string CertXMLString
            {
                get;
                set;
            }
        }
        /// <summary>
        /// cert must already be a CertInfo instance, because the method only assigns its
        /// properties. Any exception is caught and returns false, whether it comes from Import on
        /// malformed data or from a null cert. Properties assigned before the failure keep their
        /// new values.
        /// </summary>
        public bool X509ReadFromByte(byte[] rawData,ref CertInfo cert)
        {
            try
            {
                X509Certificate2 x509 = new X509Certificate2();
                x509.Import(rawData);
                cert.Subject = x509.Subject;
                cert.Issuer = x509.Issuer;
                cert.Version = x509.Version;
                cert.ValidDate = x509.NotBefore;
                cert.ExpiryDate = x509.NotAfter;
                cert.Thumbprint = x509.Thumbprint;
                cert.SerialNumber = x509.SerialNumber;
                // FriendlyName gets the name of the public key's algorithm OID, not a name of the
                // certificate itself.
                cert.FriendlyName = x509.PublicKey.Oid.FriendlyName;
                cert.EncodedKeyValue = x509.PublicKey.EncodedKeyValue.Format(true);
                cert.PublicKeyFormat = x509.PublicKey.EncodedKeyValue.Format(true);
                cert.RawDataLength = x509.RawData.Length;
                cert.CertStringValue = x509.ToString(true);
                // ToString(true) gives the verbose multi-line description and ToString(false) the
                // short one, so CertXMLString holds plain text.
                cert.CertXMLString = x509.ToString(false);

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// Reads the file with one Read call into a buffer sized from the stream length, then
        /// closes the stream. FileMode.Open throws if the file does not exist.
        /// </summary>
        internal static byte[] ReadFile(string fileName)
        {
            FileStream f = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            int size = (int)f.Length;
            byte[] data = new byte[size];
            f.Read(data, 0, size);
            f.Close();
            return data;
        }
    }
}
