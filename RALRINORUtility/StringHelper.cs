/*
 * Converts between hex text, byte arrays and character codes, and packs the current UTC time into
 * hex fields. GetBytes and ParseHexWithComma both keep only characters that IsHexDigit accepts and
 * drop a final unpaired digit. They then read the remaining digits two at a time: GetBytes turns
 * each pair into a byte through HexToByte, while ParseHexWithComma keeps each pair as text. Each
 * method works only on its arguments or the clock, so no call order is required.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RALRINORUtility
{
    public class StringHelper : PKIWeb.StringHelper
    {
        public StringHelper()
        {
        }

        //convert integer to hexstring
        public string Formatx2(string value)
        {
            // Parses value as base 16 and prints it back as lowercase with at least two digits, so
            // "A" gives "0a" and "1FF" gives "1ff".
            string test = (Convert.ToInt32(value, 16)).ToString("x2");
            return test;
        }
        public string CleanStringArray(string hexstring)
        {
            // Runs of spaces produce empty items, which are skipped below, so "A  1f" becomes "0a
            // 1f".
            string[] arrayHex = hexstring.Split(' ');
            string tempString = "";
            StringBuilder tempData = new StringBuilder();

            //copy such that it would contain only hex values with which data will be sent.
            foreach (var item in arrayHex)
            {
                if (!string.IsNullOrEmpty(item.Trim()))
                {
                    int strLen = Convert.ToInt32(item.Trim(), 16);
                    tempData.Append(strLen.ToString("x2") + " ");
                }
            }
            tempString = tempData.ToString();
            // Removes the trailing separator; input with no tokens returns "".
            if (tempString.Length > 0)
                tempString = tempString.Substring(0, tempString.ToString().Length - 1);
            return tempString;
        }
        public byte[] GetBytes(string hexString)
        {
            string hexstr = "";
            // Separators and other non-hex characters are ignored, so "0A-ff" yields the bytes
            // 0x0A and 0xFF.
            foreach (var c in hexString)
            {
                if (IsHexDigit(c))
                    hexstr += c;
            }
            // With an odd digit count the last digit is discarded, so "ABC" yields the single byte
            // 0xAB.
            if (hexstr.Length % 2 > 0)
            {
                hexstr = hexstr.Substring(0, hexstr.Length - 1);
            }
            int byteLen = hexstr.Length / 2;
            byte[] bytes = new byte[byteLen];
            int ctr = 0;
            for (int y = 0; y < bytes.Length; y++)
            {
                var twoCharsArray = new[]
                {   
                    hexstr[ctr], 
                    hexstr[ctr + 1] };

                string twoChars = new string(twoCharsArray);
                bytes[y] = HexToByte(twoChars);

                ctr += 2;
            }
            return bytes;
        }
        public string ConvertStringToHexString(string _regString)
        {
            string _newString = "";
            foreach (var c in _regString)
            {
                // Writes the UTF-16 code of each character in lowercase with at least two digits.
                // Codes above 0xFF produce more digits, so characters do not map to a fixed width.
                _newString += ((int)c).ToString("x2");
            }
            return _newString;
        }
        public byte ConvertHexToByte(string hex)
        {
            return HexToByte(hex);
        }

        public bool getHexStringFromBytes(byte[] arrayByte, ref string HexString)
        {
            try
            {
                string tmp = "";
                for (int ctr = 0; ctr < arrayByte.Count(); ctr += 1)
                {
                    // The byte goes through its decimal text and back before formatting. The
                    // result is appended, so any text already in HexString is kept.
                    int a = int.Parse(arrayByte[ctr].ToString());
                    tmp = a.ToString("x2");
                    HexString += tmp;
                }
                return true;

            }
            catch (Exception ex)
            {
                // Any exception, such as a null array, is reported as false; digits appended
                // before the failure stay in HexString.
                return false;
            }

        }
        public string ArrayToString(string[] arrayString)
        {
            string strHex = "";
            for (int ctr = 0; ctr < arrayString.Count(); ctr++)
            {
                // Joins the items with no separator between them.
                strHex += arrayString[ctr].ToString();
            }
          return strHex;

        }

        public bool ArrayByteToArrayHex(byte[] arrayByte, ref string[] arrayHex)
        {
            try
            {
                int ctr = 0;

                while (ctr < arrayByte.Count())
                {
                    int a = int.Parse(arrayByte[ctr].ToString());
                    // Appends to the existing slot with the same index, so arrayHex must already
                    // have at least as many slots as arrayByte. If it is shorter, the out-of-range
                    // error is caught and false is returned, but earlier slots have already been
                    // changed.
                    arrayHex[ctr] += a.ToString("x2");
                    ctr++;
                }
                // An empty byte array returns false even though nothing failed.
                return ctr > 0;

            }
            catch (Exception ex)
            {
                return false;
            }

        }


        public string ParseHexWithComma(string hexString)
        {
            string hexstr = "";
            string commaHex = "";
            foreach (var c in hexString)
            {
                if (IsHexDigit(c))
                    hexstr += c;
            }
            if (hexstr.Length % 2 > 0)
            {
                hexstr = hexstr.Substring(0, hexstr.Length - 1);
            }
            int byteLen = hexstr.Length / 2;
            string[] bytes = new string[byteLen];
            int ctr = 0;
            string twoChars = "";
            for (int y = 0; y < bytes.Length; y++)
            {
                var twoCharsArray = new[]
                {
                    hexstr[ctr],
                    hexstr[ctr + 1] };

                twoChars = new string(twoCharsArray);

                // Pairs keep the case they had in the input and are joined by single spaces, so
                // "ab,CD" gives "ab CD".
                commaHex += twoChars + " ";
                ctr += 2;
            }
            if (commaHex.Length > 0)
                commaHex = commaHex.Substring(0, commaHex.Length - 1);
            return commaHex;
        }



        private static bool IsHexDigit(char c)
        {
            int numChar;
            int codeOfZero = Convert.ToInt32((char)0x30);
            int codeOfA = Convert.ToInt32((char)0x41);
            // Upper-casing first lets 'a' to 'f' pass the same range test as 'A' to 'F'.
            c = char.ToUpper(c);
            numChar = Convert.ToInt32(c);
            if (numChar >= codeOfZero && numChar < codeOfZero + 10)
                return true;
            if (numChar >= codeOfA && numChar < codeOfA + 6)
                return true;
            return false;
        }

        private static byte HexToByte(string hex)
        {
            // Only one or two characters are accepted; byte.Parse still throws a FormatException
            // for non-hex characters.
            if (hex.Length > 2 || hex.Length <= 0)
                throw new ArgumentException(ErrorMessage.ONLY_HEXDIGITS_ARE_ALLOWED);
            byte newByte = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
            return newByte;
        }

        public static string ASCIItoHex(string Value)
        {
            StringBuilder strHex = new StringBuilder();
            foreach (char c in Value)
            {
                // The cast keeps only the low 8 bits of each character; each byte is written as
                // two uppercase digits.
                byte x = (byte)c;
                strHex.Append(string.Format("{0:X2}", x));
            }
            return strHex.ToString();
        }
        public static string getUTCDateString()
        {
            DateTime date = DateTime.UtcNow;
            string year = date.Year.ToString();
            string hourDT, minDT, yearDT, moYR, mm, dd, dtx_all;
            short tt = short.Parse(date.Hour.ToString());
            hourDT = tt.ToString("x2");
            tt = short.Parse(date.Minute.ToString());
            minDT = tt.ToString("x2");
            yearDT = date.Year.ToString();
            moYR = "";
            // The four-digit year is split into its last two digits (moYR) and its first two
            // digits (yearDT), so the digit pairs 31 and 20 become "1f" and "14".
            tt = short.Parse(year.Substring(2, year.Length - 2));
            moYR = tt.ToString("x2");
            tt = short.Parse(year.Substring(0, year.Length - 2));
            yearDT = tt.ToString("x2");
            tt = short.Parse(date.Month.ToString());
            mm = tt.ToString("x2");
            tt = short.Parse(date.Day.ToString());
            dd = tt.ToString("x2");
            // The result is hour, minute, first year digits, last year digits, month and day, each
            // as two lowercase hex digits; for example, 13:05 starts the string with "0d05".
            dtx_all = hourDT + minDT + yearDT + moYR + mm + dd;
            return dtx_all;
        }
    }
}
