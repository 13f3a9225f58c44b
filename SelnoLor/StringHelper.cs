/*
 * Converts between text, hex strings, byte arrays and string arrays, and builds two kinds of UTC
 * time strings whose fields are each written as two hex digits. GetBytes and ParseHexWithComma
 * share one path: keep only the characters that pass IsHexDigit, drop a last unpaired digit, then
 * walk the digits in pairs. GetBytes parses each pair with HexToByte, while ParseHexWithComma
 * keeps the pair text. The class holds no state; instance methods need a StringHelper object,
 * while static ones such as ASCIItoHex are called directly, as SMSG does.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
namespace SelnoLor
{
    public class StringHelper
    {
        #region string array to hex array formater
        /// <summary>
        /// 文字列を変換x2
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string Formatx2(string value)
        {
            // Parses value as base 16 and writes it as lowercase with at least two digits, so "A"
            // becomes "0a"; text that is not hex throws FormatException.
            var result = Convert.ToInt32(value, 16).ToString("x2");
            return result;
        }

        /// <summary>
        /// 配列文字列から 16 進数に変換する メソッド
        /// </summary>
        /// <param name="hexstring"></param>
        /// <returns></returns>
        public string CleanStringArray(string hexstring)
        {
      
            // Splits on single spaces; the empty pieces left by repeated spaces are skipped after
            // trimming. For example, "a  1f 3" becomes "0a 1f 03", and a value above FF keeps all
            // its digits.
            string[] arrayStrings = hexstring.Split(' ');

            string jobStatsString = "";
            //StringBuilder or string builder is mutable
            StringBuilder stringBuilder = new StringBuilder();

            int i = 10;
            foreach (string eachItem in arrayStrings)
            {
                if (!string.IsNullOrEmpty(eachItem.Trim()))
                {
                    var value = Convert.ToInt32(eachItem.Trim(), 16); ;
             

                    stringBuilder.Append(value.ToString("x2") + " ");
                }
                i = i + 1;
            }
       
            jobStatsString = stringBuilder.ToString();

        
            // Drops the space left after the last value; empty input gives an empty string.
            jobStatsString = jobStatsString.TrimEnd(' ');
            return jobStatsString;
        }
        #endregion

        /// <summary>
        /// バイト配列を 16 進文字列に変換
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public byte[] GetBytes(string hexString)
        {
            // Turns hex text into bytes despite the summary. Non-hex characters are skipped, so
            // "0A-1b" gives { 0x0A, 0x1B }.
            var discarded = "";

            foreach (var c in hexString)
            {
                if (IsHexDigit(c))
                {
                    discarded += c;
                }
            }

            //Adjust the string if has odd amount of Chars (Sometimes the string read comes incomplete)
            if (discarded.Length % 2 != 0)
            {
                // A last unpaired digit is dropped, so "ABC" gives the single byte 0xAB.
                discarded = discarded.Substring(0, discarded.Length - 1);
            }

            var bytes = new byte[discarded.Length / 2];
            var j = 0;
            for (var i = 0; i < bytes.Length; i++)
            {
                var temp = new[] { discarded[j], discarded[j + 1] };
                var b = new string(temp);
                bytes[i] = HexToByte(b);

                j += 2;
            }
            return bytes;
        }

        public string ConvertStringToHexString(string _regString)
        {
            var result = "";

            var value = _regString;
            foreach (var c in value)
            {
                // Each character's code is written as uppercase hex of at least two digits, so
                // "AB" becomes "4142"; a code above 0xFF gives more digits.
                result += ((int)c).ToString("X2");
            }

            return result;
        }

        public byte ConvertHexToByte(string hex)
        {
            return HexToByte(hex);
        }

        /// <summary>
        /// Appends two lowercase digits per byte to whatever HexString already holds, so callers
        /// pass an empty string to get only these bytes; { 0x0A, 0xFF } adds "0aff". Any exception,
        /// such as a null array, gives false.
        /// </summary>
        public bool getHexStringFromBytes(byte[] arrayByte, ref string HexString)
        {
            try
            {
               
                string jobStatsString = "";
                int numberOfItems = arrayByte.Count();
                for (int i = 0; i < arrayByte.Count(); i++)
                {
                    var value = int.Parse(arrayByte[i].ToString());

                    jobStatsString = value.ToString("x2");
                    HexString = HexString + jobStatsString;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Joins the elements with no separator; a null element throws NullReferenceException.
        /// </summary>
        public static string ArrayToString(string[] arrayString)
        {
            string result = "";
            for (int i = 0; i < arrayString.Count(); i++)
            {
                result =result+    arrayString[i].ToString();
            }

            return result;
        }

        /// <summary>
        /// バイトレイアウト配列を配列文字列レイアウトに変換
        /// </summary>
        /// <param name="arrayByte"></param>
        /// <param name="arrayHex"></param>
        /// <returns></returns>
        public bool ArrayByteToArrayHex(byte[] arrayByte, ref string[] arrayHex)
        {
            // arrayHex must already have at least as many elements as arrayByte. Element i gets
            // the two lowercase digits of byte i appended. If arrayHex is too short, the exception
            // gives false, but the elements already written stay changed.
            try
            {
                int numberOfItems = arrayByte.Count();
                for (int i = 0; i < arrayByte.Count(); i++)
                {
                    var value = int.Parse(arrayByte[i].ToString());
                    arrayHex[i] = arrayHex[i] + value.ToString("x2");
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// パース 16 進カンマ「,」
        /// </summary>
        /// <returns></returns>
        public string ParseHexWithComma(string hexString)
        {
            // Same filtering and pairing as GetBytes, but keeps each pair as text with its case,
            // so "0A 1b 2" becomes "0A,1b".
            var discarded = "";
            string resultString = "";

            foreach (var c in hexString)
            {
                if (IsHexDigit(c))
                {
                    discarded += c;
                }
            }

            //Adjust the string if has odd amount of Chars (Sometimes the string read comes incomplete)
            if (discarded.Length % 2 != 0)
            {
                discarded = discarded.Substring(0, discarded.Length - 1);
            }

            var bytes = new string[discarded.Length / 2];
            var j = 0;
            for (var i = 0; i < bytes.Length; i++)
            {
                var temp = new[] { discarded[j], discarded[j + 1] };
                var b = new string(temp);
                resultString = resultString + b + ",";
                j += 2;
            }
            // Removes the comma after the last pair; input with no full pair gives an empty
            // string.
            if (resultString.Length > 0)
                resultString = resultString.Substring(0, resultString.Length - 1);
            return resultString;
        }

        /// <summary>
        /// 配列文字列を変換する
        /// </summary>
        /// <param name="hexString"></param>
        /// <param name="arrayString"></param>
        /// <returns></returns>
        public bool StringToArray(string hexString, ref string[] arrayString)
        {
            var discarded = "";
            bool result = false;

            // A two-character input grows the array to 12 elements, keeping existing elements and
            // leaving new ones null, and stores "00" plus the input at index 11, so "7F" gives
            // "007F".
            if (hexString.Length == 2)
            {
                 Array.Resize(ref arrayString, 12);
                arrayString[11] = "00" + hexString;
                result = true;
            }
            else
            {
                // Other input is not filtered for hex digits. An odd length loses its last
                // character, so "ABCDE" gives ["AB", "CD"], and empty input gives an empty array
                // with true.
                discarded = hexString;

                //Adjust the string if has odd amount of Chars (Sometimes the string read comes incomplete)
                if (discarded.Length % 2 != 0)
                {
                    discarded = discarded.Substring(0, discarded.Length - 1);
                }
                //----------------------------------------
                int numberOfItems = discarded.Length / 2;
                // The resize sets the array to exactly one element per pair, so earlier contents
                // beyond that count are lost.
                Array.Resize(ref arrayString, numberOfItems);
                char[] chars = hexString.ToCharArray();
                var charCount = chars.Count();
                int j = 0;
                for (int i = 0; i < numberOfItems; i++)
                {
                    string digitone = chars[j].ToString();
                    string digittwo = chars[j + 1].ToString();
                    if (string.IsNullOrEmpty(digitone))
                    {
                        break;
                    }
                    if (string.IsNullOrEmpty(digittwo))
                    {
                        break;
                    }
                    var temp = new[] { chars[j], chars[j + 1] };

                    var b = new string(temp);
                    arrayString[i] = b.ToString();
                    j += 2;
                }

                result = true;
            }
            return result;
           
        }

        #region Private Methods


        /// <summary>
        /// Accepts 0-9 and A-F in either case by uppercasing first and comparing character codes.
        /// </summary>
        private static bool IsHexDigit(char c)
        {
            var digit = 0;

            var zeroDig = Convert.ToInt32('0');
            var aDig = Convert.ToInt32('A');

            c = char.ToUpper(c);

            digit = Convert.ToInt32(c);

            //If c is a number between 0 and 9
            if ((digit >= zeroDig) && (digit < zeroDig + 10)) return true;

            //If c is a letter between A and F (considering c already as upper)
            if ((digit >= aDig) && (digit < aDig + 6)) return true;

            return false;
        }

        private static byte HexToByte(string hex)
        {
            // Takes one or two characters; byte.Parse with HexNumber accepts either case, and a
            // non-hex character throws FormatException.
            if (hex.Length > 2 || hex.Length <= 0)
                throw new ArgumentException("hex must be 1 or 2 characters in length");
            return byte.Parse(hex, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Writes each character's low byte as uppercase hex with no padding, so codes below 0x10
        /// give a single digit and the output width varies; "S1" gives "5331".
        /// </summary>
        public static string ASCIItoHex(string Value)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in Value)
            {
                Byte b = (Byte)c;
                sb.Append(String.Format("{0:X}", b));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds hour, minute, first two year digits, last two year digits, month and day, each as
        /// two uppercase hex digits, for 12 characters. For example, hour 14 gives "0E", minute 7
        /// gives "07", and year digits 20 give "14".
        /// </summary>
        public static string getUTCDateString()
        {
            DateTime utc = DateTime.UtcNow;
            string result;
            string timestart;
            string timeend;
            string yearfirstsectionutc;
            string yearfirstsectionutcend;
            string monthutc;
            string dateutc;
            result = utc.Year.ToString();
            timestart = Convert.ToInt16(utc.Hour.ToString()).ToString("X2");
            timeend = Convert.ToInt16(utc.Minute.ToString()).ToString("X2");
            yearfirstsectionutc = utc.Year.ToString();
            yearfirstsectionutcend = "";
            yearfirstsectionutcend = Convert.ToInt16(result.Substring(result.Length - 2)).ToString("X2");
            yearfirstsectionutc = Convert.ToInt16(result.Substring(0, result.Length - 2)).ToString("X2");
            monthutc = Convert.ToInt16(utc.Month.ToString()).ToString("X2");
            dateutc = Convert.ToInt16(utc.Day.ToString()).ToString("X2");
            string utcresult = timestart + timeend + yearfirstsectionutc + yearfirstsectionutcend + monthutc + dateutc;
            return utcresult;
        }
        #endregion

        /// <summary>
        /// Builds year, month, day, hour, minute and second, each as two uppercase hex digits, for
        /// 12 characters; month 12 gives "0C" and second 59 gives "3B".
        /// </summary>
        public static string getSMFG_TimeStamp1()
        {
            var dt = DateTime.UtcNow;
            string result;
            string diffyear ="";
            string monthutc;
            string dateutc;
            string timestart;
            string timeend;
            string secondtimeutc;

            result = dt.Year.ToString();
        

            string year = dt.Year.ToString();
            // For a four-digit year, Substring(2, Length - 2) takes the last two digits, which are
            // then written in hex.
            diffyear = Convert.ToInt16(result.Substring(2, result.Length - 2)).ToString("X2");
            Convert.ToInt16(result.Substring(0, result.Length - 2)).ToString("X2");
            monthutc = Convert.ToInt16(dt.Month.ToString()).ToString("X2");
            dateutc = Convert.ToInt16(dt.Day.ToString()).ToString("X2");
            timestart = Convert.ToInt16(dt.Hour.ToString()).ToString("X2");
            timeend = Convert.ToInt16(dt.Minute.ToString()).ToString("X2");
            secondtimeutc = Convert.ToInt16(dt.Second.ToString()).ToString("X2");
            string utcresult = diffyear + monthutc + dateutc + timestart + timeend + secondtimeutc;
            return utcresult;
        }
        }
}
