/*
 * Encrypts and decrypts strings with Triple DES in ECB mode and PKCS7 padding, keyed from
 * SiteGlobal.IDTechSecurityKey. With useHashing the key is the 16-byte MD5 hash of the key
 * string's UTF-8 bytes; without it the raw UTF-8 bytes are used, which must then be a valid Triple
 * DES key length (16 or 24 bytes) or setting Key throws. Encrypt emits Base64, EncryptHEX emits
 * hex through Common.getHexStringFromBytes, and Decrypt reads only the Base64 form, so both sides
 * must agree on encoding and on useHashing.
 */
namespace PKIWeb {
    using IDTechSDK;
    using System.Security.Cryptography;
    using System.Text;

    public class CryptorEngine {
        public CryptorEngine() {
        }

        public static string Encrypt(string toEncrypt, bool useHashing) {
            byte[] keyArray;
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);
            string key = SiteGlobal.IDTechSecurityKey;
            if (useHashing) {
                MD5CryptoServiceProvider crypto = new MD5CryptoServiceProvider();
                keyArray = crypto.ComputeHash(Encoding.UTF8.GetBytes(key));
                crypto.Clear();
            }
            else {
                keyArray = Encoding.UTF8.GetBytes(key);
            }
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
            byte[] cTransform = tdes.CreateEncryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return System.Convert.ToBase64String(cTransform, 0, cTransform.Length);
        }

        public static string EncryptHEX(string toEncrypt, bool useHashing) {
            byte[] keyArray;
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);
            string key = SiteGlobal.IDTechSecurityKey;
            if (useHashing) {
                MD5CryptoServiceProvider crypto = new MD5CryptoServiceProvider();
                keyArray = crypto.ComputeHash(Encoding.UTF8.GetBytes(key));
                crypto.Clear();
            }
            else {
                keyArray = Encoding.UTF8.GetBytes(key);
            }
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            byte[] cTransform = tdes.CreateEncryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            // Same cipher as Encrypt, only the output encoding differs, so this result cannot be
            // passed to Decrypt, which expects Base64.
            return Common.getHexStringFromBytes(cTransform);
        }


        public static string Decrypt(string cipherString, bool useHashing) {
            byte[] keyArray;
            // Spaces are turned back into '+', since form and URL decoding turn '+' into a space.
            string cipher = cipherString.Trim().Replace(" ", "+");
            // Missing '=' padding is restored: a 22-character string gives 22 % 4 = 2, so 2 '='
            // are appended to reach 24.
            if (((cipher.Length % 4) > 0)) {
                cipher = cipher.PadRight((cipher.Length + (4 - (cipher.Length % 4))), '=');
            }
            byte[] toEncryptArray = System.Convert.FromBase64String(cipher);
            string key = SiteGlobal.IDTechSecurityKey;
            if (useHashing) {
                MD5CryptoServiceProvider crypto = new MD5CryptoServiceProvider();
                keyArray = crypto.ComputeHash(Encoding.UTF8.GetBytes(key));
                crypto.Clear();
            }
            else {
                keyArray = Encoding.UTF8.GetBytes(key);
            }
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider {
                Key = keyArray,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
            // A wrong key or damaged input usually fails PKCS7 padding removal and throws
            // CryptographicException.
            byte[] cTransform = tdes.CreateDecryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length); tdes.Clear();
            return Encoding.UTF8.GetString(cTransform);
        }
    }
}
