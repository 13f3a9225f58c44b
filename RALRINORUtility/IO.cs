/*
 * Turns files into text. ReadHexFileReturnHexString returns a file's contents as they are.
 * ReadBinaryFileReturnHexString writes each byte of a binary file as two uppercase hex digits to a
 * scratch file in the temp folder, then reads that file back. CreateIOFile seeds the scratch file
 * when it is absent, before the writer opens it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace RALRINORUtility
{
    public class IO
    {
        public IO()
        {
        }

        /// <summary>
        /// Returns the file text unchanged; no hex checking or reformatting is done.
        /// </summary>
        public static string ReadHexFileReturnHexString(string HexFilePath)
        {
            StringBuilder HexValue = new StringBuilder();

            using (StreamReader sr = new StreamReader(HexFilePath))
            {
                string word = sr.ReadToEnd();
                HexValue.Append(word);
            }

            return HexValue.ToString();
        }

        public static string ReadBinaryFileReturnHexString(string BinaryFilePath)
        {
            // Every call writes and rereads the same fixed temp path, so the file holds only the
            // latest call's output.
            string HexWrittenFileName = "HexWrittenFile.hex";
            string HexWrittenFilePath = Path.GetTempPath();
            string WrittenPath = Path.Combine(HexWrittenFilePath, HexWrittenFileName);

            // The returned bool is ignored. The StreamWriter below opens the path in overwrite
            // mode, so whatever CreateIOFile wrote is replaced.
            CreateIOFile(HexWrittenFileName, HexWrittenFilePath);

            string parsedText = null;
            int streamReadCtrl = 0;
            int charCount = 0;
            bool eofReached = false;
            int readByte = 0;

            using (StreamWriter sw = new StreamWriter(WrittenPath))
            {
                using (FileStream fs = File.OpenRead(BinaryFilePath))
                {
                    // Read byte by byte...
                    while (!eofReached)
                    {
                        //Read the byte
                        readByte = fs.ReadByte();
                        if (readByte < 0)
                        {
                            //Indicates that the end of stream has been reached
                            eofReached = true;
                        }

                        //Once the end of the file is reached, skip formatting
                        if (!eofReached)
                        {
                            //Construct string containing with the correct format
                            parsedText = String.Format("0x{0:X2}", readByte);

                            // Format yields "0x" plus two uppercase digits, so 10 becomes "0x0A",
                            // and stripping the prefix leaves "0A". Bytes are written with no
                            // separator, so bytes 10 and 255 give "0AFF".
                            parsedText = parsedText.Replace("0x", "");

                            //Append byte to the written file
                            sw.Write(parsedText);
                            // charCount grows by 3 per byte, so the test below reaches 48 after 16
                            // bytes. streamReadCtrl counts each such group, plus one at end of
                            // stream.
                            charCount += 3;
                        }

                        if ((charCount == 48) || (eofReached))
                        {
                            streamReadCtrl += 1;
                            charCount = 0;
                        }
                    }
                }
            }

            StringBuilder sb = new StringBuilder();

            using (StreamReader sr = new StreamReader(WrittenPath))
            {
                string word = sr.ReadToEnd();
                sb.Append(word);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates the file only if it does not exist, fills it with the 95 byte values 0x20
        /// through 0x7E, and returns true only in that case.
        /// </summary>
        private static bool CreateIOFile(string _fileName, string _pathString)
        {
            bool _isCreated = false;
            _pathString = Path.Combine(_pathString, _fileName);

            if (!File.Exists(_pathString))
            {
                using (FileStream fs = File.Create(_pathString))
                {
                    //Add some text to file
                    for (byte i = 0x20; i < 0x7f; i++)
                    {
                        fs.WriteByte(i);
                    }
                }
                _isCreated = true;
            }
            else
            {
                _isCreated = false;
            }

            return _isCreated;
        }
    }
}
