/*
 * Static helpers that build command frames for card readers and check their replies, working
 * mostly on hex strings. Hex-to-byte and byte-to-hex conversion sits under nearly every other
 * method. makeCommand wraps a hex body between 7B and 7D, adding a big-endian length and an LRC
 * and SUM trailer. makeCommandITP appends an XOR LRC to a 7B/7D-wrapped body, and grsiP1Command
 * builds a fixed 12-byte frame sealed with the table-driven CRC. On the reply side, raw response
 * bytes are mapped to result codes, checked for 31/32 package framing, or read as event
 * notifications. The only shared state is a handful of static fields (isSecureCommand,
 * mutexEnabled, mutex), which every caller in the process sees.
 */
using System;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Linq;
using System.Xml;
using System.Windows;

using System.Reflection;
using System.Threading;
using PKIWeb;

namespace IDTechSDK
{
    public partial class Common
    {
        /// <summary>
        /// Lookup table for the CRC. It is indexed by the high byte of the running CRC XORed with
        /// the next data byte, which is always a value from 0 to 255. Both CalculateCRC overloads
        /// read it, and nothing here writes to it.
        /// </summary>
        private static readonly int[] CrcTable = new int[]
        {
            0,
            4129,
            8258,
            12387,
            16516,
            20645,
            24774,
            28903,
            33032,
            37161,
            41290,
            45419,
            49548,
            53677,
            57806,
            61935,
            4657,
            528,
            12915,
            8786,
            21173,
            17044,
            29431,
            25302,
            37689,
            33560,
            45947,
            41818,
            54205,
            50076,
            62463,
            58334,
            9314,
            13379,
            1056,
            5121,
            25830,
            29895,
            17572,
            21637,
            42346,
            46411,
            34088,
            38153,
            58862,
            62927,
            50604,
            54669,
            13907,
            9842,
            5649,
            1584,
            30423,
            26358,
            22165,
            18100,
            46939,
            42874,
            38681,
            34616,
            63455,
            59390,
            55197,
            51132,
            18628,
            22757,
            26758,
            30887,
            2112,
            6241,
            10242,
            14371,
            51660,
            55789,
            59790,
            63919,
            35144,
            39273,
            43274,
            47403,
            23285,
            19156,
            31415,
            27286,
            6769,
            2640,
            14899,
            10770,
            56317,
            52188,
            64447,
            60318,
            39801,
            35672,
            47931,
            43802,
            27814,
            31879,
            19684,
            23749,
            11298,
            15363,
            3168,
            7233,
            60846,
            64911,
            52716,
            56781,
            44330,
            48395,
            36200,
            40265,
            32407,
            28342,
            24277,
            20212,
            15891,
            11826,
            7761,
            3696,
            65439,
            61374,
            57309,
            53244,
            48923,
            44858,
            40793,
            36728,
            37256,
            33193,
            45514,
            41451,
            53516,
            49453,
            61774,
            57711,
            4224,
            161,
            12482,
            8419,
            20484,
            16421,
            28742,
            24679,
            33721,
            37784,
            41979,
            46042,
            49981,
            54044,
            58239,
            62302,
            689,
            4752,
            8947,
            13010,
            16949,
            21012,
            25207,
            29270,
            46570,
            42443,
            38312,
            34185,
            62830,
            58703,
            54572,
            50445,
            13538,
            9411,
            5280,
            1153,
            29798,
            25671,
            21540,
            17413,
            42971,
            47098,
            34713,
            38840,
            59231,
            63358,
            50973,
            55100,
            9939,
            14066,
            1681,
            5808,
            26199,
            30326,
            17941,
            22068,
            55628,
            51565,
            63758,
            59695,
            39368,
            35305,
            47498,
            43435,
            22596,
            18533,
            30726,
            26663,
            6336,
            2273,
            14466,
            10403,
            52093,
            56156,
            60223,
            64286,
            35833,
            39896,
            43963,
            48026,
            19061,
            23124,
            27191,
            31254,
            2801,
            6864,
            10931,
            14994,
            64814,
            60687,
            56684,
            52557,
            48554,
            44427,
            40424,
            36297,
            31782,
            27655,
            23652,
            19525,
            15522,
            11395,
            7392,
            3265,
            61215,
            65342,
            53085,
            57212,
            44955,
            49082,
            36825,
            40952,
            28183,
            32310,
            20053,
            24180,
            11923,
            16050,
            3793,
            7920
        };

        /// <summary>
        /// Being static, this flag is one value shared by every caller in the process.
        /// </summary>
        public static bool isSecureCommand;

        /// <summary>
        /// Windows P/Invoke into user32 MessageBox; it returns the identifier of the button the
        /// user pressed.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MessageBox")]
        public static extern int MsgBox(IntPtr hwnd, string text, string caption, uint type);

        /// <summary>
        /// Every member of the class is static, so an instance carries no state.
        /// </summary>
        public Common()
        {
        }

        //Common function
        //BUILD COMMAND
        public static byte[] makeCommand(byte[] commandBodyData)
        {
            // Turns the bytes into an uppercase hex string and goes through the string overload,
            // so the bytes get the same 7B/length/LRC/SUM/7D framing and the same 01000200
            // pass-through.
            return makeCommand(getHexStringFromBytes(commandBodyData));
        }

        //Command for ITP
        public static byte[] makeCommandITP(byte[] commandBodyData)
        {
            // Converts the bytes to hex and delegates to the string overload, which adds the 7B/7D
            // wrapper and the trailing LRC byte.
            return makeCommandITP(getHexStringFromBytes(commandBodyData));
        }

        /// <summary>
        /// Maps a reply's frame byte and status byte to a RETURN_CODE by adding the status to a
        /// base chosen by the frame byte. Example: frame 0x66 with status 0x0A gives 0x100A, and
        /// frame 0x00 with status 0x0A gives 0x300A.
        /// </summary>
        public static RETURN_CODE getIDGError(byte frame, byte status)
        {
            // Any frame byte other than these three skips to the generic exception code, whatever
            // the status is.
            if (frame == 0xcc || frame == 0x66 || frame == 0x00)
            {
                // A zero status means success for all three accepted frame bytes, before any
                // offset is added.
                if (status == 0x00)
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                if (frame == 0xcc || frame == 0x66)
                {
                    return (RETURN_CODE)(0x1000 + status);
                }
                if (frame == 0x00)
                {
                    return (RETURN_CODE)(0x3000 + status);
                }
            }
            return RETURN_CODE.RETURN_CODE_EXCEPTION_ERROR;
        }

        // CRC calculation
        public static ushort CalculateCRC(byte[] data)
        {
            // The CRC starts at 0, so empty data returns 0.
            ushort crc = 0;
            int i = data.Length;
            int offset = 0;

            while (i-- > 0)
            {
                // The CRC's high byte XOR the data byte picks a table entry, which is XORed with
                // the CRC shifted left one byte. The shift happens in int, and the ushort cast
                // drops everything above bit 15, so the result equals the int overload's & 0xffff
                // version.
                crc = (ushort)(CrcTable[crc >> 8 ^ data[offset++]] ^ crc << 8);
            }

            return crc;
        }//end func

        //make command array with the input string
        public static byte[] makeCommandITP(string commandBodyData) //for ITP
        {
            // The 7B and 7D markers are added as hex text before conversion, so an invalid hex
            // character in the body makes getByteArray return an empty array. The indexing in
            // CalculateLRC then fails.
            var commandBodyDataArray = getByteArray("7B" + commandBodyData + "7D");

            // The framed buffer starts with 0x7B, so CalculateLRC takes its plain branch and XORs
            // every byte, markers included. Example: body 01 gives 7B^01^7D = 0x07, and the result
            // is 7B 01 7D 07.
            byte lrc = CalculateLRC(commandBodyDataArray, commandBodyDataArray.Length);

            byte[] newCommand = new byte[commandBodyDataArray.Length + 1];
            Array.Copy(commandBodyDataArray, newCommand, commandBodyDataArray.Length);
            newCommand[newCommand.Length - 1] = lrc;
            return newCommand;
        }

        //make command array with the input hex string
        public static byte[] makeCommand(string commandBodyData)
        {
            //CMD_SUM
            string CMD_SUM = Common.getSUM(commandBodyData);
            //CMD_LRC
            string CMD_LRC = Common.getLRC(commandBodyData);

            //CMD_BODY_LENGTH
            short commandBodyDataLength = (short)(commandBodyData.Length / 2);
            // The body length is written high byte first. Example: a 260-byte body gives 01 04, or
            // hex 0104.
            byte[] commandBodyLength = { 0x00, 0x00 };
            commandBodyLength[1] = (byte)(commandBodyDataLength & 0xFF);
            commandBodyLength[0] = (byte)((commandBodyDataLength >> 8) & 0xFF);
            string hexCommandBodyLength = getHexStringFromBytes(commandBodyLength);

            //Command with command leading header
            string commandWithCommandLeadingHeader = "";
            // A body that already begins with 01000200 is sent unchanged. The LRC and SUM above
            // are computed either way but go unused on this path.
            if (!commandBodyData.StartsWith("01000200"))
            {
                // The trailer order is LRC then SUM, which is the order checkLrcSum expects.
                // Example: body 0102 gives LRC 03, SUM 03 and frame 7B0002010203037D.
                commandWithCommandLeadingHeader = "7B" + hexCommandBodyLength + commandBodyData + CMD_LRC + CMD_SUM + "7D";
            }
            else
            {
                commandWithCommandLeadingHeader = commandBodyData;
            }

            // The length comes from the body's character count halved, so an odd last hex digit is
            // left out of the length and is also dropped by getByteArray.
            return getByteArray(commandWithCommandLeadingHeader);
        }

        //calculate SUM
        public static string getSUM(string strData)
        {
            // Starts from byte 0, so an empty or invalid hex string, which converts to an empty
            // array, throws IndexOutOfRangeException here.
            byte[] byteData = getByteArray(strData);
            byte[] sum = new byte[1];
            sum[0] = byteData[0];
            for (int i = 1; i < byteData.Length; i += 1)
            {
                // Byte addition wraps modulo 256. Example: 0xF0 + 0x20 gives 0x10.
                sum[0] += byteData[i];
            }

            return getHexStringFromBytes(sum);
        }

        //calculate LRC
        public static string getLRC(string strData)
        {
            // Same rule as getSUM: at least one valid hex byte is required, or indexing [0]
            // throws.
            byte[] byteData = getByteArray(strData);
            byte[] lrc = new byte[1];
            lrc[0] = byteData[0];
            for (int i = 1; i < byteData.Length; i += 1)
            {
                // XOR of every byte. Example: 12 34 56 gives 0x12^0x34^0x56 = 0x70.
                lrc[0] ^= byteData[i];
            }

            return getHexStringFromBytes(lrc);
        }

        public static string getDataLength(int length)
        {
            // X4 pads to at least four uppercase hex digits, so only 0 to 65535 give exactly two
            // bytes to swap.
            string strLength = length.ToString("X4");
            // Swaps the two bytes into little-endian order. Example: 300 becomes 012C, then 2C01.
            return strLength.Substring(0x2, 0x2) + strLength.Substring(0x0, 0x2);
        }

        public static string getTimeout(int value)
        {
            // Unlike getDataLength, this keeps big-endian order. Example: 300 gives 012C.
            return value.ToString("X4");
        }

        //From byte array to hex string
        public static string getHexStringFromBytes(byte[] byteArray)
        {
            if (byteArray == null)
            {
                // Null and empty input both give an empty string, never null.
                return "";
            }
            if (byteArray.Length == 0x00)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder(byteArray.Length * 2);
            foreach (byte b in byteArray)
            {
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }

        public static string getHexStringFromBytes(byte[] byteArray, int length)
        {
            if (byteArray == null)
            {
                return "";
            }
            if (byteArray.Length == 0x00)
            {
                return "";
            }
            // Only the first length bytes are converted. A length larger than the array throws,
            // and a negative length yields an empty string because the loop never runs.
            if (length == 0x00)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder(length * 2);
            for (int i = 0; i < length; i += 1)
            {
                sb.AppendFormat("{0:X2}", byteArray[i]);
            }
            return sb.ToString();
        }

        //From string to hex string
        public static string stringToHexString(string str)
        {
            byte[] byteData = new byte[str.Length];
            int index = 0;
            foreach (char c in str)
            {
                // Each char keeps only its low 8 bits. hexStringToString decodes as UTF-8, so only
                // ASCII text comes back unchanged after a round trip through both.
                byteData[index++] = (byte)c;
            }
            return getHexStringFromBytes(byteData);
        }

        //From hex string to string
        public static string hexStringToString(string str)
        {
            byte[] byteData = getByteArray(str);
            // Invalid UTF-8 sequences decode to the Unicode replacement character rather than
            // throwing.
            return System.Text.Encoding.UTF8.GetString(byteData);
        }

        //from Hex string to byte array
        public static byte[] getByteArray(string hex)
        {
            if (hex == null)
            {
                return new byte[0];
            }
            if (hex.Length == 0x00)
            {
                return new byte[0];
            }

            // Uppercasing first lets lowercase digits and a 0x prefix pass the range checks below.
            // Replace removes every 0X, not only a leading one.
            hex = hex.ToUpper();
            hex = hex.Replace("0X", "");

            int hexLength = 0x00;
            byte[] value = new byte[0x00];

            foreach (char c in hex)
            {
                // Any character outside 0-9 and A-F, such as a space, makes the whole result an
                // empty array; nothing is partly converted.
                if ((c < 0x30) || (c > 0x46))
                {
                    return value;
                }

                if ((c > 0x39) && (c < 0x41))
                {
                    return value;
                }
            }

            hexLength = hex.Length;
            // Integer division sizes the array to whole pairs. Example: ABC gives a 1-byte array
            // holding 0xAB.
            value = new byte[hexLength / 2];
            for (int i = 0x00; i < hexLength; i += 2)
            {
                if ((i + 0x01) < hexLength)
                {
                    value[i / 2] = Convert.ToByte(hex.Substring(i, 0x02), 16);
                }
                else
                {
                    // Reached only for the last lone digit of an odd-length string, which is
                    // dropped.
                    return value;
                }
            }

            return value;
        }

        public static string getASCIIArray(string hex)
        {
            byte[] value = getByteArray(hex);
            // ASCII decoding turns bytes above 0x7F into question marks.
            return Encoding.ASCII.GetString(value);
        }

        public static int checkACK(byte[] cmdReturn)
        {

            // Reads the reply's byte at index 17, so the reply must hold at least 18 bytes. Zero
            // maps to 0, 0x66 maps to 1, and anything else maps to 2.
            if (cmdReturn[17] == 0x00)
            {
                return 0x00;
            }

            if (cmdReturn[17] == 0x66)
            {
                return 0x01;
            }

            return 0x02;
        }

        public static bool checkLrcSum(byte[] commandBodyData, byte[] lrcSum)
        {
            // Recomputes SUM and LRC over the body with the same helpers makeCommand uses. An
            // empty body throws inside them.
            string sum_checksum = getSUM(string.Concat(commandBodyData.ToArray().Select(b => b.ToString("X2")).ToArray())).ToUpper();
            string lrc_checksum = getLRC(string.Concat(commandBodyData.ToArray().Select(b => b.ToString("X2")).ToArray())).ToUpper();
            string checksum = string.Concat(lrcSum.ToArray().Select(b => b.ToString("X2")).ToArray()).ToUpper();

            // lrcSum must hold exactly the LRC byte then the SUM byte, the same order makeCommand
            // writes them. Example: body 01 02 needs lrcSum 03 03.
            return (lrc_checksum + sum_checksum).Equals(checksum);
        }

        //P1 commands

        public static byte[] grsiP1Command(byte command, byte sub, byte d1, byte d2)
        {
            // Fixed 12-byte frame: a 4-byte header, a big-endian body length of 4, the four caller
            // bytes, and two CRC slots zeroed until filled below.
            byte[] cmdBytes = new byte[12]
            {
                0x4D,   //'M',
                0x53,	//'S',
                0x52,	//'R',
                0x20,	//' ',
                0x00,	//commBodyLength_2,
                0x04,	//commBodyLength_1,
                command,
                sub,
                d1,
                d2,
                0x00,//crc_16_2,
                0x00	//crc_16_1
            };
            // The CRC covers the first 10 bytes only, excluding its own two slots.
            int crc_16 = CalculateCRC(cmdBytes, cmdBytes.Length - 2);
            // The CRC is stored low byte first, the opposite of the length field's order. Example:
            // CRC 0x1234 is written as 34 12.
            cmdBytes[cmdBytes.Length - 2] = (byte)(crc_16 & 0xff);
            cmdBytes[cmdBytes.Length - 1] = (byte)((crc_16 & 0xff00) >> 8);

            return cmdBytes;
        }

        public static int CalculateCRC(byte[] Buffer, int Len)
        {
            int CRC = 0;
            int x = 0;
            while (Len-- > 0)
            {
                // The & 0xff guards the index against sign extension and the & 0xffff keeps the
                // CRC to 16 bits, giving the same result as the ushort overload for Len equal to
                // the array length.
                CRC = (CrcTable[(CRC >> 8) ^ (Buffer[x] & 0xff)] ^ (CRC << 8)) & 0xffff;
                x++;
            }
            return CRC;
        }

        public static byte CalculateLRC(byte[] Buffer, int Len)
        {
            byte LRC = 0;
            // Reads Buffer[1] and Buffer[Len-1] on every call, so Len must be at least 2 and no
            // larger than the buffer.
            if ((Buffer[0] == 0x41) && (Buffer[1] == 0x31) && (Buffer[Len - 1] == 0x00))
            {
                // In this branch the first five bytes are left out and the XOR runs from index 5
                // to Len-1. The trailing zero byte does not change the result.
                LRC = Buffer[5];
                for (int x = 6; x < Len; x++)
                {
                    LRC ^= Buffer[x];
                }
            }
            else
            {
                // Plain XOR of every byte in the first Len bytes.
                LRC = Buffer[0];
                for (int x = 1; x < Len; x++)
                {
                    LRC ^= Buffer[x];
                }
            }
            return LRC;
        }

        private static bool tagLookup(byte[] val, int len)
        {
            // Accepts only a length of 1 with a zero first byte, then checks the byte after it
            // against the ranges 0x01 to 0x18 and 0x1a to 0x1c, and the single value 0x1e.
            if (len != 1)
            {
                return false;
            }

            if (val[0] != 0x00)
            {
                return false;
            }

            byte b = val[1];
            if ((b >= 0x01) && (b <= 0x18))
            {
                return true;
            }

            if ((b >= 0x1a) && (b <= 0x1c))
            {
                return true;
            }

            if (b == 0x1e)
            {
                return true;
            }

            return false;
        }

        public static string byteToString(byte[] bytes, int start, int len)
        {
            string strResponse = string.Empty;
            int end = start + len;
            // The end is clamped to the array, so an overlong len yields a shorter string rather
            // than throwing. A negative start still throws.
            if (end > bytes.Length)
            {
                end = bytes.Length;
            }

            for (int i = start; i < end; ++i)
            {
                // Each byte becomes the char with the same code, 0 to 255, with no encoding
                // applied.
                strResponse += ((char)bytes[i]).ToString();
            }

            return strResponse;
        }

        //return bytes[start:start+len]
        public static byte[] subBytes(byte[] bytes, int start, int len)
        {
            // An out-of-range request returns the input array itself, not a copy and not a shorter
            // slice.
            if ((start + len) > bytes.Length)
            {
                return bytes;
            }

            byte[] subBytes = new byte[len];

            for (int i = 0; i < len; i++)
            {
                subBytes[i] = bytes[i + start];
            }

            return subBytes;
        }

        //[Byte[] array1][Byte[] array2]
        public static byte[] combineByteArrays(byte[] array1, byte[] array2)
        {
            if (array1 == null && array2 == null)
            {
                return new byte[0];
            }

            // When only one array is non-null, that same array is returned rather than a copy.
            if (array1 == null && array2 != null)
            {
                return array2;
            }

            if (array1 != null && array2 == null)
            {
                return array1;
            }

            byte[] combinedArray = new byte[array1.Length + array2.Length];
            Array.Copy(array1, 0, combinedArray, 0, array1.Length);
            Array.Copy(array2, 0, combinedArray, array1.Length, array2.Length);
            return combinedArray;
        }

        /// <summary>
        /// Delay in ms seconds.
        /// </summary>
        public static void pause(int milliseconds)
        {
            // Blocks the calling thread for the whole delay.
            System.Threading.Thread.Sleep(milliseconds);
        }

        public static byte[] EncodeStringToBytes(string str)
        {
            if (str == null || str.Length == 0)
            {
                return new byte[0];
            }

            // ASCII encoding replaces any character above 0x7F with a question mark byte.
            return Encoding.ASCII.GetBytes(str);
        }

        /******************************************************************/
        /***                 Functions for NGA Commands                 ***/
        /******************************************************************/
        public static bool ParseXMLString(string XMLstring, string serialnum, string tagname, ref string[] certlist, ref string[] valuelist)
        {
            XmlNodeList xmlNodeList;
            XmlDocument xmlDoc = new XmlDocument();
            // Setting XmlResolver to null stops LoadXml from resolving external entities or DTDs.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(XMLstring);
            xmlNodeList = xmlDoc.GetElementsByTagName(tagname);
            int len = xmlNodeList.Count;
            // Both arrays are resized to the number of matching elements, so zero matches leave
            // them empty and the method returns false.
            Array.Resize(ref certlist, len);
            Array.Resize(ref valuelist, len);
            for (int i = 0; i <= (xmlNodeList.Count - 1); ++i)
            {
                //serialnum
                serialnum = xmlNodeList[i].ChildNodes.Item(0).InnerText.Trim();
                // Each matching element is expected to have at least three child nodes. Children 1
                // and 2 fill the two lists at the same index, and fewer children throws.
                certlist[i] = xmlNodeList[i].ChildNodes.Item(1).InnerText.Trim();
                valuelist[i] = xmlNodeList[i].ChildNodes.Item(2).InnerText.Trim();
            }

            // The result is true exactly when at least one element with the tag name was found.
            return (certlist.Length > 0) ? true : false;
        }

        public static bool CheckPackage(byte[] respBuf, int respLen, ref int respCode)
        {
            if (respLen > 0x00)
            {
                int start = 0x00;
                int len = 0x00;
                for (start = 0; start < respLen; start++)
                {
                    // Each package is a 0x31 marker, a 2-byte big-endian length N, N-1 data bytes,
                    // a 0x32 marker and one trailing byte: N+4 bytes in total.
                    if (respBuf[start] == 0x31)
                    {
                        short pkgLen = respBuf[start + 1];
                        pkgLen = (short)((pkgLen << 8) & 0xff00 | respBuf[start + 2]);
                        // Requires the package's trailing byte to lie inside respLen. Otherwise
                        // the buffer is treated as truncated.
                        if ((start + pkgLen + 3) > respLen - 1)
                        {
                            return false;
                        }

                        if (respBuf[start + pkgLen + 2] == 0x32)
                        {
                            // Moves start onto the trailing byte. The loop's start++ then moves to
                            // the byte after the package.
                            start = start + pkgLen + 3;
                            // Example: 31 00 02 AA 32 CC has N=2, adds 6 to len and matches
                            // respLen 6, so the method returns true.
                            len = len + pkgLen + 4;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                // Bytes outside any package are skipped but not counted, so any stray byte makes
                // len differ from respLen and the result false.
                if (len == respLen)
                {
                    return true;
                }
            }
            return false;
        }

        public static int CheckNGAResponse(byte[] respBuf, int respLen, ref int respCode)
        {
            if (respLen > 0x05)
            {
                short packageLen = respBuf[1];
                packageLen = (short)((((packageLen << 8) & 0xff00) | respBuf[2]));
                // The whole reply must be exactly a start byte, a 2-byte length, packageLen bytes,
                // a status byte and a 0x3b end byte. Example: packageLen 3 needs 8 bytes.
                if (respLen == packageLen + 5)
                {
                    // The 0x32 marker sits at index packageLen+2, just before the status byte.
                    if (respBuf[1 + packageLen + 1] == 0x32 && respBuf[respLen - 1] == 0x3b)
                    {
                        respCode = respBuf[3];
                        // respCode is built big-endian from bytes 3 and 4. Example: 00 12 gives
                        // 0x0012.
                        respCode = (((respCode << 8) & 0xff00) | respBuf[4]);
                        // The status byte sits at index 3+packageLen, between the 0x32 marker and
                        // the final 0x3b. Any status value other than the three tested here falls
                        // through to 0x05.
                        if (respBuf[3 + packageLen] == 0x30)
                        {
                            //ProcessSucceed
                            return 0x01;                             //Command Processed with Success
                        }
                        else if (respBuf[3 + packageLen] == 0x31)
                        {
                            if (packageLen == 0x01)
                            {
                                return 0x02;                          //Command Response Missing Error
                            }

                            return 0x03;                              //Command Processed with Errors
                        }
                        else if (respBuf[3 + packageLen] == 0x33)
                        {
                            return 0x04;                              //An Unexpected Response
                        }
                    }
                    return 0x05;                                      //Command Format Error
                }
                return 0x06;                                          //Command Length Error
            }
            return 0x00;                                              //Not a NGA command
        }

        //NOTIFICATIONS
        public static bool checkNotification(byte[] respI, ref EVENT_NOTIFICATION_Types Notification)
        {
            bool checkResult = false;
            // Fewer than 7 bytes can never pass the length check below, so the method returns
            // false early.
            if (respI.Length < 0x07)
            {
                return false;
            }

            if (0x01 == respI[0x00] && 0x03 == respI[respI.Length - 0x01] && respI.Length > 0x05)
            {
                short command_body_length = (short)(respI[0x01] & 0xff);
                command_body_length = (short)(((command_body_length << 8) & 0xff00) | (respI[0x02] & 0xff));
                // The body length is read big-endian from bytes 1 and 2 and must equal the total
                // length minus the 5 framing bytes. With a body length of 2, the reply is exactly
                // 7 bytes.
                bool valid_length = (respI.Length == command_body_length + 5);
                if (valid_length && (command_body_length == 2) && respI[0x03] == 0x3b && respI[0x04] == 0x4d)
                {
                    // The result reports only that the frame passed these checks. Notification is
                    // written only for the codes matched below and otherwise keeps the caller's
                    // value.
                    checkResult = true;

                    //return notification event
                    if (respI[0x05] == 0x00)
                    {
                        switch (respI[0x06])
                        {
                            case 0x00:
                                Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Card_Not_Seated;
                                break;
                            case 0x01:
                                Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Card_Seated;
                                break;
                            case 0x02:
                                Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Swipe_Card;
                                break;
                            case 0x03:
                                Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Insert_Card;
                                break;
                            case 0x04:
                                Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Remove_Card;
                                break;
                            case 0x05:
                                Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Card_Insert_Timeout;
                                break;
                            case 0x06:
                                Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Transaction_Timeout;
                                break;
                            case 0x07:
                                Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Card_Remove_Timeout;
                                break;
                        }
                    }
                    else if (respI[0x05] == 0x05 && respI[0x06] == 0x00)
                    {
                        Notification = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_Insert_Tap_Card;
                    }
                }
            }
            return checkResult;
        }

        public static int getTimeLastMillSeconds(DateTime begin, DateTime end)
        {
            // The cast drops fractional milliseconds. The result is negative when end is before
            // begin.
            return (int)(end - begin).TotalMilliseconds;
        }

        /******************************************************************/
        /***                       USER OPTIONS                         ***/
        /******************************************************************/

        #region USER OPTIONS
        public static bool mutexEnabled = false;
        /// <summary>
        /// Created unnamed and not owned, so it only synchronizes threads within this process.
        /// </summary>
        public static Mutex mutex = new Mutex();
        #endregion USER OPTIONS
    }
}//-end of namespace
