/*
 * Builds 8-bit audio sample buffers that encode command strings as waveforms, and turns recorded
 * samples back into hexadecimal text. There are several independent encoders. Per-character nibble
 * patterns come from makeCommandWaveBuffer and getCommandAudioTrack. createCommunicationWave
 * writes a ten-bytes-per-bit level wave built from hex by hexToBin and binStringToCmdBinString.
 * synthesizeCommandString is a four-tone scheme that plays each 2-bit group of a byte as a cached
 * stereo period, and there are also plain power-up tone buffers. All state is static and shared:
 * SetCommParameters must run before parseWaveData and makeCommandWaveBuffer, adjustFrame must run
 * before getWaveBufferDataByFlag5X, parseFlag carries the resume point between parseWaveData
 * calls, and the tone cache is rebuilt only when rate, direction or wave type change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvveRix
{


    /// <summary>
    /// Every member is static, so all callers share the thresholds, frame arrays, parse position
    /// and tone cache, and a call to SetCommParameters or adjustFrame changes the output of every
    /// later call.
    /// </summary>
    public class WaveFrames
    {
        //解析波形所需参数，外部通过SetCommParameters方法赋值
        public static int parseFlag = 0;                    //解析标志，在解析完一个规定长度的字符后置位，用以指示下次解析的起始点
        /// <summary>
        /// Run length, in samples, at which a same-polarity run first yields a bit;
        /// SetCommParameters sets it to sampleRate / (2 * baudRate), raising 3 to 4.
        /// </summary>
        static private int parsePoint1 = 0;                 //单次脉冲的前沿取样点个数，决定了最短的波形周期
        /// <summary>
        /// Run length at which a run yields its second equal bit; SetCommParameters sets it to 6 *
        /// sampleRate / (10 * baudRate) + 1.
        /// </summary>
        static private int parsePoint2 = 0;                 //单次脉冲的中间取样点个数
        /// <summary>
        /// Runs longer than this count as idle: fewer than 300 gathered bits are discarded,
        /// otherwise scanning stops; SetCommParameters sets it to 10 * sampleRate / baudRate + 1.
        /// </summary>
        static private int parsePoint3 = 0;                 //单次脉冲的截止取样点个数，决定了最大的波形周期
        static private int waveBaudRate = 0;                //输出波形的波特率
        /// <summary>
        /// 1 when SetCommParameters got direction true, else 0; the 24K and 48K pattern builders
        /// rewrite the first four bytes of their cycle patterns to 7f 7f 80 80 when it is 1.
        /// </summary>
        static private int waveDirection = 0;               //输出波形的方向
        static private int sampleFrequency = 0;             //输出波形的频率
        /// <summary>
        /// Assigned from cmdState by makeCommandWaveBuffer, where TASK_POWERUP also lengthens the
        /// trailing run of ones.
        /// </summary>
        public static TaskType state = TaskType.TASK_SEND;  //要生成指令

        /// <summary>
        /// adjustFrame overwrites H and L: 0x54 and 0xF8 for outputWave 0x9F, otherwise 0x48 and
        /// 0xB8. M keeps 0x00 and fills lineFrame.
        /// </summary>
        public static byte H = 0x7f;		//正脉冲
        public static byte M = 0x00;		//脉冲中段，结合line数组使用
        public static byte L = 0x80;		//负脉冲

        public static byte[] midFrame = {(byte)(127)};				//中间电平
        /// <summary>
        /// lineFrame, positiveFrame and negativeFrame are built by adjustFrame with t samples each,
        /// filled with M, H and L; positiveFrameLine is positiveFrame preceded by two zero bytes.
        /// </summary>
        public static byte[] lineFrame = null;						//高平电平段
        public static byte[] positiveFrame = null;					//正脉冲
        public static byte[] negativeFrame = null;					//负脉冲
        public static byte[] positiveFrameLine = null;				//正脉冲高平线
        /// <summary>
        /// Holds 100 bytes, but adjustFrame fills only the first 44 and the rest stay 0;
        /// getWaveBufferDataByFlag5X copies all 100 for halfBytes 4 to 7.
        /// </summary>
        public static byte[] peak2idleSmooth = new byte[100];   //平衡值

        /// <summary>
        /// Bytes per stereo frame: the synthesizeStereo*Period builders write two samples per
        /// frame, one per channel, and synthesizeCommandString uses this to convert between frames
        /// and bytes.
        /// </summary>
        private static readonly int kFRAME_SIZE = 2;

        /// <summary>
        /// Tone per symbol value, read by synthesizeCommandString and synth_qperiodLenSum;
        /// synth_cmdToQit only produces symbols 0 to 3, so only the first four are looked up,
        /// though the cache builds all eight.
        /// </summary>
        private static readonly int[] kQIT_PERIOD_FREQ = { 1333, 2000, 3000, 4000, 5500, 6000, 7000, 8000 };



        /// <summary>
        /// Returns the samples per pulse unit for a sample rate at powerup frequency 8000 or 4000,
        /// close to sampleFrequency / powerupFrequency rounded (44100 / 8000 gives 6, 12000 / 8000
        /// gives 1). The 4000 column is double the 8000 one.
        /// </summary>
        public static int getPowerWaveFrames(int sampleFrequency, int powerupFrequency)    //用来返回不同的sampleFrequency输出不同unit长度的正负波
        {
            // Returned unchanged for any powerup frequency other than 8000 or 4000 and for any
            // sample rate not listed.
            int packetLength = 2;
            if (powerupFrequency == 8000)
            {
                switch (sampleFrequency)
                {
                    case 48000:
                        packetLength = 6;
                        break;
                    case 44100:
                        packetLength = 6;
                        break;
                    case 32000:
                        packetLength = 4;
                        break;
                    case 24000:
                        packetLength = 3;
                        break;
                    case 22050:
                        packetLength = 3;
                        break;
                    case 16000:
                        packetLength = 2;
                        break;
                    case 12000:
                        packetLength = 1;
                        break;
                    case 11025:
                        packetLength = 1;
                        break;
                    case 8000:
                        packetLength = 1;
                        break;
                    default:
                        break;
                }
            }
            else if (powerupFrequency == 4000)
            {
                switch (sampleFrequency)
                {
                    case 48000:
                        packetLength = 12;
                        break;
                    case 44100:
                        packetLength = 12;
                        break;
                    case 32000:
                        packetLength = 8;
                        break;
                    case 24000:
                        packetLength = 6;
                        break;
                    case 22050:
                        packetLength = 6;
                        break;
                    case 16000:
                        packetLength = 4;
                        break;
                    case 12000:
                        packetLength = 3;
                        break;
                    case 11025:
                        packetLength = 3;
                        break;
                    case 8000:
                        packetLength = 2;
                        break;
                    default:
                        break;
                }
            }
            return packetLength;
        }

        /// <summary>
        /// Builds one cycle of leng = 8 + 2 * packNumber bytes and repeats it period times. Every
        /// source array has one element, so each while loop copies a single byte whatever its step.
        /// The cycle is 0x00, packNumber bytes of 0x80, 0x00 and packNumber bytes of 0x7f, and its
        /// last six bytes stay 0. Example: packNumber 3 and period 2 give 00 80 80 80 00 7F 7F 7F
        /// 00 00 00 00 00 00 twice, 28 bytes.
        /// </summary>
        public static byte[] makePowerWaveBuffer(int packNumber, int period)  //创建POWER指令上电波形
        {
            int n = 0;        //wavestring 的索引
            int i = 0;				//循环索引
            int k = 0;				//写数据到buffer的索引位置

            byte[] lowWave = { 0x80 };
            byte[] highWave = { 0x7f };
            byte[] stopWave = { 0x00 };
            int leng = 8 * stopWave.Length + (lowWave.Length + highWave.Length) * packNumber;
            byte[] temp = new byte[leng];
            byte[] powerWave = new byte[period * leng];			//组合后的波形数据

            n = 0;
            while (n < stopWave.Length)
            {
                temp[k++] = stopWave[n];
                n = n + 4;
            }

            for (i = 0; i < packNumber; i++)
            {
                n = 0;
                while (n < lowWave.Length)
                {
                    temp[k++] = lowWave[n];
                    n = n + 13;
                }
            }

            n = 0;
            while (n < stopWave.Length)
            {
                temp[k++] = stopWave[n];
                n = n + 4;
            }

            for (i = 0; i < packNumber; i++)
            {
                n = 0;
                while (n < highWave.Length)
                {
                    temp[k++] = highWave[n];
                    n = n + 2;
                }
            }

            // k restarts at 0 because powerWave is filled from its start, with one whole copy of
            // temp per period.
            k = 0;
            for (i = 0; i < period; i++)
            {
                n = 0;
                while (n < leng)
                {
                    powerWave[k++] = temp[n];
                    n++;
                }
            }
            temp = null;

            return powerWave;
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, in array order; for example {0x0A, 0xFF} gives
        /// "0AFF". Null or empty input gives an empty string.
        /// </summary>
        public static string getHexStringFromBytes(byte[] byteArray)	//传入原始byte数组，返回十六进制string
        {
            if (byteArray == null)
            {
                return "";
            }

            if (byteArray.Length == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder(byteArray.Length * 2);

            foreach (byte b in byteArray)
            {
                sb.AppendFormat("{0:X2}", b); //将每一个字节格式化为大写的十六进制数
            }
            return sb.ToString();
        }
        /// <summary>
        /// Same as the one-argument form but covers only the first length bytes; a length larger
        /// than the array makes byteArray[index] throw IndexOutOfRangeException.
        /// </summary>
        public static string getHexStringFromBytes(byte[] byteArray, int length)
        {
            if (byteArray == null)
            {
                return "";
            }

            if (byteArray.Length == 0)
            {
                return "";
            }

            if (length == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder(length * 2);

            for (int index = 0; index < length; index++)
            {
                sb.AppendFormat("{0:X2}", byteArray[index]);
            }

            return sb.ToString();
        }



        //解析端需要根据 parsePoint1、 parsePoint2 和 parsePoint3，而这个值又与波特率和采样率有关，所有这三个值由外部通过调用SetCommParameters方法赋值

        public static string parseWaveData(byte[] waveData, int m_lCount)		//解析录音采样值，返回十六进制string
        {
            // Demodulates by run length. Samples below 0x80 extend a low run counted in n, all
            // others a high run counted in m. A low run appends "0" when it reaches parsePoint1
            // and again at parsePoint2, and high runs append "1" the same way. Starting a new run
            // after a run shorter than parsePoint1 clears the bits gathered so far. With 44100 Hz
            // and 2400 baud (9, 12, 184), a 10-sample run gives one bit and a 15-sample run gives
            // two.
            int i = 0;
            int n = 0;
            int m = 0;
            int j = 0;
            int k = 0;
            int start = 0;
            StringBuilder textBuilder = new StringBuilder();		//采样值解析成的"0"和"1"字符串

            // Scanning resumes at parseFlag, so waveData must still hold the samples from that
            // index on.
            i = parseFlag;	//从上次解析结束的位置开始

            for (; i < m_lCount; i++)
            {
                if (waveData[i] < 0x80)
                {
                    n++;
                    if (n == 1)
                    {
                        if (m < parsePoint1)
                        {
                            textBuilder.Remove(0, textBuilder.Length);
                        }

                        m = 0;
                    }
                    else if (n == parsePoint1)
                    {
                        textBuilder.Append("0");
                    }
                    else if (n == parsePoint2)
                    {
                        textBuilder.Append("0");
                    }
                    else if (n > parsePoint3)
                    {
                        // An idle run ends a frame: a short bit string is treated as noise and
                        // dropped, but 300 or more bits stop the scan here with i at this sample.
                        if (textBuilder.Length < 300)
                            textBuilder.Remove(0, textBuilder.Length);
                        else                                            //超出了300个bit就跳出循环
                            break;
                    }

                }
                else
                {
                    m++;
                    if (m == 1)
                    {
                        if (n < parsePoint1)
                        {
                            textBuilder.Remove(0, textBuilder.Length);
                        }

                        n = 0;
                    }
                    else if (m == parsePoint1)
                    {
                        textBuilder.Append("1");
                    }
                    else if (m == parsePoint2)
                    {
                        textBuilder.Append("1");
                    }
                    else if (m > parsePoint3)
                    {
                        if (textBuilder.Length < 300)
                            textBuilder.Remove(0, textBuilder.Length);
                        else												//超出了300个bit就跳出循环
                            break;
                    }
                }
            }
            // The collected string alternates runs of equal bits, one or two per line run.
            String strRecv = textBuilder.ToString();			//解析出来的"0"和"1"字符串

            String bin = "";
            StringBuilder sb = new StringBuilder();
            String positiveHead = "1110111100";
            String negativeHead = "1111001111";
            // j equals m_lCount when the loop ran off the end; then no frame search happens,
            // parseFlag is untouched and an empty string is returned.
            j = i;
            if (j < m_lCount)
            {
                start = 10;
                sb.Remove(0, sb.Length);
                // The header must start at index 3 to 8 within the first 25 bits, and the search
                // window is clipped to the string length.
                int firstIndex = (strRecv.Length < 25) ? strRecv.Length : 25;
                k = strRecv.IndexOf(positiveHead, 0, firstIndex);
                if (k >= 3 && k < 9)
                {
                    start = 10;
                    // Sync pattern that follows the header run; it must come after the first
                    // header found.
                    m = strRecv.IndexOf("1111111111101000000");
                    if (m > k)
                    {
                        // Counts further headers before the sync: start begins at 10 and gains 10
                        // per header, so start >= 30 needs at least three headers in all.
                        while (true)
                        {
                            k = strRecv.IndexOf(positiveHead, k + 10);
                            if (k == -1 || k >= m)
                                break;
                            start += 10;
                        }

                        if (start >= 30)
                        {
                            // Data groups of 36 bits follow the sync, starting 10 bits in. Each
                            // group must have '1' at n and '0' at n+10, and its three bits are
                            // read at n+23, n+11 and n-1, inverted for this polarity. A failing
                            // group clears everything, so a result survives only when the loop
                            // ends by coming within 60 bits of the end.
                            n = m + 10;
                            while (n < strRecv.Length - 60)
                            {
                                if (strRecv.Substring(n, 1) == "1")
                                {
                                    if (strRecv.Substring(n + 10, 1) == "0")
                                    {
                                        for (m = 3; m > 0; m--)
                                        {
                                            bin = strRecv.Substring(n + m * 12 - 13, 1);

                                            if (bin == "1") {
                                                sb.Append("0");
                                            }
                                            else if (bin == "0")
                                            {
                                                sb.Append("1");
                                            }
                                            else
                                            {
                                                sb.Remove(0, sb.Length);
                                                break;
                                            }
                                        }
                                        n += 36;
                                        continue;
                                    }
                                }

                                sb.Remove(0, sb.Length);
                                break;
                            }

                            // The resume point moves forward only when nothing was decoded.
                            if (sb.Length == 0)
                            {
                                parseFlag = j;
                            }
                            // BinStrtoHexStr keeps whole bytes only: 8 groups give 24 bits, 3
                            // bytes or 6 hex digits, while 7 groups give 21 bits and only 2 bytes.
                            return BinStrtoHexStr(sb.ToString());
                        }
                    }
                }

                //反相波形
                start = 10;
                // Reached when the positive header, sync or header count did not match. The
                // inverted polarity uses the complementary header and sync, a '0' then '1' group
                // check, a 64-bit end margin and no bit inversion.
                sb.Remove(0, sb.Length);
                firstIndex = (strRecv.Length < 25) ? strRecv.Length : 25;
                k = strRecv.IndexOf(negativeHead, 0, firstIndex);
                if (k >= 3 && k < 9)
                {
                    start = 10;
                    m = strRecv.IndexOf("0000000000010111111");
                    if (m > k)
                    {
                        while (true)
                        {
                            k = strRecv.IndexOf(negativeHead, k + 10);
                            if (k == -1 || k >= m)
                                break;
                            start += 10;
                        }

                        if (start >= 30)
                        {
                            n = m + 10;
                            while (n < strRecv.Length - 64)
                            {
                                if (strRecv.Substring(n, 1) == "0")
                                {
                                    if (strRecv.Substring(n + 10, 1) == "1")
                                    {
                                        for (m = 3; m > 0; m--)
                                        {
                                            bin = strRecv.Substring(n + m * 12 - 13, 1);
                                            if (bin == "1")
                                            {
                                                sb.Append("1");
                                            }
                                            else if (bin == "0")
                                            {
                                                sb.Append("0");
                                            }
                                            else
                                            {
                                                sb.Remove(0, sb.Length);
                                                break;
                                            }
                                        }
                                        n += 36;
                                        continue;
                                    }
                                }

                                sb.Remove(0, sb.Length);
                                break;
                            }

                            if (sb.Length == 0)
                            {
                                parseFlag = j;
                            }
                            return BinStrtoHexStr(sb.ToString());
                        }
                    }
                }

                // Reached when neither polarity produced a frame; the next call resumes at the
                // sample where this scan stopped.
                if (sb.Length == 0)
                {
                    parseFlag = j;									//修改解析标志，下次从这里开始解析
                }
            }

            return BinStrtoHexStr(sb.ToString());           //把"0"和"1"字符串转成16进制字符串
        }

        /// <summary>
        /// Converts each full group of 8 characters, most significant first, to two uppercase hex
        /// digits and drops a shorter trailing group; for example "0000000111" gives "01". Any
        /// character other than '0' and '1' makes Convert.ToUInt32 throw FormatException, and empty
        /// input gives an empty string.
        /// </summary>
        private static String BinStrtoHexStr(String strBin)			//把"0"和"1"字符串每8位转成16进制字符串
        {
            int i = strBin.Length / 8;
            uint c = 0x00;
            String strHex = "";
            for (int j = 0; j < i; j += 1)
            {
                c = Convert.ToUInt32(strBin.Substring(j * 8, 8), 2);
                strHex += string.Format("{0:X2}", c);
            }
            return strHex;
        }




        //创建指令波形
        public static void SetCommParameters(int baudRate, bool direction, int sampleRate)	//外部通过调用SetCommParameters方法赋值

        {
            // Derives the run-length thresholds that parseWaveData reads. Example: sampleRate
            // 44100 and baudRate 2400 give 44100 / 4800 = 9, 264600 / 24000 = 11 then 12, and
            // 441000 / 2400 = 183 then 184. A baudRate of 0 throws DivideByZeroException.
            waveBaudRate = baudRate;

            if (direction)
            {
                waveDirection = 1;
            }
            else
            {
                waveDirection = 0;
            }

            sampleFrequency = sampleRate;

            parsePoint1 = sampleFrequency / (waveBaudRate * 2);
            parsePoint2 = 6 * sampleFrequency / (waveBaudRate * 10);
            parsePoint3 = 10 * sampleFrequency / waveBaudRate;

            // When parsePoint1 is below 3, parsePoint2 and parsePoint3 keep their unincremented
            // values.
            if (parsePoint1 < 3)
                return;

            // Example: 8000 Hz at 1200 baud gives 8000 / 2400 = 3, which becomes 4.
            if (parsePoint1 == 3)
            {
                parsePoint1++;
            }

            parsePoint2++;
            parsePoint3++;
        }


        /// <summary>
        /// Wraps strCommand as 30 '1' characters, "0000", the command and then count / 20 '1'
        /// characters (7 by default, 37 for TASK_POWERUP). toByteArray maps each character to a
        /// value from 0 to 15, and every pair of values becomes four nibble waves from
        /// getWaveBufferDataByFlag, which also reads waveDirection. The waves are concatenated, or
        /// null is returned when no pair was produced.
        /// </summary>
        public static byte[] makeCommandWaveBuffer(string strCommand, int frequencyOutput, TaskType cmdState)
        {
            String text = "";
            int m = 600;
            int count = 150;

            state = cmdState;
            if (cmdState == TaskType.TASK_POWERUP)
            {
                m = 600;
                count = 750;
            }
            for (int i = 0; i < m / 20; i++)
            {
                text += "1";
            }

            text += "0000";
            text += strCommand;

            for (int i = 0; i < count / 20; i++)
            {
                text += "1";
            }
            byte[] bs = toByteArray(text);
            List<byte[]> list = new List<byte[]>();


            if (bs != null)
            {
                // Pairs run over bs.Length / 2, so an odd-length text drops its last character;
                // with the default tail, an even-length command gives an odd total of 34 + length
                // + 7.
                for (int i = 0; i < bs.Length / 2; i++)
                {
                    byte h = bs[2 * i];
                    byte l = bs[2 * i + 1];
                    // For a pair (h, l) the waves go in the order low nibble of l, high nibble of
                    // l, low nibble of h, high nibble of h. With toByteArray values of 0 to 15 the
                    // high nibbles are 0, so h = 1 and l = 0 give flags 0, 0, 1, 0.
                    byte hh = (byte)(h & 0x0F);
                    byte hl = (byte)((h >> 4) & 0x0F);
                    byte lh = (byte)(l & 0x0F);
                    byte ll = (byte)((l >> 4) & 0x0F);
                    byte high = (byte)((h >> 6) & 0x03);
                    byte low = (byte)((l >> 6) & 0x03);
                    if (low == 0x00 && high == 0x00)
                    {
                        byte[] hhWave = getWaveBufferDataByFlag(hh, frequencyOutput);
                        byte[] hlWave = getWaveBufferDataByFlag(hl, frequencyOutput);
                        byte[] lhWave = getWaveBufferDataByFlag(lh, frequencyOutput);
                        byte[] llWave = getWaveBufferDataByFlag(ll, frequencyOutput);
                        list.Add(lhWave);
                        list.Add(llWave);
                        list.Add(hhWave);
                        list.Add(hlWave);
                    }
                    else
                    {
                        // Taken only when bit 6 or 7 of either byte is set; the two 2-bit fields
                        // are merged and one wave is added four times.
                        low |= high; 
                        byte[] lowWave = getWaveBufferDataByFlag(low, frequencyOutput);
                        list.Add(lowWave);
                        list.Add(lowWave);
                        list.Add(lowWave);
                        list.Add(lowWave);
                    }
                }
            }

            int rs = 0;										//rs是写入结果的索引
            int length = 0;
            if (list.Count <= 0)
            {
                return null;
            }

            // The total length is summed first so result is allocated once; each wave is then
            // copied at the running offset rs.
            for (int i = 0; i < list.Count; i++)
            {
                length += list.ElementAt(i).Length;			//把List列表对象的长度逐一相加，得到一个完整的指令wav总量
            }

            byte[] result = new byte[length];
            for (int i = 0; i < list.Count; i++)
            {
                Array.Copy(list.ElementAt(i), 0, result, rs, list.ElementAt(i).Length);		//把List列表对象的byte依次拷贝到返回值，用写索引rs防止重复覆盖
                rs += list.ElementAt(i).Length;
            }

            list.Clear();
            list = null;

            return result;
        }



        /// <summary>
        /// Sets H, L, the smoothing table and the frame arrays for t = round(playbackFrequency /
        /// baud) samples per period. For outputWave 0x9F, the first 44 table entries rise 2, 4 and
        /// so on up to 88. For any other value they start at 124 and step down by 3. Only t of 1, 2
        /// or 4 builds frames; for any other t, positiveFrame stays null and the closing Array.Copy
        /// throws ArgumentNullException.
        /// </summary>
        public static void adjustFrame(int playbackFrequency, int baud, int outputWave)	//初始化部分方波、线段波、平衡值波形
        {
            positiveFrame = null;
            negativeFrame = null;

            if (0x9F == outputWave)
            {
                H = (byte)(0xCF - 0x7B);
                L = unchecked((byte)(0x7B - 0x83));
                for (int i = 0; i < 44; i++)
                {
                    peak2idleSmooth[i] = (byte)((i + 1) * 2);
                }
            }
            else
            {
                H = (byte)(0x7b - 0x33);
                L = unchecked((byte)(0x33 - 0x7b));
                for (int i = 0; i < 44; i++)
                {
                    peak2idleSmooth[i] = (byte)(127 - (i + 1) * 3);
                }
            }

            int t = (int)Math.Round((double)playbackFrequency / baud);

            switch (t)
            {
                // t = 1 gives zero-length frames and a two-byte positiveFrameLine of zeros; the
                // fill loop does not run because t - 2 is negative.
                case 1:
                    positiveFrame = new byte[t - 1];
                    positiveFrameLine = new byte[positiveFrame.Length + 2];
                    negativeFrame = new byte[t - 1];
                    lineFrame = new byte[t - 1];
                    for (int i = 0; i < t - 2; i = i + 2)
                    {
                        positiveFrame[i] = H;
                        negativeFrame[i] = L;
                        lineFrame[i] = M;
                    }
                    break;
                // Example: 44100 / 22050 rounds to 2 and 44100 / 11025 rounds to 4, giving frames
                // of t identical samples.
                case 2:
                case 4:
                    positiveFrame = new byte[t];
                    positiveFrameLine = new byte[t + 2];
                    negativeFrame = new byte[t];
                    lineFrame = new byte[t];
                    for (int i = 0; i < t; i++)
                    {
                        positiveFrame[i] = H;
                        negativeFrame[i] = L;
                        lineFrame[i] = M;
                    }
                    break;
            }
            // The positive samples land after the two leading zero bytes of positiveFrameLine.
            Array.Copy(positiveFrame, 0, positiveFrameLine, 2, positiveFrame.Length);
        }



        /// <summary>
        /// Picks the wave by bits 2 and 3 of halfByte: 0 gives a square pattern, 1 the 100-byte
        /// smoothing table, 2 a copy of lineFrame and 3 a copy of positiveFrameLine. adjustFrame
        /// must have run first, since every case reads its static frames.
        /// </summary>
        public static byte[] getWaveBufferDataByFlag5X(byte halfByte)	//把半字节转成对应的方波、线段或平衡值波形
        {
            int n = 0;
            // Sized for 43 frames, but the square pattern writes only 10: a leading negative
            // frame, two per tested bit and a closing positive frame. The remaining bytes stay 0.
            byte[] waveBuffer = new byte[positiveFrame.Length * 43];
            Array.Copy(negativeFrame, 0, waveBuffer, n, negativeFrame.Length);
            n += negativeFrame.Length;

            byte mf = (byte)((halfByte >> 2) & 0x03);

            switch (mf)
            {
                case 0:											//实现01二进制转正负波形方波
                    byte b = halfByte;
                    // Bits are tested in the order 0, 1, 3, 5, because b starts as the whole
                    // halfByte and then takes bit i + 1 after each pass. A 0 bit adds positive
                    // then negative, and a 1 bit adds negative then positive. For halfByte 2 the
                    // frames are N, P N, N P, P N, P N, P.
                    for (int i = 0; i < 8; i = i + 2)
                    {
                        if ((byte)(b & 0x01) == 0)
                        {
                            Array.Copy(positiveFrame, 0, waveBuffer, n, positiveFrame.Length);
                            n += positiveFrame.Length;
                            Array.Copy(negativeFrame, 0, waveBuffer, n, negativeFrame.Length);
                            n += negativeFrame.Length;
                        }
                        else
                        {
                            Array.Copy(negativeFrame, 0, waveBuffer, n, negativeFrame.Length);
                            n += negativeFrame.Length;
                            Array.Copy(positiveFrame, 0, waveBuffer, n, positiveFrame.Length);
                            n += positiveFrame.Length;
                        }
                        b = (byte)(halfByte >> (i + 1) & 0x01);
                    }
                    Array.Copy(positiveFrame, 0, waveBuffer, n, positiveFrame.Length);
                    n += positiveFrame.Length;
                    break;
                case 3:													//构造出线段波
                    n = 0;
                    waveBuffer = null;
                    waveBuffer = new byte[positiveFrameLine.Length];
                    for (int i = 0; i < 1; i++)
                    {
                        Array.Copy(positiveFrameLine, 0, waveBuffer, n, positiveFrameLine.Length);
                        n += positiveFrameLine.Length;
                    }
                    break;
                case 2:													//构造出中间电平波形
                    waveBuffer = null;
                    waveBuffer = new byte[lineFrame.Length];
                    n = 0;
                    for (int i = 0; i < 1; i++)
                    {
                        Array.Copy(lineFrame, 0, waveBuffer, n, lineFrame.Length);
                        n += lineFrame.Length;
                    }
                    break;
                case 1:													//构造出平衡值波形
                    waveBuffer = null;
                    waveBuffer = new byte[peak2idleSmooth.Length];
                    n = 0;
                    for (int i = 0; i < 1; i++)
                    {
                        Array.Copy(peak2idleSmooth, 0, waveBuffer, n, peak2idleSmooth.Length);
                        n += peak2idleSmooth.Length;
                    }
                    break;
            }

            return waveBuffer;
        }

        /// <summary>
        /// Runs adjustFrame with outputWave 0x9F, then turns each command character, mapped by
        /// toByteArray, into one getWaveBufferDataByFlag5X wave and concatenates the waves. Only a
        /// rounded rate-to-baud ratio of 2 or 4 adds waves. A ratio of 1, or a null or empty
        /// command, returns null, and any other ratio has already thrown inside adjustFrame.
        /// </summary>
        public static byte[] getCommandAudioTrack(string strCommand, int frequencyOutput, int baud)	//把字符串指令构造成正波负波形式
        {
            int frame = (int)Math.Round((double)frequencyOutput / baud);
            byte[] bs = toByteArray(strCommand);
            List<byte[]> list = new List<byte[]>();

            adjustFrame(frequencyOutput, baud, 0x9F);

            switch (frame)
            {
                case 1:
                    if (bs != null)
                    {
                        for (int i = 0; i < bs.Length; i++)
                        {
                            byte b = bs[i];
                        }
                    }

                    break;
                case 2:
                case 4:
                    if (bs != null)
                    {
                        for (int i = 0; i < bs.Length; i++)
                        {
                            byte[] llWave = getWaveBufferDataByFlag5X(bs[i]);	//构建为正波负波形式
                            list.Add(llWave);
                        }
                    }

                    break;
            }

            int rs = 0;
            int length = 0;
            if (list.Count <= 0)
            {
                return null;
            }

            for (int i = 0; i < list.Count; i++)
            {
                length += list.ElementAt(i).Length;
            }

            byte[] result = new byte[length];
            for (int i = 0; i < list.Count; i++)
            {
                Array.Copy(list.ElementAt(i), 0, result, rs, list.ElementAt(i).Length);
                rs += list.ElementAt(i).Length;
            }

            list.Clear();
            list = null;

            return result;
        }

        /// <summary>
        /// Lowercases, then maps digits to 0 to 9, a to f to 10 to 15, space to 10 and any other
        /// character to 14; for example "1F z" gives 1, 15, 10, 14. Null or empty input returns
        /// null, which both callers turn into a null result.
        /// </summary>
        private static byte[] toByteArray(string str)	//把str的每个字符转化为对应数值的byte
        {
            if (str == null || str.Length == 0)
            {
                return null;
            }

            int i = 0;
            byte[] bytes = new byte[str.Length];
            str = str.ToLower();


            while (i < str.Length)
            {
                char ch = str.ElementAt(i);
                if (ch >= '0' && ch <= '9')
                {
                    bytes[i] = (byte)(ch - '0');
                }
                else if (ch >= 'a' && ch <= 'f')
                {
                    bytes[i] = (byte)(ch - 'a' + 10);
                }
                else if (ch == ' ')
                {
                    bytes[i] = (byte)0x0A;
                }
                else
                {
                    bytes[i] = 0x0E;
                }
                i++;
            }
            return bytes;
        }


        /// <summary>
        /// Decodes with Base16Decode and writes each byte as 8 binary digits, most significant
        /// first, so "A5" gives "10100101" and the length is always a multiple of 8. Odd-length or
        /// non-hex input makes Base16Decode return null, and the foreach then throws
        /// NullReferenceException.
        /// </summary>
        public static string hexToBin(string s)		//把16进制字符串转成由"0"和"1"组成的二进制字符串
        {
            byte[] bytes = Base16Decode(s);
            string result = "";
            foreach (byte b in bytes)
            {
                string st = "";
                st = Convert.ToString(b, 2).PadLeft(8, '0');
                result += st;
            }

            return result;
        }

        /// <summary>
        /// Turns each 8-bit group into 10 characters: a leading '1', the 8 bits reversed (least
        /// significant first) and a trailing '0'; "00000001" gives "1100000000". The input length
        /// must be a multiple of 8, or chArr[j] reads past the end and throws. Characters other
        /// than '0' and '1' are skipped, which shortens their group.
        /// </summary>
        public static string binStringToCmdBinString(string binString)	//把二进制字符串每8位一组重组成指令位序列
        {
            string result = "";
            char[] chArr = binString.ToCharArray();

            for (int i = 0; i < binString.Length; i = i + 8)
            {
                string ss = "1";
                for (int j = i + 7; j >= i; j--)
                {
                    if (chArr[j] == '0')
                    {
                        ss += "0";
                    }
                    else if (chArr[j] == '1')
                    {
                        ss += "1";
                    }
                }
                ss += "0";
                result += ss;
            }
            return result;
        }



        /// <summary>
        /// Builds count = 10 bit periods of oneBitLenght = (outputFrequency / 2400) * 10 samples.
        /// Each period is a 0x80 pair, positive samples up to mid-period, a 0x80 pair at the
        /// midpoint, then negative samples. Example: 44100 Hz gives 18 * 10 = 180 samples per
        /// period and 1800 bytes. Rates below 2400 make oneBitLenght 0, and the division by it
        /// throws DivideByZeroException.
        /// </summary>
        public static byte[] createCommunicationWaveForSwipe(bool outputWaveDirection, int outputFrequency, int delay)
        {
            int count = 10;
            int oneBitLenght = ((outputFrequency / 2400) * 10);
            int bufferSize = oneBitLenght * count;

            bufferSize = ((bufferSize / oneBitLenght) * oneBitLenght);

            byte[] sendbuf = new byte[bufferSize];

            byte positiveByte = (byte)0x7b;
            byte negativeByte = (byte)0x83;
            byte lowByte = (byte)0x80;

            // Direction false swaps the positive and negative levels; the 0x80 level stays the
            // same.
            if (!outputWaveDirection)
            {
                positiveByte = (byte)0x83;
                negativeByte = (byte)0x7b;
            }

            // Samples are written in pairs, so the midpoint pair is written only when oneBitLenght
            // / 2 is even, as for 180 with half 90. Otherwise positive runs straight into
            // negative.
            for (int i = 0; i < bufferSize; i += oneBitLenght)
            {
                for (int j = 0; j < oneBitLenght; j += 2)
                {
                    if (j < oneBitLenght / 2)
                    {
                        if (j == 0)
                        {
                            sendbuf[i + j] = lowByte;
                            sendbuf[i + j + 1] = lowByte;
                        }
                        else
                        {
                            sendbuf[i + j] = positiveByte;
                            sendbuf[i + j + 1] = positiveByte;
                        }
                    }
                    else if (j == oneBitLenght / 2)
                    {
                        sendbuf[i + j] = lowByte;
                        sendbuf[i + j + 1] = lowByte;
                    }
                    else
                    {
                        sendbuf[i + j] = negativeByte;
                        sendbuf[i + j + 1] = negativeByte;
                    }
                }
            }

            return sendbuf;
        }



        /// <summary>
        /// Lays out 200 bytes of 0x80, then a preamble of onebitlenght * 11 bytes in a fixed
        /// 20-byte cycle, then onebitlenght * 5 bytes of 0x80. The data section follows: 10 bytes
        /// per character of strData, 2 spare bytes and onebitlenght * 25 tail bytes. Example at
        /// 48000 Hz: onebitlenght is 200, so a 10-character strData gives 200 + 2200 + 1000 + (100
        /// + 2 + 5000) = 8502 bytes.
        /// </summary>
        public static byte[] createCommunicationWave(string strData, bool outputWaveDirection, int outputFrequency, int delay)
        {
            byte second = 0x7b;
            byte third = 0x80;
            byte fourth = 0x83;
            // Direction false swaps the second and fourth levels; third (0x80) is the midpoint in
            // both directions.
            if (!outputWaveDirection)
            {
                second = 0x83;
                fourth = 0x7b;
            }

            int onebitlenght = (outputFrequency / 2400) * 10;
            int first_count = 200;											//最开始的静音段
            int second_count = onebitlenght * 11;
            int third_count = onebitlenght * 5;
            int fourth_count = onebitlenght * 25;


            int datalenth = strData.Length * 10 + 2 + fourth_count;			//数据波形大小
            byte[] bufferdataTemp = new byte[first_count + second_count + third_count + datalenth];
            byte[] sendbufferData;

            char[] chArr;

            int i;
            for (i = 0; i < first_count; i++)
            {
                bufferdataTemp[i] = third;
            }

            int j;
            // Each 20-byte cycle is a 0x80 pair, four pairs of second, a 0x80 pair and four pairs
            // of fourth, whatever onebitlenght is.
            for (i = first_count; i < second_count + first_count; i = i + 20)
            {
                for (j = 0; j < 20; j = j + 2)
                {
                    if (j < 10)
                    {
                        if (j == 0)
                        {
                            bufferdataTemp[i + j] = third;
                            bufferdataTemp[i + j + 1] = third;
                        }
                        else
                        {
                            bufferdataTemp[i + j] = second;
                            bufferdataTemp[i + j + 1] = second;
                        }
                    }
                    else if (j == 10)
                    {
                        bufferdataTemp[i + j] = third;
                        bufferdataTemp[i + j + 1] = third;
                    }
                    else
                    {
                        bufferdataTemp[i + j] = fourth;
                        bufferdataTemp[i + j + 1] = fourth;
                    }
                }
            }

            for (i = first_count + second_count; i < first_count + second_count + third_count; i++)
            {
                bufferdataTemp[i] = third;
            }

            sendbufferData = new byte[datalenth];
            // These two bytes are overwritten by the first data character whenever strData is not
            // empty.
            for (i = 0; i < 2; i++)													//前导
            {
                sendbufferData[i] = second;
            }

            chArr = strData.ToCharArray();
            // Each character takes 10 bytes. A '1' writes 8 bytes of second, led by a pair of
            // second when n is 0 or the previous byte was second, or by a 0x80 pair when it was
            // fourth. A '0' mirrors this, so every level change passes through 0x80. A leading '0'
            // reads index -1 and throws, so strData must start with '1', as
            // binStringToCmdBinString output always does.
            for (int n = 0; n < strData.Length; n++)
            {
                if (chArr[n] == '1')
                {
                    if (n == 0 || sendbufferData[n * 10 - 1] == second)
                    {
                        sendbufferData[n * 10] = second;
                        sendbufferData[n * 10 + 1] = second;
                    }
                    else if (sendbufferData[n * 10 - 1] == fourth)
                    {
                        sendbufferData[n * 10] = third;
                        sendbufferData[n * 10 + 1] = third;
                    }

                    for (j = n * 10 + 2; j < n * 10 + 10; j++)
                    {
                        sendbufferData[j] = second;
                    }
                }
                else if (chArr[n] == '0')
                {
                    if (sendbufferData[n * 10 - 1] == fourth)
                    {
                        sendbufferData[n * 10] = fourth;
                        sendbufferData[n * 10 + 1] = fourth;
                    }
                    else if (sendbufferData[n * 10 - 1] == second)
                    {
                        sendbufferData[n * 10] = third;
                        sendbufferData[n * 10 + 1] = third;
                    }

                    for (j = n * 10 + 2; j < n * 10 + 10; j++)
                    {
                        sendbufferData[j] = fourth;
                    }
                }
            }
            // Starts at 10 * length + 2 - 7, five bytes before the end of the last character.
            // Those 5 bytes, the 2 spare bytes and the whole tail become fourth; with 10
            // characters the fill starts at byte 95.
            for (i = sendbufferData.Length - fourth_count - 7; i < sendbufferData.Length; i++)
            {
                sendbufferData[i] = fourth;
            }
            Array.Copy(sendbufferData, 0, bufferdataTemp, first_count + second_count + third_count, datalenth);

            return bufferdataTemp;
        }


        /// <summary>
        /// Converts hex to bits with hexToBin, then to 10-bit groups with binStringToCmdBinString,
        /// then to a level wave with createCommunicationWave. For example "01" becomes "1100000000"
        /// before synthesis.
        /// </summary>
        public static byte[] getCommandAudioTrackUnipayIII(string strCommand, int outputSampleRate, bool outputWaveDirection)
        {
            int delay = 20;
            return createCommunicationWave(binStringToCmdBinString(hexToBin(strCommand)), outputWaveDirection, outputSampleRate, delay);
        }

        /// <summary>
        /// Runs the same pipeline with the same arguments as getCommandAudioTrackUnipayIII, so both
        /// return equal buffers for equal input.
        /// </summary>
        public static byte[] getAudioTrackCommand(string strCommand, int outputSampleRate, bool outputWaveDirection)	//把16进制指令转成指令波形
        {
            int delay = 20;
            return createCommunicationWave(binStringToCmdBinString(hexToBin(strCommand)), outputWaveDirection, outputSampleRate, delay);
        }



        /// <summary>
        /// Only a freqOutput of exactly 24000 selects the 24K patterns; every other rate uses the
        /// 48K ones.
        /// </summary>
        private static byte[] getWaveBufferDataByFlag(byte flag, int freqOutput)
        {
            if (freqOutput == 24000)
                return getWaveBufferDataByFlag24K(flag);
            else
                return getWaveBufferDataByFlag48K(flag);
        }

        /// <summary>
        /// Builds a pattern for flag 0, 1, 2, 3, 7 or 15 and returns null for any other value. The
        /// frame is an 8-byte zero line, num copies of lDataZero, another line and num copies of
        /// lDataOne, and it is repeated 18 times. Flag 7 uses num 240 and has no leading line.
        /// Example: flag 0 has num 10, a 16 + 160 = 176-byte frame and 3168 bytes in all.
        /// </summary>
        private static byte[] getWaveBufferDataByFlag48K(byte flag)
        {
            int n = 0;
            int num = 7;
            int zeroToOneMutipTime = 18;
            byte[] line = new byte[8];
            byte[] lDataZero = new byte[8]{
                (byte)127,(byte)127,(byte)127,(byte)127,
                (byte)127,(byte)127,(byte)127,(byte)127
            };
            byte[] lDataOne = new byte[8]{
                (byte)127,(byte)127,(byte)0,(byte)0,
                (byte)0x80,(byte)0x80,(byte)0x80,(byte)0x80
            };

            byte[] pFreamDataAll;

            // Direction 1 turns lDataZero into 7f 7f 80 80 7f 7f 7f 7f and lDataOne into 7f 7f 80
            // 80 80 80 80 80.
            if (waveDirection == 1)
            {
                lDataZero[0] = (byte)0x7f;
                lDataZero[1] = (byte)0x7f;
                lDataZero[2] = (byte)0x80;
                lDataZero[3] = (byte)0x80;
                lDataOne[0] = (byte)0x7f;
                lDataOne[1] = (byte)0x7f;
                lDataOne[2] = (byte)0x80;
                lDataOne[3] = (byte)0x80;
            }

            switch (flag)
            {
                case 0x00:
                    num = 10;
                    break;
                case 0x01:
                    num = 9;
                    break;
                case 0x02:
                    num = 13;
                    break;
                case 0x03:
                    num = 12;
                    break;
                case 0x07:
                    num = 240;
                    n = 0;
                    pFreamDataAll = new byte[line.Length + lDataZero.Length * num + lDataOne.Length * num];
                    for (int i = 0; i < num; i = i + 1)
                    {
                        Array.Copy(lDataZero, 0, pFreamDataAll, n, lDataZero.Length);
                        n += lDataZero.Length;
                    }
                    Array.Copy(line, 0, pFreamDataAll, n, line.Length);
                    n += line.Length;

                    for (int i = 0; i < num; i = i + 1)
                    {
                        Array.Copy(lDataOne, 0, pFreamDataAll, n, lDataOne.Length);
                        n += lDataOne.Length;
                    }

                    // Flag 7 frame: 8 + 240 * 8 * 2 = 3848 bytes, so 69264 bytes after 18 repeats.
                    n = 0;
                    byte[] pWaveBufferData = new byte[pFreamDataAll.Length * zeroToOneMutipTime];

                    for (int i = 0; i < zeroToOneMutipTime; i = i + 1)
                    {
                        Array.Copy(pFreamDataAll, 0, pWaveBufferData, n, pFreamDataAll.Length);
                        n += pFreamDataAll.Length;
                    }

                    return pWaveBufferData;
                case 0x04:
                    return null;
                case 0x05:
                    return null;
                case 0x06:
                    return null;
                default:
                    if (flag != 0x0F)
                        return null;
                    num = 13;
                    break;
            }
            pFreamDataAll = new byte[line.Length * 2 + lDataZero.Length * num + lDataOne.Length * num];
            Array.Copy(line, 0, pFreamDataAll, 0, line.Length);
            n = line.Length;
            for (int i = 0; i < num; i = i + 1)
            {
                Array.Copy(lDataZero, 0, pFreamDataAll, n, lDataZero.Length);
                n += lDataZero.Length;
            }

            Array.Copy(line, 0, pFreamDataAll, n, line.Length);
            n += line.Length;

            for (int i = 0; i < num; i = i + 1)
            {
                Array.Copy(lDataOne, 0, pFreamDataAll, n, lDataOne.Length);
                n += lDataOne.Length;
            }

            n = 0;
            byte[] pWaveBufferData2 = new byte[pFreamDataAll.Length * zeroToOneMutipTime];
            for (int i = 0; i < zeroToOneMutipTime; i = i + 1)
            {
                Array.Copy(pFreamDataAll, 0, pWaveBufferData2, n, pFreamDataAll.Length);
                n += pFreamDataAll.Length;
            }

            return pWaveBufferData2;
        }


        /// <summary>
        /// Uses the same layout as the 48K builder but with a 4-byte zero line and other counts:
        /// flags 0, 1, 3, 7 and 15 use num 93, 92, 53, 46 and 46. Flag 2 uses 53 without the
        /// leading line, and other flags return null. Example: flag 0 gives 8 + 2 * 93 * 8 = 1496
        /// bytes per frame and 26928 in all.
        /// </summary>
        private static byte[] getWaveBufferDataByFlag24K(byte flag)
        {
            int n = 0;
            int num = 2;
            int zeroToOneMutipTime = 18;

            byte[] pWaveBufferData;

            byte[] line = new byte[4];

            byte[] lDataZero = new byte[8] {
                (byte)0x7f, (byte)0x7f,
                (byte)0x80, (byte)0x80,
                (byte)0x7f, (byte)0x7f,
                (byte)0x80, (byte)0x80,
            };

            byte[] lDataOne = new byte[8] {
                (byte)0x7f, (byte)0x7f,
                (byte)0x7f, (byte)0x7f,
                (byte)0, (byte)0,
                (byte)0x80, (byte)0x80
            };

            byte[] pFreamDataAll;

            // lDataZero already starts 7f 7f 80 80, so direction 1 only changes lDataOne, to 7f 7f
            // 80 80 00 00 80 80.
            if (waveDirection == 1)
            {
                lDataZero[0] = (byte)0x7f;
                lDataZero[1] = (byte)0x7f;
                lDataZero[2] = (byte)0x80;
                lDataZero[3] = (byte)0x80;
                lDataOne[0] = (byte)0x7f;
                lDataOne[1] = (byte)0x7f;
                lDataOne[2] = (byte)0x80;
                lDataOne[3] = (byte)0x80;
            }

            switch (flag)
            {
                case 0x02:
                    num = 53;
                    n = 0;
                    pFreamDataAll = new byte[line.Length + lDataZero.Length * num + lDataOne.Length * num];
                    for (int i = 0; i < num; i = i + 1)
                    {
                        Array.Copy(lDataZero, 0, pFreamDataAll, n, lDataZero.Length);
                        n += lDataZero.Length;
                    }
                    Array.Copy(line, 0, pFreamDataAll, n, line.Length);
                    n += line.Length;
                    for (int i = 0; i < num; i = i + 1)
                    {
                        Array.Copy(lDataOne, 0, pFreamDataAll, n, lDataOne.Length);
                        n += lDataOne.Length;
                    }
                    n = 0;
                    pWaveBufferData = new byte[pFreamDataAll.Length * zeroToOneMutipTime];

                    for (int i = 0; i < zeroToOneMutipTime; i = i + 1)
                    {
                        Array.Copy(pFreamDataAll, 0, pWaveBufferData, n, pFreamDataAll.Length);
                        n += pFreamDataAll.Length;
                    }

                    return pWaveBufferData;
                case 0x00:
                    num = 93;
                    break;
                case 0x01:
                    num = 92;
                    break;

                case 0x03:
                    num = 53;
                    break;

                case 0x07:
                    num = 46;
                    break;

                case 0x04:
                    return null;
                case 0x05:
                    return null;
                case 0x06:
                    return null;
                default:
                    if (flag != 0x0F)
                        return null;
                    num = 46;
                    break;
            }

            pFreamDataAll = new byte[line.Length * 2 + lDataZero.Length * num + lDataOne.Length * num];

            Array.Copy(line, 0, pFreamDataAll, 0, line.Length);
            n = line.Length;
            for (int i = 0; i < num; i = i + 1)
            {
                Array.Copy(lDataZero, 0, pFreamDataAll, n, lDataZero.Length);
                n += lDataZero.Length;
            }

            Array.Copy(line, 0, pFreamDataAll, n, line.Length);
            n += line.Length;

            for (int i = 0; i < num; i = i + 1)
            {
                Array.Copy(lDataOne, 0, pFreamDataAll, n, lDataOne.Length);
                n += lDataOne.Length;
            }

            n = 0;
            pWaveBufferData = new byte[pFreamDataAll.Length * zeroToOneMutipTime];

            for (int i = 0; i < zeroToOneMutipTime; i = i + 1)
            {
                Array.Copy(pFreamDataAll, 0, pWaveBufferData, n, pFreamDataAll.Length);
                n += pFreamDataAll.Length;
            }

            return pWaveBufferData;
        }




        /// <summary>
        /// Emits 3 periods of 1200 Hz, then a preamble of 20 zero bytes and the command, then 4
        /// periods of 1200 Hz. Preamble and command are split into 2-bit symbols, each played as
        /// two periods of its kQIT_PERIOD_FREQ tone. Example at 48000 Hz with command "00": 1200 Hz
        /// is 40 frames and symbol 0 is 36 frames, so 84 symbols give 7 * 40 + 84 * 36 * 2 = 6328
        /// frames, or 12656 bytes. Odd-length or non-hex input leaves command null, and
        /// synth_cmdToQit then throws NullReferenceException.
        /// </summary>
        public static byte[] synthesizeCommandString(string strCommand, int playbackFrequency, bool outputDirection, string outputWaveType)
        {
            byte[] command = Base16Decode(strCommand);
            int leadByte = 3;
            int tailByte = 4;
            byte[] frames = new byte[] { (byte)0 };
            int framesCount = 20;
            byte[] framesCmd = new byte[framesCount * frames.Length];
            for (int i = 0; i < framesCount; ++i)
                Array.Copy(frames, 0, framesCmd, i * frames.Length, frames.Length);

            byte[] pqitFramesCmd = synth_cmdToQit(framesCmd);
            byte[] pqitCommand = synth_cmdToQit(command);
            int playCycle = 2;
            byte[] cycle1 = synthesizeStereoWavePeriod(1200, playbackFrequency, outputDirection, outputWaveType);
            // The per-symbol chunks are rebuilt only when rate, direction or wave type differ from
            // the last build; the string != compares contents.
            if (cachedFskChunk == null || cachedFskChunk_freq != playbackFrequency ||
                cachedFskChunk_dir != outputDirection || cachedFskChunk_type != outputWaveType)
            {
                cachedFskChunk = new byte[kQIT_PERIOD_FREQ.Length][];
                for (int i = 0; i < kQIT_PERIOD_FREQ.Length; ++i)
                {
                    byte[] tempCycle = synthesizeStereoWavePeriod(kQIT_PERIOD_FREQ[i], playbackFrequency, outputDirection, outputWaveType);
                    cachedFskChunk[i] = new byte[tempCycle.Length * playCycle];
                    for (int j = 0; j < playCycle; ++j)
                        Array.Copy(tempCycle, 0, cachedFskChunk[i], j * tempCycle.Length, tempCycle.Length);
                }
                cachedFskChunk_freq = playbackFrequency;
                cachedFskChunk_dir = outputDirection;
                cachedFskChunk_type = outputWaveType;
            }
            // Sized in frames, then converted to bytes: the lead and tail periods plus twice the
            // summed symbol periods. The size fits exactly because synth_qperiodLenSum and the
            // period builders both round playbackFrequency / frequency in the same way.
            byte[] toTrack = new byte[(cycle1.Length / kFRAME_SIZE * (leadByte + tailByte) +
                                       (synth_qperiodLenSum(pqitFramesCmd, playbackFrequency) + synth_qperiodLenSum(pqitCommand, playbackFrequency)) * playCycle)
                                       * kFRAME_SIZE];
            int n = 0;

            for (int i = 0; i < leadByte; ++i)
            {
                Array.Copy(cycle1, 0, toTrack, n, cycle1.Length);
                n += cycle1.Length;
            }

            for (int i = 0; i < pqitFramesCmd.Length; ++i)
            {
                byte index = pqitFramesCmd[i];
                Array.Copy(cachedFskChunk[index], 0, toTrack, n, cachedFskChunk[index].Length);
                n += cachedFskChunk[index].Length;
            }

            for (int i = 0; i < pqitCommand.Length; ++i)
            {
                byte index = pqitCommand[i];
                Array.Copy(cachedFskChunk[index], 0, toTrack, n, cachedFskChunk[index].Length);
                n += cachedFskChunk[index].Length;
            }

            for (int i = 0; i < tailByte; ++i)
            {
                Array.Copy(cycle1, 0, toTrack, n, cycle1.Length);
                n += cycle1.Length;
            }

            return toTrack;
        }

        /// <summary>
        /// Repeats one stereo period of outputFrequency outputFrequency * 5 times, about five
        /// seconds of tone. Example: 44100 Hz and 1000 Hz give a 44-frame (88-byte) period, 5000
        /// repeats and 440000 bytes. type chooses sine or square.
        /// </summary>
        public static byte[] makePowerWaveBuffer2(int outputSamplingRate, int outputFrequency, bool outputDirection, string type)
        {
            double busyCycle = 5.0;
            // The product is truncated to int, so a fractional busyCycle would drop part of a
            // period.
            int playCycle = (int)(outputFrequency * busyCycle);
            byte[] toTrack = synthesizeStereoWavePeriod(outputFrequency, outputSamplingRate, outputDirection, type);
            int toTrackLen = toTrack.Length;
            byte[] temp_4800 = new byte[toTrackLen * playCycle];
            for (int n = 0; n < playCycle; ++n)
                Array.Copy(toTrack, 0, temp_4800, n * toTrackLen, toTrackLen);
            return temp_4800;
        }

        /// <summary>
        /// Reads pairs of hex digits in either case, high digit first, so "aF" gives 0xAF. Odd
        /// length or any non-hex character returns null, an empty string gives an empty array, and
        /// null input throws NullReferenceException at Length.
        /// </summary>
        static byte[] Base16Decode(string encodedString)
        {
            // basic format check
            if (encodedString.Length % 2 != 0)
            {
                return null;
            }

            // do the conversion
            char[] chArr = encodedString.ToCharArray();
            byte[] data = new byte[encodedString.Length / 2];
            char ch;                    // character to convert to a byte value
            byte b;                    // encoded byte
            for (int n = 0; n < data.Length; ++n)
            {
                ch = chArr[2 * n];
                if (ch >= '0' && ch <= '9')
                {
                    b = (byte)(ch - '0');
                }
                else if (ch >= 'a' && ch <= 'f')
                {
                    b = (byte)(ch - 'a' + 10);
                }
                else if (ch >= 'A' && ch <= 'F')
                {
                    b = (byte)(ch - 'A' + 10);
                }
                else
                {
                    return null;
                }
                b <<= 4;
                ch = chArr[2 * n + 1];
                if (ch >= '0' && ch <= '9')
                {
                    b += (byte)(ch - '0');
                }
                else if (ch >= 'a' && ch <= 'f')
                {
                    b += (byte)(ch - 'a' + 10);
                }
                else if (ch >= 'A' && ch <= 'F')
                {
                    b += (byte)(ch - 'A' + 10);
                }
                else
                {
                    return null;
                }

                data[n] = b;
            }

            return data;
        }

        /// <summary>
        /// Exactly "sine", matched case-sensitively, selects the sine builder; any other string
        /// gives a square wave, and a null type throws NullReferenceException.
        /// </summary>
        static byte[] synthesizeStereoWavePeriod(int waveFrequency,
                                                 int samplingRate,
                                                 bool direction,
                                                 string type)
        {
            if (type.Equals("sine"))
            {
                return synthesizeStereoSineWavePeriod(waveFrequency, samplingRate, direction);
            }
            else
            {
                return synthesizeStereoSquareWavePeriod(waveFrequency, samplingRate, direction);
            }
        }

        /// <summary>
        /// Returns waveLength = round(playbackFrequency / squareWaveFrequency) stereo frames. They
        /// are a midpoint frame, the lead frames of phase2, another midpoint frame and the tail
        /// frames of phase3. Each frame holds opposite levels, 123 and 131, on its two channels.
        /// </summary>
        static byte[] synthesizeStereoSquareWavePeriod(int squareWaveFrequency,
                                                       int playbackFrequency,
                                                       bool outputDirection)
        {
            if (squareWaveFrequency <= 0 || playbackFrequency <= 0)
            {
                throw new ArgumentException();
            }

            int waveLength = (int)Math.Round(((double)playbackFrequency) / squareWaveFrequency);
            int waveLength_half = waveLength / 2;
            // The extra frame of an odd waveLength goes to the lead, so the parts always sum to
            // waveLength; 37 gives 1 + 18 + 1 + 17.
            int leadSamplePoints_Reminder = waveLength_half - 1 + (waveLength & 0x1);
            int tailSamplePoints = waveLength_half - 1;
            byte middlePoint = 127;
            byte H = 123;
            byte L = 131;
            int samplePointPerFrame = 2;
            byte[] phase1 = new byte[] { middlePoint, middlePoint };
            byte[] phase2 = new byte[] { L, H };
            byte[] phase3 = new byte[] { H, L };
            // Swapping the phases makes the other half-cycle come first, which inverts both
            // channels.
            if (outputDirection == true)
            {
                // swap phase2 & phase3 for opposite output
                byte[] pTemp = phase2;
                phase2 = phase3;
                phase3 = pTemp;
            }
            byte[] tempSquare = new byte[waveLength * samplePointPerFrame];
            int i = 0;
            Array.Copy(phase1, 0, tempSquare, i, samplePointPerFrame);
            i += samplePointPerFrame;
            for (int j = 0; j < leadSamplePoints_Reminder; ++j, i += samplePointPerFrame)
                Array.Copy(phase2, 0, tempSquare, i, samplePointPerFrame);
            Array.Copy(phase1, 0, tempSquare, i, samplePointPerFrame);
            i += samplePointPerFrame;
            for (int j = 0; j < tailSamplePoints; ++j, i += samplePointPerFrame)
                Array.Copy(phase3, 0, tempSquare, i, samplePointPerFrame);

            return tempSquare;
        }

        /// <summary>
        /// One period of waveLength frames, each sampled at the middle of its slot, (i + 0.5) /
        /// waveLength of a cycle. outputDirection true swaps the two channels. Fewer than 4 frames
        /// per period throws; an 8000 Hz rate with a 3000 Hz tone rounds to 3.
        /// </summary>
        static byte[] synthesizeStereoSineWavePeriod(int sineWaveFrequency,
                                                     int playbackFrequency,
                                                     bool outputDirection)
        {
            if (sineWaveFrequency <= 0 || playbackFrequency <= 0)
            {
                throw new ArgumentException();
            }

            int waveLength = (int)Math.Round(((double)playbackFrequency) / sineWaveFrequency);
            if (waveLength < 4)
            {
                throw new ArgumentException("sample rate: " + playbackFrequency +
                                            "too small for sine wave with frequency: " + sineWaveFrequency);
            }
            int samplePointsPerFrame = 2;
            byte[] pTemp = new byte[waveLength * samplePointsPerFrame];
            for (int i = 0; i < waveLength; ++i)
            {
                // Scaled into 0 to 254 around 127.5, and the second channel holds 255 minus the
                // first; for waveLength 4 and i = 0, sin(pi/4) gives 217 and 38.
                double radians = 2 * Math.PI * (i + 0.5) / waveLength;
                byte base_byte = (byte)(127 * Math.Sin(radians) + 127.5);
                byte base_byte_swap = (byte)(255 - base_byte);
                pTemp[i * samplePointsPerFrame] = outputDirection ? base_byte_swap : base_byte;
                pTemp[i * samplePointsPerFrame + 1] = outputDirection ? base_byte : base_byte_swap;
            }
            return pTemp;
        }

        /// <summary>
        /// Total frames for a symbol string, one period of round(playbackFrequency / tone) frames
        /// per symbol; each symbol must be below 8 to index the table, and synth_cmdToQit only
        /// yields 0 to 3.
        /// </summary>
        static int synth_qperiodLenSum(byte[] qitString, int playbackFrequency)
        {
            int[] qitPeriodLen = new int[kQIT_PERIOD_FREQ.Length];
            for (int i = 0; i < kQIT_PERIOD_FREQ.Length; ++i)
                qitPeriodLen[i] = (int)Math.Round(((double)playbackFrequency) / kQIT_PERIOD_FREQ[i]);
            int samplePoints = 0;
            for (int i = 0; i < qitString.Length; ++i)
                samplePoints += qitPeriodLen[(int)qitString[i]];
            return samplePoints;
        }

        /// <summary>
        /// Splits each byte into four 2-bit symbols, least significant pair first, so the result is
        /// four times the input length; for example 0xB4 (10110100) gives 0, 1, 3, 2.
        /// </summary>
        static byte[] synth_cmdToQit(byte[] command_string)
        {
            byte[] qitarr = new byte[command_string.Length * 4];
            int n = 0;
            for (int i = 0; i < command_string.Length; ++i)
            {
                byte pTemp = command_string[i];
                for (int j = 0; j < 8; j += 2)
                {
                    byte temp = (byte)((pTemp >> j) & 0x3);
                    qitarr[n] = temp;
                    n += 1;
                }
            }
            return qitarr;
        }

        /// <summary>
        /// Holds one chunk per kQIT_PERIOD_FREQ entry, each two periods of that tone, plus the
        /// rate, direction and wave type it was built for; synthesizeCommandString checks and
        /// refills it.
        /// </summary>
        static byte[][] cachedFskChunk = null;
        static int cachedFskChunk_freq;
        static bool cachedFskChunk_dir;
        static string cachedFskChunk_type;

    }
}
