/*
 * Converts between text, hex strings, byte arrays and '|'-separated hex lists. Several instance
 * methods filter input through IsHexDigit, drop a trailing unpaired digit and handle the rest as
 * two-character pairs, turning them into bytes with HexToByte where bytes are needed; the static
 * helpers produce uppercase hex from characters and a hex-encoded timestamp. The class has no
 * fields, so no state is kept between calls.
 */
namespace PKIWeb {
    using IDTechSDK;
    using System;
    using System.Linq;
    using System.Text;
    using System.Web;

    public class StringHelper {
        public StringHelper() {
        }
        /// <summary>
        /// Parses hex of any length and prints at least two lowercase digits: "A" becomes "0a",
        /// "1FF" stays "1ff"; non-hex text throws FormatException.
        /// </summary>
        public string Formatx2(string value) {
            int returnValue = Convert.ToInt32(value, 16);
            return returnValue.ToString("x2");
        }

        /// <summary>
        /// Blank items are skipped and each item becomes lowercase two-digit hex, so "a| 0F ||3"
        /// gives "0a|0f|03"; the last separator is then cut off.
        /// </summary>
        public string CleanStringArray(string hexstring) {
            string ret = "";
            string[] _arr = hexstring.Split(new char[] { '|' });
            StringBuilder sb = new StringBuilder();
            foreach (string key in _arr) {
                if (!string.IsNullOrEmpty(key.Trim())) {
                    int intValue = Convert.ToInt32(key.Trim(), 16);
                    sb = sb.Append(intValue.ToString("x2") + "|");
                }
            }
            ret = sb.ToString();
            if (ret.Length > 0)
                ret = ret.Substring(0, (ret.ToString().Length - 1));
            return ret;
        }

        /// <summary>
        /// Non-hex characters are discarded and an odd trailing digit is dropped, so "1A-2B-3"
        /// reduces to "1A2B" and yields {0x1A, 0x2B}.
        /// </summary>
        public byte[] GetBytes(string hexString) {

            string _hexString = "";
            foreach (char c in hexString) {
                if (IsHexDigit(c))
                    _hexString += c;
            }

            if ((_hexString.Length % 2) != 0) {
                _hexString = _hexString.Substring(0, _hexString.Length - 1);
            }

            byte[] Returnbytes = new byte[_hexString.Length / 2];
            int _offset = 0;
            for (int i = 0; i < Returnbytes.Length; i++) {
                string tempval = new string(new char[] { _hexString[_offset], _hexString[_offset + 1] });
                Returnbytes[i] = HexToByte(tempval);
                _offset = _offset + 2;
            }

            return Returnbytes;
        }

        public string ConvertStringToHexString(string _regString) {
            string str = "";
            for (int i = 0; i < _regString.Length; i++) {
                char c = _regString[i];
                // Each character code is written with at least two lowercase digits, so codes
                // above 0xFF widen the output: "A" followed by U+0100 gives "41100".
                str += ((int)c).ToString("x2");
            }
            return str;
        }

        public byte ConvertHexToByte(string hex) {
            return HexToByte(hex);
        }

        /// <summary>
        /// Appends to whatever HexString already holds, so callers pass an empty string to get only
        /// the bytes' hex; a null array makes Count throw, which is caught and returns false.
        /// </summary>
        public bool getHexStringFromBytes(byte[] arrayByte, ref string HexString) {
            try {
                string _str1 = "";
                for (int i = 0; i < arrayByte.Count(); i += 1) {
                    int number = int.Parse(arrayByte[i].ToString());
                    _str1 = number.ToString("x2");
                    HexString = HexString + _str1;
                }

                return true;

            }
            catch (System.Exception) {
                return false;
            }

        }

        public string ArrayToString(string[] arrayString) {
            string hexString = "";
            // Items are joined with no separator; a null item throws out of this method.
            for (int i = 0; i < arrayString.Count(); i += 1) {
                hexString += arrayString[i].ToString();
            }
            return hexString;
        }

        /// <summary>
        /// arrayHex must already have at least as many slots as arrayByte; each slot gets its
        /// byte's two-digit hex appended to any text it holds. A shorter array throws inside the
        /// loop and returns false with the earlier slots already changed.
        /// </summary>
        public bool ArrayByteToArrayHex(byte[] arrayByte, ref string[] arrayHex) {
            try {
                int byteCount = arrayByte.Count();
                for (int i = 0; i < byteCount; i += 1) {
                    int number = int.Parse(arrayByte[i].ToString());
                    arrayHex[i] += number.ToString("x2");
                }

            }
            catch (System.Exception) {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Filters like GetBytes but returns the pairs as text joined with '|': "0a,1b,2" gives
        /// "0a|1b".
        /// </summary>
        public string ParseHexWithComma(string hexString) {
            string _hexString = "";
            string regString = "";
            foreach (char c in hexString) {
                if (IsHexDigit(c))
                    _hexString += c;
            }

            if ((_hexString.Length % 2) != 0) {
                _hexString = _hexString.Substring(0, _hexString.Length - 1);
            }

            string[] _returnstrings = new string[_hexString.Length / 2];
            int _offset = 0;

            for (int i = 0; i < _returnstrings.Length; i++) {
                string tempval = new string(new char[] { _hexString[_offset], _hexString[_offset + 1] });
                regString = regString + tempval + "|";
                _offset = _offset + 2;
            }

            if (regString.Length > 0)
                regString = regString.Substring(0, regString.Length - 1);

            return regString;
        }

        /// <summary>
        /// A two-character input becomes one "0x"-prefixed item; longer input is cut into
        /// unprefixed two-character items without hex filtering, dropping a final odd character, so
        /// "abc" gives ["ab"]. Empty input yields an empty array.
        /// </summary>
        public bool StringToArray(string hexString, ref string[] arrayString) {


            string _hexString = "";
            bool boolResult = false;

            if (hexString.Length == 2) {
                Array.Resize(ref arrayString, 1);
                arrayString[0] = "0x" + hexString;
                boolResult = true;
                return boolResult;
            }

            _hexString = hexString;


            if ((_hexString.Length % 2) != 0) {
                _hexString = _hexString.Substring(0, _hexString.Length - 1);
            }

            int iArr = _hexString.Length / 2;

            Array.Resize(ref arrayString, iArr);

            string _number1 = "";
            string _number2 = "";
            char[] number = hexString.ToCharArray();


            int x = 0;
            for (int i = 0x00; i < iArr; i = i + 1) {
                _number1 = number[x].ToString();
                _number2 = number[x + 1].ToString();

                if (string.IsNullOrEmpty(_number1)) {
                    break;
                }
                if (string.IsNullOrEmpty(_number2)) {
                    break;
                }

                string tempval = new string(new char[] { number[x], number[x + 1] });
                arrayString[i] = tempval.ToString();
                x = x + 2;
            }

            boolResult = true;

            return boolResult;

        }

        /// <summary>
        /// Accepts 0-9 and A-F in either case, since the character is uppercased before the range
        /// checks.
        /// </summary>
        private static Boolean IsHexDigit(char c) {
            int iNumber;
            int Num0 = Convert.ToInt32('0');
            int numA = Convert.ToInt32('A');
            c = char.ToUpper(c);
            iNumber = Convert.ToInt32(c);
            if ((iNumber >= Num0) && (iNumber < (Num0 + 10))) {
                return true;
            }
            else {
                return (iNumber >= numA) && (iNumber < (numA + 6));
            }
        }

        private static Byte HexToByte(string hex) {
            // Rejects empty or longer-than-two input; Byte.Parse then throws FormatException for
            // non-hex characters.
            if (hex.Length > 2 || hex.Length <= 0) {
                throw new ArgumentException("hex must be 1 or 2 characters in length");
            }
            return Byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
        }

        public static String ASCIItoHex(String Value) {
            StringBuilder sb = new StringBuilder();
            for (int i = 0x00; i < Value.Length; i += 1) {
                // In the default unchecked context the cast keeps only the low 8 bits of each
                // character, and each byte is written as uppercase two-digit hex.
                byte bt = (byte)Value[i];
                sb = sb.Append(String.Format("{0:X2}", bt));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds six two-digit lowercase hex fields from the local clock (DateTime.Now): hour,
        /// minute, century, two-digit year, month and day; 14:05 gives "0e05" at the start, and a
        /// century of 20 is written as "14".
        /// </summary>
        public static string getUTCDateString() {
            DateTime now = DateTime.Now;
            string sYearFull = now.Year.ToString();
            var _hour = short.Parse(now.Hour.ToString());
            string sH = _hour.ToString("x2");
            var _minute = short.Parse(now.Minute.ToString());
            string sM = _minute.ToString("x2");
            string sYear = now.Year.ToString();
            string sYearLow = "";
            var _yearLow = short.Parse(sYearFull.Substring(2, sYearFull.Length - 2));
            sYearLow = _yearLow.ToString("x2");
            var _century = short.Parse(sYearFull.Substring(0, sYearFull.Length - 2));
            sYear = _century.ToString("x2");
            var _month = short.Parse(now.Month.ToString());;
            string sMonth = _month.ToString("x2");
            var _day = short.Parse(now.Day.ToString()); ;
            string sDay = _day.ToString("x2");

            return sH + sM + sYear + sYearLow + sMonth + sDay;
        }
    }
}
