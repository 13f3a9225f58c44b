/*
 * Static helpers for a serial device protocol, built on hex-string conversion, where hex text and
 * byte arrays are converted back and forth. Outgoing frames are built by makeCommand,
 * makeCommandITP and grsiP1Command, which add an XOR LRC, an 8-bit additive sum or a 16-bit
 * nibble-table CRC. Incoming buffers are checked by CheckPackage, CheckNGAResponse,
 * checkNotification, checkACK and checkLrcSum, which match start, end and length fields and map
 * status bytes to Define codes. Most methods keep no state between calls; the static flags and
 * mutex are shared process-wide.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using System.Threading;

namespace PrinoLor
{
    /// <summary>
    /// All members are static, so nothing here is per-instance and any field change is seen by
    /// every caller.
    /// </summary>
    public class Common
    {
        // CRC 테이블
        static readonly int[] CrcTable = new int[16]
        {
            0x0000, 0xCC01, 0xD801, 0x1400,
            0xF001, 0x3C00, 0x2800, 0xE401,
            0xA001, 0x6C00, 0x7800, 0xB401,
            0x5000, 0x9C01, 0x8801, 0x4400
        };

        public static bool isSecureCommand = false;
        private static bool inPause = false;
        public static System.Threading.Mutex mutex = new Mutex();
        public static bool mutexEnabled = false;

        /// <summary>
        /// Binds the Win32 MessageBox function; the int returned is the id of the button the user
        /// pressed.
        /// </summary>
        [ DllImport("user32.dll", EntryPoint = "MessageBox") ]
        public static extern int MsgBox(IntPtr hwnd, String text, String caption, uint type);

        public static byte[] makeCommand(byte[] commandBodyData)
        {
            // Goes through a lowercase hex string and back; getByteArray uppercases first, so the
            // round trip keeps the bytes.
            return makeCommand(getHexStringFromBytes(commandBodyData));
        }

        public static byte[] makeCommandITP(byte[] commandBodyData)
        {
            // Same hex round trip as makeCommand(byte[]), then the ITP framing below.
            return makeCommandITP(getHexStringFromBytes(commandBodyData));
        }

        public static RETURN_CODE getIDGError(byte frame, byte status)
        {
            // A zero status maps to 0x100; otherwise frames 0x35 and 0xd3 give 1 + status, frame
            // 0xd5 gives 0xd3 + status, and any other frame gives 0xff. Example: frame 0x35 with
            // status 4 yields 5, and frame 0xd5 with status 2 yields 0xd5.
            return ((frame == 0x2f || frame == 0xd1) && (frame > 0xf3)) ? (RETURN_CODE)0xff :
                 status == 0 ? (RETURN_CODE)(0xff + 1) :
                 frame == 0x35 || frame == 0xd3 ? (RETURN_CODE)(0x01 + status) :
                 frame == 0xd5 ? (RETURN_CODE)(0xd3 + status) :
                  (RETURN_CODE)0xff;
        }
        // CRC 계산
        public static UInt16 CalculateCRC(byte[] data)
        {
            // Starts from 0 and shifts right, so an empty array yields 0.
            UInt16 FCS = 0;

            int length = data.Length;
            int i = 0;
            while (length > 0)
            {
                // Feeds the low nibble of the current byte first; the table lookup replaces the
                // four bits shifted out.
                FCS = (UInt16)((FCS >> 4) ^ CrcTable[(FCS ^ data[i]) & 0x0f]);
                // Then the high nibble, and only here does i advance. Example: {0x01} gives 0xCC01
                // after the first step, then 0x0CC0 ^ 0xCC01 = 0xC0C1.
                FCS = (UInt16)((FCS >> 4) ^ CrcTable[(FCS ^ (data[i++] >> 4)) & 0x0f]);
                length--;
            }
            return FCS;
        }

        public static byte[] makeCommandITP(String commandBodyData)
        {
            // Frames the body between bytes 0x25 and 0x28. The body must be valid hex, or
            // getByteArray returns an empty array and CalculateLRC fails on index 0.
            string commandData = "25" + commandBodyData + "28";

            byte[] combine = getByteArray(commandData);
            byte[] cmd = new byte[combine.Length + 1];
            byte LRC;

            // XOR
            LRC = CalculateLRC(combine, combine.Length);

            Array.Copy(combine, cmd, combine.Length);
            // The LRC is appended after 0x28. Example: body "31" gives 25 31 28, then 0x25 ^ 0x31
            // ^ 0x28 = 0x3C, so the result is 25 31 28 3C.
            cmd[cmd.Length - 1] = LRC;
            return cmd;
        }
        /// <summary>
        /// 전송할 바이트배열 만들기
        /// </summary>
        /// <param name="commandBodyData"></param>
        /// <returns></returns>
        public static byte[] makeCommand(String commandBodyData)
        {
            // Both checksums cover only the body bytes. They are computed even for bodies that are
            // sent unframed, so an empty body fails inside getSUM.
            String sum = getSUM(commandBodyData);
            string lrc = getLRC(commandBodyData);
            // Two hex characters make one byte; an odd trailing character is counted out here and
            // also dropped by getByteArray.
            Int16 length = (Int16)(commandBodyData.Length / 2);

            byte[] lengthByte = new byte[2];

            // The length is stored little-endian: low byte first.
            lengthByte[0] = (byte)(length & 0xff);
            lengthByte[1] = (byte)((length >> 8) & 0xff);

            String hexLength = getHexStringFromBytes(lengthByte);

            String cmd = "";

            // Only bodies whose first byte is 0x27 are framed as 25, length low, length high,
            // body, LRC, SUM, 28. Example: "2701" gives LRC 0x26 and SUM 0x28, so the result is 25
            // 02 00 27 01 26 28 28.
            if (commandBodyData.StartsWith("27"))
            {
                cmd = "25" + hexLength + commandBodyData + lrc + sum + "28";
            }
            else
            {
                // Any other body is sent as is, with no length or checksums.
                cmd = commandBodyData;
            }
            return getByteArray(cmd);
        }

        public static string getSUM(string strData)
        {
            string output = null;
            // Needs at least one valid hex byte, since byteData[0] is read unconditionally.
            byte[] byteData = getByteArray(strData);
            byte[] sum = new byte[1];

            sum[0] = byteData[0];
            // The byte sum wraps modulo 256. Example: "FF02" gives 0xFF + 0x02 = 0x101, which is
            // returned as "01".
            for (int i = 1; i < byteData.Length; i++)
                sum[0] += byteData[i];

            output = getHexStringFromBytes(sum);
            return output;
        }

        public static string getLRC(string strData)
        {
            string output = null;
            byte[] byteData = getByteArray(strData);
            byte[] lrc = new byte[1];

            lrc[0] = byteData[0];
            // XOR of all bytes. Example: "2701" gives 0x27 ^ 0x01, which is returned as "26".
            for (int i = 1; i < byteData.Length; i++)
                lrc[0] ^= byteData[i];

            output = getHexStringFromBytes(lrc);
            return output;
        }

        public static string getDataLength(int length)
        {
            // Gives exactly four digits only for 0 to 65535; the two byte pairs are then swapped
            // into little-endian order. Example: 258 becomes "0102", which is returned as "0201".
            string len = length.ToString("x04");
            return len.Substring(2, 2) + len.Substring(0, 2);
        }

        public static string getTimeout(int value)
        {
            // Unlike getDataLength, this keeps big-endian order. Example: 30 gives "001e".
            string hexvalue = value.ToString("x04");
            return hexvalue;
        }
        /// <summary>
        /// 바이트 배열을 HEX으로 변환하여 문자열로 리턴한다.
        /// </summary>
        /// <returns></returns>
        public static string getHexStringFromBytes(byte[] byteArray)
        {
            // Null and empty arrays both give an empty string.
            if (byteArray == null) return "";
            if (byteArray.Length == 0) return "";
            StringBuilder hex = new StringBuilder(byteArray.Length * 2);

            // Two lowercase digits per byte. Example: {0x0A, 0xFF} gives "0aff".
            foreach (byte b in byteArray)
                hex.AppendFormat("{0:x2}", b);

            return hex.ToString();
        }

        /// <summary>
        /// 바이트 배열을 HEX으로 변환하여 문자열로 리턴한다.
        /// </summary>
        /// <returns></returns>
        public static string getHexStringFromBytes(byte[] byteArray, int length)
        {
            if (byteArray == null) return "";
            if (byteArray.Length == 0) return "";
            // Converts only the first length bytes; a length longer than the array makes
            // byteArray[i] throw.
            if (length == 0) return "";
            StringBuilder hex = new StringBuilder(length * 2);

            for (int i = 0; i < length; i += 1) hex.AppendFormat("{0:x2}", byteArray[i]);

            return hex.ToString();
        }

        /// <summary>
        /// 문자열을 HEX 문자열로 변환해준다.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static String stringToHexString(String str)
        {
            byte[] byteArray = new byte[str.Length];
            int i = 0;

            // Keeps only the low 8 bits of each UTF-16 char. Example: "AB" gives "4142".
            foreach (Char ch in str)
                byteArray[i++] = (byte)ch;

            return getHexStringFromBytes(byteArray);
        }
        /// <summary>
        /// HEX 문자열을 문자열로 변환해준다.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static String hexStringToString(String str)
        {
            byte[] byteArray = getByteArray(str);
            // Decodes as UTF-8, while stringToHexString encodes one byte per char, so the two
            // mirror each other only for ASCII text.
            return Encoding.UTF8.GetString(byteArray);
        }

        /// <summary>
        /// HEX문자열을 바이트 배열로 변환한다.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] getByteArray(string hex)
        {
            if (hex == null) return new byte[0];
            if (hex.Length == 0) return new byte[0];

            // After uppercasing and removing spaces, "0a 1B" becomes "0A1B", which gives {0x0A,
            // 0x1B}.
            hex = hex.ToUpper();
            hex = hex.Replace(" ", "");
            byte[] chPending = new byte[0];

            // Any character that is not a hex digit makes the whole result an empty array, not a
            // partial one.
            foreach (char ch in hex)
            {
                if (((ch >= '0') && (ch <= '9')) || ((ch >= 'A') && (ch <= 'F')) || ((ch >= 'a') && (ch <= 'f')))
                    continue;
                else
                    return chPending;
            }

            int size = hex.Length;

            // An odd-length string keeps only its full pairs. Example: "ABC" gives {0xAB}, and the
            // trailing C is dropped by the branch below.
            byte[] retVal = new byte[size / 2];

            for (int i = 0; i < size; i += 2)
            {
                if ((i + 1) < size)
                {
                    //4bit를 표현하므로 2로나누어 byte단위로 표현
                    retVal[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
                }
                else
                {
                    return retVal;
                }
            }
            return retVal;
        }
        /// <summary>
        /// HEX문자열을 ASCII문자열로 변환한다.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static String getASCIIArray(string hex)
        {
            byte[] byteArray = getByteArray(hex);
            // Encoding.ASCII turns bytes above 0x7F into '?'.
            String asciiString = Encoding.ASCII.GetString(byteArray);
            return asciiString;
        }
        /// <summary>
        /// 리더에서 받은 응답을 분석하여 정상확인
        /// </summary>
        /// <param name="cmdReturn"></param>
        /// <returns></returns>
        public static int checkACK(byte[] cmdReturn)
        {
            //ACK
            if (cmdReturn[0] == 0x06)
            {
                // Only a first byte of 0x06 counts as success; a NAK (0x15) and any other byte
                // both give RES_ERROR. An empty array throws.
                return Define.RES_OK;
            }
            //NAK
            else if (cmdReturn[0] == 0x15)
                return Define.RES_ERROR;

            return Define.RES_ERROR;
        }

        public static bool checkLrcSum(byte[] commandBodyData, byte[] lrcSum)
        {
            // Recomputes the same LRC and SUM that makeCommand appends, over the body bytes
            // written as uppercase hex.
            string sumStr = getSUM(string.Join("", commandBodyData.ToArray().Select(b => b.ToString("X2")).ToArray())).ToUpper();
            string lrcStr = getLRC(string.Join("", commandBodyData.ToArray().Select(b => b.ToString("X2")).ToArray())).ToUpper();
            string resStr = lrcStr + sumStr;

            // lrcSum must be exactly the two bytes LRC then SUM, and the comparison ignores case.
            // Example: body 27 01 matches only {0x26, 0x28}.
            return resStr.Equals(string.Join("", lrcSum.ToArray().Select(b => b.ToString("X2")).ToArray()).ToUpper());
        }

        // GRSIP module support
        public static byte[] grsiP1Command(byte command, byte sub, byte d1, byte d2)
        {
            // Fixed 8-byte frame: 02 00 04, then command, sub, d1 and d2, then two CRC bytes.
            byte[] tmp = new byte[8] { 0x02, 0x00, 0x04, 0, 0, 0, 0, 0 };
            tmp[3] = command;
            tmp[4] = sub;
            tmp[5] = d1;
            tmp[6] = d2;

            // The cast does not copy, so cmd and tmp are the same array.
            byte[] cmd = (byte[])tmp;
            // The CRC covers the first six bytes and stops before its own two slots.
            int crc = CalculateCRC(cmd, cmd.Length - 2);
            // The CRC is stored little-endian. Example: a CRC of 0xD801 is written as 01 D8.
            cmd[cmd.Length - 2] = (byte)(crc & 0xff);
            cmd[cmd.Length - 1] = (byte)((crc & 0xff00) >> 8);
            return cmd;
        }

        /// <summary>
        /// GRSIP 전용 CRC 계산
        /// </summary>
        /// <param name="Buffer"></param>
        /// <param name="Len"></param>
        /// <returns></returns>
        public static int CalculateCRC(byte[] Buffer, int Len)
        {
            int fcs = 0;
            int index = 0;

            while (Len > 0)
            {
                // The table index is the top four bits of fcs XORed with the low nibble of the
                // byte (& binds tighter than ^), and fcs is kept to 16 bits. So each byte shifts
                // the register left by one nibble. Example: {0x02} gives Table[2] = 0xD801.
                fcs = (int)((CrcTable[((((UInt32)(fcs)) >> 12) ^ (Buffer[index]) & 0x000f)] ^ ((fcs << 4) & 0x0000ffff)));
                index++;
                Len--;
            }

            return fcs;
        }

        /// <summary>
        /// 포스포토틴 LRC 계산
        /// </summary>
        /// <param name="Buffer"></param>
        /// <param name="Len"></param>
        /// <returns></returns>
        public static byte CalculateLRC(byte[] Buffer, int Len)
        {
            byte lrc = (byte)0xff;


            // For a frame that starts 02 00 and ends with 03 at Len-1, XOR runs from index 3 to
            // the end. So the start byte and the two bytes after it are skipped and the 03 is
            // included. Example: 02 00 02 41 03 gives 0x41 ^ 0x03 = 0x42.
            if (Buffer[0] == 0x02 && Buffer[1] == 0x00 && Buffer[Len - 1] == 0x03)
            {
                lrc = Buffer[3];
                for (int lp = 4; lp < Len; lp++)
                    lrc ^= Buffer[lp];
            }
            else
            {
                // Otherwise all Len bytes are XORed; Len must be at least 1.
                lrc = Buffer[0];
                for (int lp = 1; lp < Len; lp++)
                    lrc ^= (Buffer[lp]);
            }

            return lrc;

        }

        private static bool tagLookup(byte[] val, int len)
        {
            // Gives true exactly when len is nonzero and the first byte is 0x80 or above; 0x7F and
            // anything below 0x80 give false.
            if (len == 0)
                return false;

            byte ePreFix = val[0];
            if (ePreFix == 0x7F)
                return false;

            byte eClass = val[0];
            if (eClass >= 0x80 && eClass <= 0xBF)
                return true;
            if (eClass >= 0xC0 && eClass <= 0xFF)
                return true;
            return false;
        }

        /// <summary>
        /// Byte 배열 -> string 변환
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="start"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static String byteToString(byte[] bytes, int start, int len)
        {
            String result = String.Empty;

            // The range is clipped to the array end, and a start past the end gives an empty
            // string.
            int upto = start + len;
            if (upto > bytes.Length)
                upto = bytes.Length;

            for (int i = start; i < upto; i++)
            {
                // Each byte becomes the char with the same code, with no encoding applied.
                result += ((char)bytes[i]).ToString();
            }

            return result;
        }

        public static byte[] subBytes(byte[] bytes, int start, int len)
        {
            // A range past the end returns the original array itself, whole, not a copy.
            if (start + len > bytes.Length)
            {
                return bytes;
            }

            byte[] retBytes = new byte[len];

            for (int i = 0; i < len; i++)
            {
                retBytes[i] = bytes[i + start];
            }

            return retBytes;
        }

        /// <summary>
        /// 두 배열 합침
        /// </summary>
        /// <param name="array1"></param>
        /// <param name="array2"></param>
        /// <returns></returns>
        public static byte[] combineByteArrays(byte[] array1, byte[] array2)
        {
            if (array1 == null && array2 == null) return new byte[0];
            // When one side is null, the other array is returned as the same reference; when both
            // are null, a new empty array is returned.
            if (array1 == null && array2 != null) return array2;
            if (array1 != null && array2 == null) return array1;

            byte[] merge = new byte[array1.Length + array2.Length];

            System.Array.Copy(array1, 0, merge, 0, array1.Length);
            System.Array.Copy(array2, 0, merge, array1.Length, array2.Length);

            return merge;
        }

        /// <summary>
        /// 밀리초 간 일시 정지
        /// </summary>
        /// <param name="milliseconds"></param>
        public static void pause(int milliseconds)
        {
            // Blocks the calling thread for the given time, with inPause raised until it wakes.
            inPause = true;
            System.Threading.Thread.Sleep(milliseconds);

            inPause = false;
        }

        /// <summary>
        /// String 을 byte 배열로 변경 및 리턴
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] EncodeStringToBytes(string str)
        {
            if (str == null || str.Length == 0)
                return new byte[0];

            // Null or empty input gives an empty array; non-ASCII chars become '?' (0x3F).
            return Encoding.ASCII.GetBytes(str);
        }

        /// <summary>
        /// 출력 XML 파싱 다화면
        /// </summary>
        /// <param name="XMLstring"></param>
        /// <param name="tagname"></param>
        /// <param name="certlist"></param>
        /// <returns></returns>
        public static bool ParseXMLString(string XMLstring, string serialnum, string tagname, ref string[] certlist, ref string[] valuelist)
        {
            XmlDocument pXdoc = new XmlDocument();
            XmlNodeList nodelist;
            int i;

            // With no resolver, external DTDs and entities are not fetched.
            pXdoc.XmlResolver = null;
            pXdoc.LoadXml(XMLstring);
            // Matches elements with this tag at any depth. Malformed XML makes LoadXml throw an
            // XmlException.
            nodelist = pXdoc.GetElementsByTagName(tagname);

            // 결과에 대한 배열 사이즈 조정
            int cnt = nodelist.Count;
            // Both arrays are resized to the match count, so earlier contents beyond it are lost.
            Array.Resize(ref certlist, cnt);
            Array.Resize(ref valuelist, cnt);

            for (i = 0; i <= nodelist.Count - 1; i++)
            {
                //tagname값이 일치하는 값을 결과 배열에 저장한다.
                String aa = nodelist[i].ChildNodes.Item(0).InnerText.Trim();
                certlist[i] = nodelist[i].ChildNodes.Item(1).InnerText.Trim();
                valuelist[i] = nodelist[i].ChildNodes.Item(2).InnerText.Trim();
            }

            // True when at least one element matched.
            if (certlist.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool CheckPackage(byte[] respBuf, int respLen, ref int respCode)
        {
            int cnt = respLen;
            byte[] buf = respBuf;

            // Accepts only a buffer made of back-to-back frames with nothing left over; respCode
            // is not written.
            if (cnt > 1)
            {
                int nIdx = 0;
                int leftLen = 0 ;
                short tlen;
                while (nIdx < cnt)
                {
                    if (buf[nIdx] == 0x02)
                    {
                        // Each frame starts with 0x02, followed by a big-endian 16-bit length.
                        tlen = (short)buf[nIdx + 1];
                        tlen = (short)((tlen << 8) & 0xff00 | buf[nIdx + 2]);
                        // The frame occupies tlen + 3 bytes, so its last byte must fall inside
                        // respLen.
                        if (nIdx + tlen + 2 > cnt - 1)
                            return false;
                        // ETX
                        if (buf[nIdx + tlen + 1] == 0x03)
                        {
                            // ETX is expected at offset tlen + 1 and one byte follows it. Example:
                            // 02 00 03 41 03 42 has tlen 3, ETX at index 4 and six bytes in all.
                            nIdx += tlen + 3;
                            leftLen += tlen + 3;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                // True only when the frames exactly fill respLen.
                if (leftLen == cnt)
                    return true;
            }
            return false;
        }

        public static int CheckNGAResponse(byte[] respBuf, int respLen, ref int respCode)
        {
            if (respLen <= 1)
                return Define.RES_ERROR;

            //          응답결과
            // 0         2바이트: 패킷길이
            short cmdLen = (short)respBuf[0];
            // Bytes 0 and 1 are a big-endian length that excludes the two length bytes, the 0xFF
            // marker at index 2 and the trailing 0xFF.
            cmdLen = (short)((cmdLen << 8) & 0xff00 | respBuf[1]);

            // A total that differs from cmdLen + 4 gives RES_ERROR; wrong markers or an unknown
            // status byte give RES_UNKNOWN.
            if (respLen == cmdLen + 4)
            {
                if (respBuf[2] == 0xff && respBuf[respLen - 1] == 0xff)
                {
                    // Bytes 3 and 4 give respCode, high byte first.
                    respCode = respBuf[3];
                    respCode = (respCode << 8) & 0xff00 | respBuf[4];

                    // ACK 의 경우
                    if (respBuf[5] == 0x06)
                    {
                        return Define.RES_ACK;
                    }
                    // NCK 의 경우
                    else if (respBuf[5] == 0x15)
                    {
                        // A NAK with cmdLen 3 is reported as a timeout. Example: 00 03 FF 12 34 15
                        // FF gives respCode 0x1234 and RES_TIMEOUT.
                        if (cmdLen == 03)
                            return Define.RES_TIMEOUT;
                        else
                            return Define.RES_NACK;
                    }
                    // Normal data
                    else if (respBuf[5] == 0x07)
                    {
                        return Define.RES_OK;
                    }
                }
                return Define.RES_UNKNOWN;
            }
            else
                return Define.RES_ERROR;

        }


        public static bool checkNotification(byte[] respI, ref EVENT_NOTIFICATION_Types Notification)
        {
            // 이벤트 응답
            bool evt = false;

            if (respI.Length < 6)
            {
                return false;
            }

            // The layout is 0xFF, a big-endian length, the payload, then 0xFF, so the total must
            // be length + 4.
            if (0xFF == respI[0] && 0xFF == respI[respI.Length - 1])
            {
                if (respI.Length > 3)
                {
                    short respILen = (short)(respI[1] & 0xff);
                    respILen = (short)((respILen << 8) & 0xff00 | (respI[2] & 0xff));

                    if (respI.Length == respILen + 4)
                    {
                        // 06 06 marks a card event and makes the result true. Byte 5 of 0x00 means
                        // inserted and 0x01 means removed; any other value leaves Notification as
                        // it was. Example: FF 00 03 06 06 00 FF gives inserted.
                        if (0x06 == respI[3] && 0x06 == respI[4])
                        {
                            evt = true;
                            if (respI[5] == 0x00)
                            {
                                Notification = EVENT_NOTIFICATION_Types.IDG_EVT_INSERTED;
                            }
                            else if (respI[5] == 0x01)
                                Notification = EVENT_NOTIFICATION_Types.IDG_EVT_REMOVED;
                        }
                        else if (respI[3] == 0x05 && respI[4] == 0x01)
                        {
                            // This sets Notification while the return value stays false, so
                            // callers see it only by reading Notification.
                            Notification = EVENT_NOTIFICATION_Types.IDG_EVT_PINPAD_CANCEL;
                        }
                    }

                }
            }
            return evt;
        }

        public static int getTimeLastMillSeconds(DateTime begin, DateTime end)
        {
            // Negative when end is before begin; the value is truncated to whole milliseconds.
            int retValue = (int)((end - begin).TotalMilliseconds);

            // Logs whole seconds by integer division. Example: 2500 ms is logged as 2.
            System.Diagnostics.Debug.WriteLine("getTimeLastMillSeconds :: " + retValue/1000);

            return retValue;
        }
    }
}
