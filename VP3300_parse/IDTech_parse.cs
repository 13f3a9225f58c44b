/*
 * Turns raw byte frames from card reader devices into IDTTransactionData objects and reports them
 * through IDT_Device.sendCallback. processReceivedData XORs each byte of a frame with 0x55 in
 * place and then tries an order-sensitive chain of frame shapes. Most matching branches fill
 * cData, fire one callback, wipe buffers and return. Branches read and reset static flags on
 * IDT_Device such as emvEvent, cardSwiped and pinpadEvent, so how a frame is handled depends on
 * earlier frames. The parser* helpers decode swipe layouts, checkTTK rebuilds the tag set on one
 * declined path, and the static attributeByte carries an encryption attribute into
 * IDTTransactionData.setTransactionAttributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IDTechSDK;
using System.Reflection;
using System.Diagnostics;

namespace VP3300_parse
{
    /// <summary>
    /// Holds only static members, so attributeByte and every IDT_Device flag touched here are
    /// shared by all callers. Frames handled at the same time on different threads share that
    /// state.
    /// </summary>
    class IDTech_parse
    {
        public static string DLL_Version()
        {
            string productName = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return String.Format("{0}, Version {1}\r\n", productName, version);
        }

        /// <summary>
        /// Encryption-attribute byte handed to IDTTransactionData.setTransactionAttributes. It is
        /// filled from the first byte of tag DFEE26 when that tag is present, and from a fixed
        /// frame offset in some branches. It is static and is not reset when processReceivedData
        /// starts, so a path that finds no DFEE26 and assigns nothing itself reuses the value an
        /// earlier frame left, and checkTTK does the same.
        /// </summary>
        static byte attributeByte;

        /// <summary>
        /// Decodes a plaintext swipe with a fixed header: bytes 3, 4 and 5 give the lengths of
        /// tracks 1 to 3, and the track text starts at byte 9. Each track may be followed by a 0x0D
        /// separator, which is skipped. The capture is marked as unencrypted RF, iccPresent is set
        /// from the track 2 service code, and the result is reported as a swipe. Callers pass
        /// either a payload cut out of a larger frame or the whole frame.
        /// </summary>
        private static void parserPlaintextNGAMSRFormat(IDTTransactionData cData, byte[] resData)
        {
            cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_NONE_ENCRYPT;
            cData.captureCardType = CAPTURE_CARD_TYPE.IDT_RF;
            cData.isCTLS = 2;
            // Each length is a single byte, so a track holds at most 255 characters. A length of 0
            // leaves that track field untouched.
            cData.msr_track1Length = resData[3];
            cData.msr_track2Length = resData[4];
            cData.msr_track3Length = resData[5];

            // Track text begins after a 9-byte header. Bytes 0-2 and 6-8 are not read by this
            // parser.
            int resIndex = 9;
            if (cData.msr_track1Length > 0)
            {
                cData.msr_track1 = Common.byteToString(resData, resIndex, cData.msr_track1Length);
                resIndex += cData.msr_track1Length;
                // A 0x0D after a track is a separator, not data. With a track 1 length of 10, the
                // text is bytes 9-18 and resIndex becomes 19. If byte 19 is 0x0D, the next track
                // starts at byte 20.
                if (resData[resIndex] == 0x0D)
                {
                    resIndex += 1;
                }
            }
            if (cData.msr_track2Length > 0)
            {
                cData.msr_track2 = Common.byteToString(resData, resIndex, cData.msr_track2Length);
                // Splits track 2 at '='. The part after the first '=' starts with four expiry
                // digits, so its character at index 4 is the first service-code digit. A '2' or
                // '6' there marks a chip card (iccPresent 1). For ";4000123412341234=2512201" that
                // character is '2'.
                string[] tempSplit2 = cData.msr_track2.Split('=');
                if (tempSplit2 != null && tempSplit2.Length > 1)
                {
                    string expYear = tempSplit2[1];
                    // A remainder of four characters or fewer carries no service code, and
                    // iccPresent then stays as it was.
                    if (expYear.Length > 4)
                    {
                        char serviceCode = expYear[4];
                        if (serviceCode == '2' || serviceCode == '6')
                        {
                            cData.iccPresent = 1;
                        }
                        // Only an iccPresent that is still zero is set to 2, so the chip value set
                        // just above wins.
                        if (cData.iccPresent == 0)
                        {
                            cData.iccPresent = 2;
                        }
                    }
                }
                resIndex += cData.msr_track2Length;
                if (resData[resIndex] == 0x0D)
                {
                    resIndex += 1;
                }
            }
            // Track 3 is read the same way, without a service-code check.
            if (cData.msr_track3Length > 0)
            {
                cData.msr_track3 = Common.byteToString(resData, resIndex, cData.msr_track3Length);
                resIndex += cData.msr_track3Length;
                if (resData[resIndex] == 0x0D)
                {
                    resIndex += 1;
                }
            }
            // Every frame decoded here is reported as a swipe event, even when all three lengths
            // are zero.
            cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
        }

        /// <summary>
        /// Decodes an encrypted swipe frame. Byte 0 holds attribute bits, bytes 6-8 the three track
        /// lengths, byte 9 a track-presence mask and byte 10 a field-presence mask. From byte 11
        /// the fields follow in a fixed order: masked tracks, encrypted track blocks, session ID,
        /// three hashes, serial number and KSN. Each field is read only when its mask bit is set,
        /// and arrayPos advances cumulatively, so one wrong bit or length shifts every later field.
        /// The whole frame is kept in msr_rawData.
        /// </summary>
        private static void parserUniPayEncryptionMSRFormat(IDTTransactionData cData, byte[] resData)
        {
            //Encrypted Format
            cData.msr_rawData = resData;
            // Bit 0x02 of byte 0 selects the key scheme: set means TDES and clear means DUKPT.
            // Exactly one of the two tests is true.
            if ((resData[0] & 0x02) == 0x02)
            {
                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_TDES_ENCRYPT;
            }

            if ((resData[0] & 0x02) == 0x00)
            {
                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_DUKPT_ENCRYPT;
            }

            // Passes byte 0 to the shared attribute helper with key type 0. This happens after
            // captureEncryptType is chosen above.
            IDTTransactionData.setTransactionAttributes(resData[0], ref cData, 0x00);

            // Byte 5 is kept as the encode status. Bytes 1-4 are not read by this parser.
            cData.msr_captureEncodeStatus = resData[5];
            int track1EncryptionLen = resData[6];
            int track2EncryptionLen = resData[7];
            int track3EncryptionLen = resData[8];
            // In tempTrackBit, bits 0x01, 0x02 and 0x04 say whether masked tracks 1-3 follow, and
            // bit 0x20 marks a chip card. In encryptionBit, bits 0x01-0x04 flag encrypted track
            // blocks, 0x08-0x20 the three 20-byte hashes, 0x40 the 8-byte session ID and 0x80 the
            // KSN.
            char tempTrackBit = (char)resData[9];
            char encryptionBit = (char)resData[10];
            // Encrypted track blocks are padded up to a multiple of this size: 8 bytes for DUKPT
            // and 16 when byte 0 selected TDES.
            int encBlockSize = 8;
            if (cData.captureEncryptType == CAPTURE_ENCRYPT_TYPE.IDT_TDES_ENCRYPT)
            {
                encBlockSize = 16;
            }

            // Bit 0x20 of the track mask marks a chip card. Otherwise the next test records
            // iccPresent as 2.
            if ((tempTrackBit & 0x20) == 0x20)
            {
                cData.iccPresent = 1;
            }

            if (cData.iccPresent == 0)
            {
                cData.iccPresent = 2;
            }

            // Variable-length data starts right after the 11 fixed header bytes (0-10).
            int arrayPos = 11;
            if ((tempTrackBit & 0x01) == 0x01)
            {
                // Each masked byte becomes a char with the same numeric value. The presence flag
                // comes from the mask, but the length comes from byte 6.
                char[] encTrack = new char[track1EncryptionLen];
                for (int i = 0; i < encTrack.Length; i++)
                {
                    encTrack[i] = (char)resData[arrayPos + i];
                }

                arrayPos = arrayPos + track1EncryptionLen;
                cData.msr_track1 = new string(encTrack);
                cData.msr_track1Length = track1EncryptionLen;
            }

            // Track 2 starts where track 1 ended, or at byte 11 when the track 1 bit is clear.
            if ((tempTrackBit & 0x02) == 0x02)
            {
                char[] encTrack = new char[track2EncryptionLen];
                for (int i = 0; i < encTrack.Length; i++)
                {
                    encTrack[i] = (char)resData[arrayPos + i];
                }

                arrayPos = arrayPos + track2EncryptionLen;
                cData.msr_track2 = new string(encTrack);
                cData.msr_track2Length = track2EncryptionLen;
            }

            // Track 3 follows whichever masked tracks came before it.
            if ((tempTrackBit & 0x04) == 0x04)
            {
                char[] encTrack = new char[track3EncryptionLen];
                for (int i = 0; i < encTrack.Length; i++)
                {
                    encTrack[i] = (char)resData[arrayPos + i];
                }

                arrayPos = arrayPos + track3EncryptionLen;
                cData.msr_track3 = new string(encTrack);
                cData.msr_track3Length = track3EncryptionLen;
            }

            // get encrypted trackblock
            if ((encryptionBit & 0x01) == 0x01)
            {
                // Bit 0x01 of encryptionBit adds the encrypted track 1 block, whose length is the
                // clear length rounded up to the block size. With length 37 and an 8-byte block,
                // 37 % 8 = 5 and 8 - 5 = 3, so 40 bytes are read. With a 16-byte block, 37 % 16 =
                // 5 gives a pad of 11 and 48 bytes. A length already on a boundary, such as 40
                // with 8, gives a pad of 8, which is reset to 0.
                int encPadLenTrack1 = encBlockSize - track1EncryptionLen % encBlockSize;
                if (encPadLenTrack1 == encBlockSize)
                {
                    encPadLenTrack1 = 0;
                }

                encPadLenTrack1 += track1EncryptionLen;

                byte[] encTrack = new byte[encPadLenTrack1];
                for (int i = 0; i < encTrack.Length; i++)
                {
                    encTrack[i] = resData[arrayPos + i];
                }

                arrayPos = arrayPos + encPadLenTrack1;
                cData.msr_encTrack1 = encTrack;
            }

            if ((encryptionBit & 0x02) == 0x02)
            {
                // The same padding rule applies to track 2. Its block follows the track 1 block,
                // or the masked tracks when there is no track 1 block.
                int encPadLenTrack2 = encBlockSize - track2EncryptionLen % encBlockSize;
                if (encPadLenTrack2 == encBlockSize)
                {
                    encPadLenTrack2 = 0;
                }

                encPadLenTrack2 += track2EncryptionLen;

                byte[] encTrack = new byte[encPadLenTrack2];
                for (int i = 0; i < encTrack.Length; i++)
                {
                    encTrack[i] = resData[arrayPos + i];
                }

                arrayPos = arrayPos + encPadLenTrack2;
                cData.msr_encTrack2 = encTrack;
            }

            if ((encryptionBit & 0x04) == 0x04)
            {
                // The track 3 block follows in turn, padded the same way.
                int encPadLenTrack3 = encBlockSize - track3EncryptionLen % encBlockSize;
                if (encPadLenTrack3 == encBlockSize)
                {
                    encPadLenTrack3 = 0;
                }

                encPadLenTrack3 += track3EncryptionLen;

                byte[] encTrack = new byte[encPadLenTrack3];
                for (int i = 0; i < encTrack.Length; i++)
                {
                    encTrack[i] = resData[arrayPos + i];
                }

                arrayPos = arrayPos + encPadLenTrack3;
                cData.msr_encTrack3 = encTrack;
            }
            // extra field
            if ((encryptionBit & 0x40) == 0x40)
            {
                // Bit 0x40 adds an 8-byte session ID right after the encrypted blocks and before
                // any hash.
                byte[] sessionID = new byte[8];
                for (int i = 0; i < sessionID.Length; i++)
                {
                    sessionID[i] = resData[arrayPos + i];
                }

                arrayPos = arrayPos + 8;
                cData.msr_sessionID = sessionID;
            }
            if ((encryptionBit & 0x08) == 0x08)
            {
                // Bits 0x08, 0x10 and 0x20 each add a 20-byte hash, for tracks 1, 2 and 3 in that
                // order.
                byte[] hash = new byte[20];
                for (int i = 0; i < hash.Length; i++)
                {
                    hash[i] = resData[arrayPos + i];
                }

                arrayPos = arrayPos + hash.Length;
                cData.msr_hashTrack1 = hash;
            }
            if ((encryptionBit & 0x10) == 0x10)
            {
                byte[] hash = new byte[20];
                for (int i = 0; i < hash.Length; i++)
                {
                    hash[i] = resData[arrayPos + i];
                }

                arrayPos = arrayPos + hash.Length;
                cData.msr_hashTrack2 = hash;
            }
            if ((encryptionBit & 0x20) == 0x20)
            {
                byte[] hash = new byte[20];
                for (int i = 0; i < hash.Length; i++)
                {
                    hash[i] = resData[arrayPos + i];
                }

                arrayPos = arrayPos + hash.Length;
                cData.msr_hashTrack3 = hash;
            }

            // A 10-character device serial number is read only when more than 10 bytes remain.
            // With exactly 10 bytes left it is skipped and arrayPos does not move.
            if ((resData.Length - arrayPos) > 10)
            {
                char[] deviceSN = new char[10];
                for (int i = 0; i < deviceSN.Length; i++)
                {
                    deviceSN[i] = (char)resData[arrayPos + i];
                }

                arrayPos = arrayPos + 10;
                cData.device_RSN = new string(deviceSN);
            }
            if ((encryptionBit & 0x80) == 0x80)
            {
                // The KSN needs bit 0x80 and, after the serial, more than 10 bytes still left.
                // With 10 or fewer remaining, msr_KSN stays unset.
                if ((resData.Length - arrayPos) > 10)
                {
                    byte[] ksn = new byte[10];
                    for (int i = 0; i < ksn.Length; i++)
                    {
                        ksn[i] = resData[arrayPos + i];
                    }

                    arrayPos = arrayPos + ksn.Length;
                    cData.msr_KSN = ksn;
                }
            }
        }

        /// <summary>
        /// Decodes a plaintext swipe whose byte 0 is a header and whose other bytes are track text.
        /// Only text that starts with '%' is split into tracks. Any other text sets just the
        /// encryption type and the attributes from byte 0.
        /// </summary>
        private static void parserUniPayPlaintextMSRFormat(IDTTransactionData cData, byte[] resData)
        {
            // tracksData holds every byte after the header, each turned into a char with the same
            // value.
            char[] tracksData = new char[resData.Length - 1];
            for (int i = 0; i < tracksData.Length; i++)
            {
                tracksData[i] = (char)resData[i + 1];
            }

            // Maps bit 0x02 of byte 0 to enum value 1 when clear and 2 when set: (0 >> 1) + 1 = 1,
            // and (0x02 >> 1) + 1 = 2.
            cData.captureEncryptType = (CAPTURE_ENCRYPT_TYPE)(((resData[0] & 0x02) >> 1) + 1);

            IDTTransactionData.setTransactionAttributes(resData[0], ref cData, 0x00);

            // resData[1] is the first track character, compared with '%' by numeric value.
            if (resData[1] == '%')
            {
                string tempTracksData = new string(tracksData);
                // Splitting on '?' drops the terminators, so each kept piece gets one added back.
                // "%B1^X?;2=3?" splits into "%B1^X", ";2=3" and "". That gives track 1 "%B1^X?"
                // and track 2 ";2=3?", and the empty third piece is ignored.
                string[] tracks = tempTracksData.Split('?');
                cData.msr_cardType = CAPTURE_ENCODE_TYPE.IDT_HID;

                if (tracks.Count() > 0)
                {
                    string t1 = tracks[0];
                    // Pieces of one character or less are treated as empty and leave the track
                    // unset.
                    if (t1.Length > 1)
                    {
                        cData.msr_track1 = t1 + "?";
                        cData.msr_track1Length = cData.msr_track1.Length;
                    }
                }

                if (tracks.Count() > 1)
                {
                    string t2 = tracks[1];
                    if (t2.Length > 1)
                    {
                        cData.msr_track2 = t2 + "?";
                        cData.msr_track2Length = cData.msr_track2.Length;
                    }
                }

                if (tracks.Count() > 2)
                {
                    string t3 = tracks[2];
                    if (t3.Length > 1)
                    {
                        cData.msr_track3 = t3 + "?";
                        cData.msr_track3Length = cData.msr_track3.Length;
                        // When the third piece itself starts with '%', the card type changes to
                        // IDT_HID_T3.
                        if (cData.msr_track3.StartsWith("%"))
                        {
                            cData.msr_cardType = CAPTURE_ENCODE_TYPE.IDT_HID_T3;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when Common.checkNotification recognises the frame as a device
        /// notification, which tells processReceivedData to stop. Plugged, unplugged and
        /// battery-level notifications also reset SDK status and raise IDTECH_DEVICE_NOTIFICATION
        /// with a fresh cData that holds only the notification type. Any other recognised type is
        /// swallowed with no callback.
        /// </summary>
        private static bool processNotification(byte[] respI)
        {
            EVENT_NOTIFICATION_Types notification = 0;
            bool result = Common.checkNotification(respI, ref notification);
            if (result)
            {
                RETURN_CODE code = 0;
                IDTTransactionData cData = new IDTTransactionData();
                cData.Notification = notification;

                switch (notification)
                {
                    case EVENT_NOTIFICATION_Types.IDTECH_EVENT_NOTIFICATION_PLUGGED:
                    case EVENT_NOTIFICATION_Types.IDTECH_EVENT_NOTIFICATION_UNPLUGGED:
                    case EVENT_NOTIFICATION_Types.IDTECH_EVENT_NOTIFICATION_BATTERY_LEVEL:
                        IDT_Device.resetSDKStatus();
                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_NOTIFICATION, null, cData, null, code);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs on a background task, started by the swipe-not-allowed branches when
        /// _autoAuthenticate is set. It resets SDK status first, then asks the shared controller to
        /// authenticate the transaction with no extra data.
        /// </summary>
        private static void threadAuthenticate()
        {
            IDT_Device.resetSDKStatus();
            IDT_Device.sharedController.emv_authenticateTransaction(null);
        }

        /// <summary>
        /// Handles one frame from a device and changes the array in place. Every byte is XORed with
        /// 0x55 on entry, some header bytes may be overwritten, and when IDT_Device.clearArrays is
        /// set the array is zeroed before returning, so callers must not reuse it. The checks run
        /// in a fixed order and the first match returns, so moving a test changes which branch
        /// claims a frame. A frame that no early branch claims reaches the end and is still
        /// reported as IDTECH_DEVICE_SWIPE_COMPLETED with whatever cData holds.
        /// </summary>
        public static void processReceivedData(IDT_DEVICE_Types sender, byte[] resData)
        {
            //Turns data back to non-obfuscated data to process
            if (resData != null && resData.Length > 0)
            {
                // Later loops guarded by IDT_Device.allowEncrypt XOR sub-arrays with 0x55 again.
                // Two passes cancel, so those loops hand helpers the bytes exactly as they arrived
                // from the device.
                for (int i = 0; i < resData.Length; i++)
                {
                    resData[i] = (byte)(resData[i] ^ 0x55);
                }
            }
            // Cleared for every frame, whatever branch follows.
            IDT_Device.__fallbackEMV = false;

            // USB frames with 0x02 at byte 10 are either a swipe-cancel report (0x08 at byte 11)
            // or the start of EMV activity. The EMV case only sets emvEvent, so the EMV branches
            // further down pick the frame up.
            if (sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB && resData != null && resData.Length > 11)
            {
                if (resData[10] == 0x02)
                {
                    if (resData[11] == 0x08)
                    {
                        // Kiosk I/III Swipe Cancellation
                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_CANCELLED, null, null, null, 0);
                        // The state is reported with no data, and only then is the buffer zeroed.
                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                        return;
                    }
                    else
                    {
                        IDT_Device.emvEvent = true;
                    }
                }
            }

            // Frames that arrive while the current time is still before IDT_Device.lastCancel are
            // dropped without a callback. The filter only has an effect while lastCancel lies in
            // the future.
            if (DateTime.Now < IDT_Device.lastCancel)
            {
                if (resData != null && IDT_Device.clearArrays)
                {
                    Array.Clear(resData, 0, resData.Length);
                }
                return;
            }

            // sigEvent is reset for each frame that passes the cancel window. isMSREncrypted
            // starts false and is read only in the OTG swipe branch.
            IDT_Device.sigEvent = false;
            bool isMSREncrypted = false;
            // A 99-byte frame with 0xCC at bytes 0 and 62 is discarded with no callback.
            if (resData.Length == 99 && resData[0] == 0xCC && resData[62] == 0xCC)
            {
                if (resData != null && IDT_Device.clearArrays)
                {
                    Array.Clear(resData, 0, resData.Length);
                }

                return;
            }

            // Frames of more than 12 bytes with 0x61 at byte 10 are handed whole, after the entry
            // XOR, to the parserEMVCallback of the comm object that Profile.getComm returns for
            // the current device and connection type.
            if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.TYPE_DUKPT_MSR_MT || sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
            {
                if (resData.Length > 12 && resData[10] == 0x61)
                {
                    Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).parserEMVCallback(resData);
                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }

                    return;
                }
            }

            // Return code passed to most callbacks below. It stays 0 unless a branch decodes one
            // from the frame.
            RETURN_CODE res = 0;
            // One result object per frame. Each branch fills only the fields its layout carries
            // and leaves the rest at their defaults.
            IDTTransactionData cData = new IDTTransactionData();
            // The block needs protocol TYPE_DUKPT_MSR_MT or the USB sender, plus more than 20
            // bytes. Because the IDT_DEVICE_SHUTTLE sender is not the USB sender, its test inside
            // this block only passes under TYPE_DUKPT_MSR_MT.
            if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.TYPE_DUKPT_MSR_MT || sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
            {
                if (resData.Length > 20)
                {
                    //Check if this is a transaction 
                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE && resData[10] == 0x83 && resData[11] == 0x00
                        && resData[14] == 0xDF && resData[15] == 0xEF && resData[16] == 0x23)
                    {
                        // Reply carrying captured card fields, marked by 83 00 at bytes 10-11 and
                        // DF EF 23 at bytes 14-16. Byte 17 is a length, and 0x81 there means one
                        // more length byte follows. With 0x81 the index moves to 19, otherwise to
                        // 18, and then three more bytes are skipped. The first field length is
                        // therefore read at byte 22 or byte 21.
                        int resIndex = 17;
                        if (resData[resIndex++] == 0x81)
                        {
                            resIndex++;
                        }
                        resIndex = resIndex + 3; // status bits and 0xDF
                        int length = resData[resIndex++];

                        // Seven fields follow, each as a one-byte length and then that many bytes:
                        // initial vector, KSN, PAN, first PAN digits, last PAN digits, expiry and
                        // CSC. A length of 0 leaves the field null and moves on by one byte.
                        if (length > 0)
                        {
                            cData.captured_InitialVector = new byte[length];
                            Array.Copy(resData, resIndex, cData.captured_InitialVector, 0, length);
                            resIndex += length;
                        }

                        length = resData[resIndex++];
                        if (length > 0)
                        {
                            cData.captured_KSN = new byte[length];
                            Array.Copy(resData, resIndex, cData.captured_KSN, 0, length);
                            resIndex += length;
                        }

                        length = resData[resIndex++];
                        if (length > 0)
                        {
                            cData.captured_PAN = new byte[length];
                            Array.Copy(resData, resIndex, cData.captured_PAN, 0, length);
                            resIndex += length;
                        }

                        length = resData[resIndex++];
                        if (length > 0)
                        {
                            // The first and last PAN digit fields are stored as UTF-8 text, unlike
                            // the byte-array fields around them.
                            byte[] firstPANDigits = new byte[length];
                            Array.Copy(resData, resIndex, firstPANDigits, 0, length);
                            cData.captured_firstPANDigits = Encoding.UTF8.GetString(firstPANDigits);
                            resIndex += length;
                        }

                        length = resData[resIndex++];
                        if (length > 0)
                        {
                            byte[] lastPANDigits = new byte[length];
                            Array.Copy(resData, resIndex, lastPANDigits, 0, length);
                            cData.captured_lastPANDigits = Encoding.UTF8.GetString(lastPANDigits);
                            resIndex += length;
                        }

                        length = resData[resIndex++];
                        if (length > 0)
                        {
                            cData.captured_Expiry = new byte[length];
                            Array.Copy(resData, resIndex, cData.captured_Expiry, 0, length);
                            resIndex += length;
                        }

                        length = resData[resIndex++];
                        if (length > 0)
                        {
                            cData.captured_CSC = new byte[length];
                            Array.Copy(resData, resIndex, cData.captured_CSC, 0, length);
                            resIndex += length;
                        }

                        // The status byte after the CSC: bit 0x01 sets captured_SHA256, and bit
                        // 0x20 means a MAC follows, with bit 0x02 then choosing DUKPT over TDES.
                        byte status2 = resData[resIndex++];
                        cData.captured_SHA256 = (status2 & 0x01) == 0x01 ? true : false;
                        if ((status2 & 0x20) == 0x20)
                        {
                            cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_TDES_ENCRYPT;
                            if ((status2 & 0x02) == 0x02)
                            {
                                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_DUKPT_ENCRYPT;
                            }

                            // The MAC length is two bytes, low byte first, so 0x10 then 0x00 gives
                            // 16.
                            int macLength = resData[resIndex++];
                            macLength += resData[resIndex++] * 256;

                            if (macLength > 0)
                            {
                                cData.captured_MACValue = new byte[macLength];
                                Array.Copy(resData, resIndex, cData.captured_MACValue, 0, macLength);
                                resIndex += macLength;

                                // A 10-byte MAC KSN follows the MAC directly and is read only when
                                // the MAC length is non-zero.
                                cData.captured_MACKSN = new byte[10];
                                Array.Copy(resData, resIndex, cData.captured_MACKSN, 0, 10);
                            }
                        }

                        cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                        // The listener sees the full cData here. Every field wiped below is wiped
                        // only after this call returns.
                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, 0);

                        // Post-callback wipe. Byte arrays are zeroed only when
                        // IDT_Device.clearArrays is set, but track strings are always replaced
                        // with empty strings. A listener that kept a reference to one of these
                        // arrays sees zeros afterwards, since it is the same array.
                        if (cData != null)
                        {
                            if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                            }
                            if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                            }
                            if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                            }
                            if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                            }
                            if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                            }
                            if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                            }

                            // Track strings are blanked whatever clearArrays says. A null track
                            // stays null.
                            if (cData.msr_track1 != null)
                            {
                                cData.msr_track1 = "";
                            }
                            if (cData.msr_track2 != null)
                            {
                                cData.msr_track2 = "";
                            }
                            if (cData.msr_track3 != null)
                            {
                                cData.msr_track3 = "";
                            }
                        }

                        // cancelSP runs when the configured device type is
                        // IDT_DEVICE_IDTECH_VP3300_USB but the frame came from the generic USB
                        // sender. The next test runs cancelKIII only for the matching sender, and
                        // only when Profile.KioskIIIComm exists.
                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                        {
                            IDT_Device.cancelSP();
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                        {
                            IDT_Device.cancelKIII();
                        }

                        // SDK status is reset last, after the callback and the wipe.
                        IDT_Device.resetSDKStatus();

                        // Zeroes the caller's frame. As everywhere in this method, this happens
                        // only when IDT_Device.clearArrays is set.
                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }

                        return;
                    }

                    // Frame starting with 0x01, where byte 2 is the contactless application code.
                    // Values 1-11 set isCTLS to 1 and 0x0C sets it to 2; 0 or anything above 12
                    // leaves isCTLS at 0.
                    if (resData[0] == 0x01)
                    {
                        if (resData[2] > 0 && resData[2] < 12)
                        {
                            cData.isCTLS = 1;
                        }
                        if (resData[2] == 0x0C)
                        {
                            cData.isCTLS = 2;
                        }

                        // The raw copy is taken before the next lines overwrite bytes 0-2, so
                        // msr_rawData keeps the original header.
                        cData.msr_rawData = new byte[resData.Length];
                        Array.Copy(resData, cData.msr_rawData, resData.Length);

                        cData.ctlsApplication = (CTLS_APPLICATION)resData[2];

                        // Writing two spaces and a '?' over the header makes the UTF-8 split below
                        // put the header in a piece of its own, so the first track starts after
                        // that '?'.
                        resData[0] = (byte)' '; // uni response header
                        resData[1] = (byte)' '; // AES Header
                        resData[2] = (byte)'?';

                        // Pieces are recognised by their first character, '%' for track 1 and ';'
                        // for track 2, and the '?' terminators are lost. For "  ?%B1^X?;2=3?" the
                        // pieces are "  ", "%B1^X", ";2=3" and "". A later piece with the same
                        // first character replaces an earlier one.
                        String[] track = Encoding.UTF8.GetString(resData).Split('?');
                        foreach (String t in track)
                        {
                            if (t.StartsWith("%"))
                            {
                                cData.msr_track1 = t;
                                cData.msr_track1Length = t.Length;
                            }

                            if (t.StartsWith(";"))
                            {
                                cData.msr_track2 = t;
                                cData.msr_track2Length = t.Length;
                            }
                        }
                        cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, 0);

                        // Same wipe as the other completion branches. msr_rawData is not zeroed;
                        // only the track strings and the encrypted, masked and unencrypted arrays
                        // are.
                        if (cData != null)
                        {
                            if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                            }
                            if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                            }
                            if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                            }
                            if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                            }
                            if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                            }
                            if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                            }

                            if (cData.msr_track1 != null)
                            {
                                cData.msr_track1 = "";
                            }
                            if (cData.msr_track2 != null)
                            {
                                cData.msr_track2 = "";
                            }
                            if (cData.msr_track3 != null)
                            {
                                cData.msr_track3 = "";
                            }
                        }

                        // Same cancelSP and cancelKIII conditions as in the captured-field branch.
                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                        {
                            IDT_Device.cancelSP();
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                        {
                            IDT_Device.cancelKIII();
                        }
                        IDT_Device.resetSDKStatus();

                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }

                        return;
                    }
                    else if (resData[0] == 0x03)
                    {
                        // Frame starting with 0x03: byte 1 is the EMV result code and byte 2 the
                        // contactless application, with the same isCTLS rule as the 0x01 frame.
                        // Bytes 3-4 hold a big-endian payload length, and the payload starts at
                        // byte 5.
                        cData.emv_resultCode = (EMV_RESULT_CODE)resData[1];
                        if (resData[2] > 0 && resData[2] < 12)
                        {
                            cData.isCTLS = 1;
                        }
                        if (resData[2] == 0x0C)
                        {
                            cData.isCTLS = 2;
                        }

                        cData.ctlsApplication = (CTLS_APPLICATION)resData[2];

                        // Big-endian length: bytes 0x01 and 0x20 give 1 * 256 + 32 = 288 payload
                        // bytes, copied from byte 5.
                        cData.msr_rawData = new byte[(resData[3] * 256) + resData[4]];

                        Array.Copy(resData, 5, cData.msr_rawData, 0, cData.msr_rawData.Length);
                        // Starts as a success event and becomes a swipe event only if one of the
                        // tracks below is non-empty.
                        cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;

                        int index = 0;
                        char[] track;
                        // Payload layout: a one-byte track 1 length and its text, then a track 2
                        // length and its text, then EMV TLV data to the end. Bytes are copied into
                        // chars with the same numeric values.
                        int len = cData.msr_rawData[index++];
                        if (len > 0)
                        {
                            cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                            track = new char[len];

                            Array.Copy(cData.msr_rawData, index, track, 0, len);
                            index += len;
                            cData.msr_track1Length = len;
                            cData.msr_track1 = new string(track);
                        }

                        len = cData.msr_rawData[index++];
                        if (len > 0)
                        {
                            cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                            track = new char[len];

                            Array.Copy(cData.msr_rawData, index, track, 0, len);
                            index += len;
                            cData.msr_track2Length = len;
                            cData.msr_track2 = new string(track);
                        }

                        // Anything left after the two tracks is EMV TLV data.
                        if (index < cData.msr_rawData.Length)
                        {
                            byte[] emvData = new byte[cData.msr_rawData.Length - index];
                            Array.Copy(cData.msr_rawData, index, emvData, 0, emvData.Length);

                            // Specific CTLS Transaction Result
                            for (int i = 0; i < (emvData.Length - 4); i++)
                            {
                                // Scans for the byte run DF 30 01 followed by one value byte, and
                                // stops at the first hit by pushing i past the end. A value of
                                // 0x0C sets isCTLS 2, and if frame byte 11 is 0x23 the result
                                // becomes online-required. Any other value sets isCTLS 1, and with
                                // 0x23 the result becomes offline-declined. Byte 11 is read from
                                // the frame, not from the payload.
                                if (emvData[i] == 0xDF && emvData[i + 1] == 0x30 && emvData[i + 2] == 0x01)
                                {
                                    if (emvData[i + 3] == 0x0C) //qVSDC
                                    {
                                        if (resData[11] == 0x23)
                                        {
                                            cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_ONLINE_REQUIRED;
                                        }

                                        cData.isCTLS = 2;
                                    }
                                    else
                                    {
                                        if (resData[11] == 0x23)
                                        {
                                            cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_OFFLINE_DECLINED;
                                        }

                                        cData.isCTLS = 1;
                                    }
                                    //terminate for loop
                                    i = emvData.Length;
                                }
                            }

                            // Restores the received bytes before Common.processTLVStream parses
                            // them.
                            if (IDT_Device.allowEncrypt)
                            {
                                for (int i = 0; i < emvData.Length; i++)
                                {
                                    emvData[i] = (byte)(emvData[i] ^ 0x55);
                                }
                            }

                            // Common.processTLVStream fills the tag arrays of cData from the
                            // stream. cData is passed by ref, so the helper may also replace the
                            // object.
                            Common.processTLVStream(emvData, ref cData, true);
                        }

                        // With IDT_Device._bypassCompletion set, the listener gets a fresh object
                        // that carries only Event and emv_resultCode, so no track or tag data
                        // leaves this method. The flag is cleared again later in the branch.
                        if (!IDT_Device._bypassCompletion)
                        {
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);
                        }
                        else
                        {
                            IDTTransactionData tempIgnore = new IDTTransactionData();
                            tempIgnore.Event = cData.Event;
                            tempIgnore.emv_resultCode = cData.emv_resultCode;
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, tempIgnore, null, res);
                        }

                        if (cData != null)
                        {
                            if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                            }
                            if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                            }
                            if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                            }
                            if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                            }
                            if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                            }
                            if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                            }

                            if (cData.msr_track1 != null)
                            {
                                cData.msr_track1 = "";
                            }
                            if (cData.msr_track2 != null)
                            {
                                cData.msr_track2 = "";
                            }
                            if (cData.msr_track3 != null)
                            {
                                cData.msr_track3 = "";
                            }
                        }

                        // The bypass applies to one completion only.
                        IDT_Device._bypassCompletion = false;

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                        {
                            IDT_Device.cancelSP();
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                        {
                            IDT_Device.cancelKIII();
                        }
                        IDT_Device.resetSDKStatus();

                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }

                        return;
                    }
                }
            }

            // Reached only by frames that no earlier branch claimed. A recognised notification
            // ends processing here, before the PIN pad, OTG and EMV tests run.
            if (processNotification(resData))
            {
                if (resData != null && IDT_Device.clearArrays)
                {
                    Array.Clear(resData, 0, resData.Length);
                }

                return;
            }

            // Set by the EMV-state tests below. Later swipe branches use it to report
            // IDTECH_EVENT_TRANSACTION_SUCCESS instead of a plain swipe event.
            bool shouldReset = false;

            if (resData == null)
            {
                if (resData != null && IDT_Device.clearArrays)
                {
                    Array.Clear(resData, 0, resData.Length);
                }

                return;
            }

            if (resData.Length == 0)
            {
                if (resData != null && IDT_Device.clearArrays)
                {
                    Array.Clear(resData, 0, resData.Length);
                }

                return;
            }

            // A 7-byte frame that matches this fixed hex sequence, compared in upper case, is
            // dropped silently.
            if (resData.Length == 7)
            {
                if (Common.getHexStringFromBytes(resData).ToUpper().Equals("02010006060603"))
                {
                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }

                    return;
                }
            }

            // Protocol TYPE_ENHANCE_MT_USB or the IDT_DEVICE_VP3300_HID sender. A 1-byte 0x18
            // frame is a cancel, and longer frames may carry a length-prefixed swipe payload.
            if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.TYPE_ENHANCE_MT_USB || sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300_HID)
            {
                if (resData != null)
                {
                    if (resData.Length == 1)
                    {
                        // The cancel clears both cardSwiped and emvEvent, so no later frame is
                        // treated as part of the cancelled swipe or transaction.
                        if (resData[0] == (byte)0x18)
                        {
                            // cancel tag
                            IDT_Device.cardSwiped = false;
                            IDT_Device.emvEvent = false;
                            IDT_Device.resetSDKStatus();
                            if (resData != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                            return;
                        }
                    }
                    else if (resData.Length > 3)
                    {
                        // Frame starting 06 02, with a big-endian length at bytes 2-3 and the
                        // payload from byte 4. The frame must be longer than length + 5 bytes.
                        // With length 0x0010 = 16 it needs at least 22 bytes, and bytes 4-19
                        // become msr_rawData. Shorter frames fall through to the later tests.
                        if (resData[0] == (byte)0x06 && resData[1] == (byte)0x02)
                        {
                            int _length = resData[2] * 256 + resData[3];
                            if (resData.Length > _length + 5)
                            {
                                cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                                // The payload is passed on raw, with no track parsing.
                                cData.msr_rawData = new byte[_length];
                                Array.Copy(resData, 4, cData.msr_rawData, 0, _length);

                                IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);

                                if (cData != null)
                                {
                                    if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                                    }
                                    if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                                    }
                                    if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                                    }
                                    if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                                    }
                                    if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                                    }
                                    if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                                    }

                                    if (cData.msr_track1 != null)
                                    {
                                        cData.msr_track1 = "";
                                    }
                                    if (cData.msr_track2 != null)
                                    {
                                        cData.msr_track2 = "";
                                    }
                                    if (cData.msr_track3 != null)
                                    {
                                        cData.msr_track3 = "";
                                    }
                                }

                                if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                                {
                                    IDT_Device.cancelSP();
                                }

                                if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                                {
                                    IDT_Device.cancelKIII();
                                }
                                // Clearing cardSwiped and emvEvent keeps the next frame out of the
                                // swipe and EMV branches.
                                IDT_Device.cardSwiped = false;
                                IDT_Device.emvEvent = false;
                                IDT_Device.resetSDKStatus();

                                if (resData != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }

                                return;
                            }
                        }
                        else if (resData.Length > 3 && sender == IDT_DEVICE_Types.IDT_DEVICE_VP3300_HID)
                        {
                            // IDT_DEVICE_VP3300_HID variant: the length is little-endian at bytes
                            // 1-2 and the payload starts at byte 3. Byte 1 = 0x20 and byte 2 =
                            // 0x01 give 0x0120 = 288, and the frame must then be longer than 290
                            // bytes.
                            int _length = resData[2] * 256 + resData[1];

                            if (resData.Length > _length + 2)
                            {
                                cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                                cData.msr_rawData = new byte[_length];
                                Array.Copy(resData, 3, cData.msr_rawData, 0, _length);
                                // nonDeobufData is a separate copy, so the XOR below leaves
                                // msr_rawData alone.
                                byte[] nonDeobufData = new byte[cData.msr_rawData.Length];
                                Array.Copy(cData.msr_rawData, nonDeobufData, nonDeobufData.Length);

                                if (IDT_Device.allowEncrypt)
                                {
                                    for (int i = 0; i < nonDeobufData.Length; i++)
                                    {
                                        nonDeobufData[i] = (byte)(nonDeobufData[i] ^ 0x55);
                                    }
                                }

                                // Bit 0x80 of the first payload byte selects the
                                // enhanced-encryption parser. Otherwise
                                // parserPlaintextNGAMSRFormat reads msr_rawData.
                                if ((cData.msr_rawData[0] & 0x80) == 0x80)
                                {
                                    //Obfuscation or Non-Obfuscation Enhanced Encryption
                                    if (IDT_Device.allowEncrypt)
                                    {
                                        // When allowEncrypt is set, this second pass cancels the
                                        // first. The enhanced parser then gets the bytes as they
                                        // stood after the entry XOR.
                                        for (int i = 0; i < nonDeobufData.Length; i++)
                                        {
                                            nonDeobufData[i] = (byte)(nonDeobufData[i] ^ 0x55);
                                        }
                                    }
                                    Common.parserEnhancedEncryptionMSRFormat(cData, nonDeobufData, true);

                                }
                                else
                                {
                                    parserPlaintextNGAMSRFormat(cData, cData.msr_rawData);
                                }
                                IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);

                                if (cData != null)
                                {
                                    if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                                    }
                                    if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                                    }
                                    if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                                    }
                                    if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                                    }
                                    if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                                    }
                                    if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                                    }

                                    if (cData.msr_track1 != null)
                                    {
                                        cData.msr_track1 = "";
                                    }
                                    if (cData.msr_track2 != null)
                                    {
                                        cData.msr_track2 = "";
                                    }
                                    if (cData.msr_track3 != null)
                                    {
                                        cData.msr_track3 = "";
                                    }
                                }

                                if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                                {
                                    IDT_Device.cancelSP();
                                }

                                if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                                {
                                    IDT_Device.cancelKIII();
                                }
                                // Same flag reset as the 06 02 branch, so the next frame starts
                                // clean of this swipe.
                                IDT_Device.cardSwiped = false;
                                IDT_Device.emvEvent = false;
                                IDT_Device.resetSDKStatus();

                                if (resData != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }

                                return;
                            }
                        }
                    }
                }
            }

            // During EMV activity under protocol TYPE_DUKPT_MSR_MT or from the USB sender, a frame
            // of more than 10 bytes whose byte 10 is neither 0x60 nor 0x61 ends the EMV state
            // early. From here on that frame is treated as swipe data.
            if (IDT_Device.emvEvent)
            {
                if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.TYPE_DUKPT_MSR_MT || sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                {
                    if ((resData.Length > 10) && resData[10] != 0x60 && resData[10] != 0x61)
                    {
                        //Early Completion                    
                        IDT_Device.emvEvent = false;
                        IDT_Device.cardSwiped = true;
                        shouldReset = true;
                    }
                }
            }

            // For these senders, every frame that reaches this point switches to EMV handling:
            // emvEvent on, cardSwiped off, shouldReset on, whatever the earlier state was.
            if (sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_105
                || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_SERIES
                || Profile.isNEO2(sender)
                || sender == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE)
            {
                IDT_Device.emvEvent = true;
                IDT_Device.cardSwiped = false;
                shouldReset = true;
            }

            // While a credit/debit choice is pending under protocol TYPE_DUKPT_MSR_MT, a reply
            // with 83 00 at bytes 10-11 is forwarded as IDTECH_DEVICE_EMV_ACCTTYPE_REQUEST. Byte
            // 14 is sent as its one-byte data, and the pending flag is cleared.
            if (IDT_Device.creditdebitEvent && IDT_Device._protocolType == DEVICE_PROTOCOL_Types.TYPE_DUKPT_MSR_MT)
            {
                if (resData.Length > 14)
                {
                    if (resData[10] == 0x83 && resData[11] == 0x00)
                    {
                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_EMV_ACCTTYPE_REQUEST, new byte[] { resData[14] }, null, null, 0);
                        IDT_Device.creditdebitEvent = false;
                        IDT_Device.resetSDKStatus();
                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                        return;
                    }
                }
            }

            // PIN pad replies. The branches that deliver PIN data or report a cancel or timeout
            // clear pinpadEvent before resetting SDK status. Frames that match none of them
            // continue to the tests below.
            if (IDT_Device.pinpadEvent)
            {
                // PIN results from this block are labelled DUKPT unless a TDES marker further down
                // changes it.
                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_DUKPT_ENCRYPT;

                // 35-byte IDT_DEVICE_IDTECH_VP3300_USB reply. The 10-byte KSN is at bytes 12-21
                // and the 8-byte PIN block at bytes 24-31, and both are stored as hex strings.
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && resData.Length == 35)
                {
                    cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_PINDATA;
                    byte[] block = new byte[8];
                    Array.Copy(resData, 24, block, 0, 8);
                    cData.pin_pinblock = Common.getHexStringFromBytes(block);

                    byte[] pinKSN = new byte[10];
                    Array.Copy(resData, 12, pinKSN, 0, 10);
                    cData.pin_KSN = Common.getHexStringFromBytes(pinKSN);

                    IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);

                    if (cData != null)
                    {
                        if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                        }
                        if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                        }
                        if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                        }
                        if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                        }
                        if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                        }
                        if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                        }

                        if (cData.msr_track1 != null)
                        {
                            cData.msr_track1 = "";
                        }
                        if (cData.msr_track2 != null)
                        {
                            cData.msr_track2 = "";
                        }
                        if (cData.msr_track3 != null)
                        {
                            cData.msr_track3 = "";
                        }
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                    {
                        IDT_Device.cancelSP();
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                    {
                        IDT_Device.cancelKIII();
                    }
                    IDT_Device.pinpadEvent = false;
                    IDT_Device.resetSDKStatus();

                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }

                    return;
                }
                else if (sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && resData.Length == 12)
                {
                    // 12-byte IDT_DEVICE_IDTECH_VP3300_USB reply with no PIN in it. 0x67 0x46 at
                    // bytes 4-5 is reported as a PIN pad cancel, and any other value as a timeout.
                    cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_PINDATA;

                    if (resData[4] == 0x67 && resData[5] == 0x46)
                    {
                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_PINPAD_CANCEL, null, cData, null, res);
                    }
                    else
                    {
                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_PINPAD_TIMEOUT, null, cData, null, res);
                    }
                    IDT_Device.pinpadEvent = false;
                    IDT_Device.resetSDKStatus();

                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }
                    return;
                }
                else if (Common.getHexStringFromBytes(resData).Equals("0204000657465047f303"))
                {
                    //No PIN
                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }
                    return;
                }
                else if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.TYPE_DUKPT_MSR_MT && resData.Length > 14)
                {
                    // TYPE_DUKPT_MSR_MT reply with 0x81 or 0x83 at byte 10 and status 0x00 at byte
                    // 11. It holds the PIN block as text starting at byte 14.
                    if (resData[10] == 0x81 || resData[10] == 0x83)
                    {
                        if (resData[11] == 0x00)
                        {
                            cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_PINDATA;
                            int tempPos = 0;
                            // 0x30 at byte 13 marks TDES and a 32-character PIN block; otherwise
                            // the block is 16 characters. Without TDES the block covers bytes
                            // 14-29 and the 16-character KSN bytes 30-45. With TDES they cover
                            // bytes 14-45 and 46-61.
                            if (resData[13] == 0x30)
                            {
                                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_TDES_ENCRYPT;
                                tempPos = 16;
                            }
                            cData.pin_pinblock = Common.byteToString(resData, 14, 16 + tempPos);
                            cData.pin_KSN = Common.byteToString(resData, 30 + tempPos, 16);
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);

                            if (cData != null)
                            {
                                if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                                }
                                if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                                }
                                if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                                }
                                if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                                }
                                if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                                }
                                if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                                }

                                if (cData.msr_track1 != null)
                                {
                                    cData.msr_track1 = "";
                                }
                                if (cData.msr_track2 != null)
                                {
                                    cData.msr_track2 = "";
                                }
                                if (cData.msr_track3 != null)
                                {
                                    cData.msr_track3 = "";
                                }
                            }

                            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                            {
                                IDT_Device.cancelSP();
                            }

                            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                            {
                                IDT_Device.cancelKIII();
                            }
                            IDT_Device.pinpadEvent = false;
                            IDT_Device.resetSDKStatus();

                            if (resData != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }

                            return;
                        }
                    }
                }

                if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.TYPE_DUKPT_MSR_MT && resData.Length > 11)
                {
                    //timeout/cancel
                    if (resData[10] == 0x81 || resData[10] == 0x83)
                    {
                        // Status 0x0A at byte 11 is a user cancel. Other statuses fall through.
                        if (resData[11] == 0x0A) //user cancel
                        {
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_PINPAD_CANCEL, null, cData, null, res);
                            //Reset
                            IDT_Device.pinpadEvent = false;
                            IDT_Device.resetSDKStatus();

                            if (resData != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }

                            return;
                        }
                    }
                }

                // A frame is dropped only when it has no 0x02 at the start and also no 0x03 at the
                // end. A frame with either marker goes on to the length checks.
                if (resData[0] != 0x02 && resData[resData.Length - 1] != 0x03)
                {
                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }

                    return;
                }

                // 43-byte frame: a 20-character KSN from byte 4 and a 16-character PIN block from
                // byte 24.
                if (resData.Length == 43)
                {
                    cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_PINDATA;
                    cData.pin_KSN = Common.byteToString(resData, 4, 20);
                    cData.pin_pinblock = Common.byteToString(resData, 24, 16);
                    IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);

                    if (cData != null)
                    {
                        if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                        }
                        if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                        }
                        if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                        }
                        if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                        }
                        if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                        }
                        if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                        }

                        if (cData.msr_track1 != null)
                        {
                            cData.msr_track1 = "";
                        }
                        if (cData.msr_track2 != null)
                        {
                            cData.msr_track2 = "";
                        }
                        if (cData.msr_track3 != null)
                        {
                            cData.msr_track3 = "";
                        }
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                    {
                        IDT_Device.cancelSP();
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                    {
                        IDT_Device.cancelKIII();
                    }

                    IDT_Device.pinpadEvent = false;
                    IDT_Device.resetSDKStatus();

                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }

                    return;
                }
                else if (resData.Length == 24)
                {

                    // A 24-byte frame carries keyed digits, not a PIN block.
                    cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_PINDATA;
                    String dataHex = Common.getHexStringFromBytes(resData);

                    // Works on the hex text of the frame. Character 10 is the first hex digit of
                    // byte 5, and byte 4 gives how many hex characters to take. With byte 4 = 4,
                    // the result is the hex of bytes 5 and 6.
                    cData.pin_KeyEntry = dataHex.Substring(10, resData[4]);
                    IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);

                    if (cData != null)
                    {
                        if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                        }
                        if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                        }
                        if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                        }
                        if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                        }
                        if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                        }
                        if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                        }

                        if (cData.msr_track1 != null)
                        {
                            cData.msr_track1 = "";
                        }
                        if (cData.msr_track2 != null)
                        {
                            cData.msr_track2 = "";
                        }
                        if (cData.msr_track3 != null)
                        {
                            cData.msr_track3 = "";
                        }
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                    {
                        IDT_Device.cancelSP();
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                    {
                        IDT_Device.cancelKIII();
                    }
                    IDT_Device.pinpadEvent = false;
                    IDT_Device.resetSDKStatus();

                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }
                    return;
                }
                else if (resData.Length == 9 || resData.Length == 8)
                {
                    cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_PINDATA;
                    // 8- or 9-byte frame: key-entry text from byte 4, Length - 7 characters long.
                    // That is 1 character for 8 bytes and 2 for 9, and the other bytes are
                    // framing.
                    cData.pin_KeyEntry = Common.byteToString(resData, 4, resData.Length - 7);
                    IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);

                    if (cData != null)
                    {
                        if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                        }
                        if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                        }
                        if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                        }
                        if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                        }
                        if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                        }
                        if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                        }

                        if (cData.msr_track1 != null)
                        {
                            cData.msr_track1 = "";
                        }
                        if (cData.msr_track2 != null)
                        {
                            cData.msr_track2 = "";
                        }
                        if (cData.msr_track3 != null)
                        {
                            cData.msr_track3 = "";
                        }
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                    {
                        IDT_Device.cancelSP();
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                    {
                        IDT_Device.cancelKIII();
                    }
                    IDT_Device.pinpadEvent = false;
                    IDT_Device.resetSDKStatus();

                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }

                    return;
                }
            }

            if (sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && resData.Length > 10)
            {
                // An IDT_DEVICE_IDTECH_VP3300_USB frame of more than 10 bytes with bit 0x80 in
                // byte 0 marks a swipe, which the cardSwiped branch further down parses.
                if ((resData[0] & 0x80) == 0x80)
                    IDT_Device.cardSwiped = true;
            }

            if (sender == IDT_DEVICE_Types.IDT_DEVICE_OTG && resData.Length > 10)
            {
                // OTG result frame, with 0x00 at byte 4 and 0x11 or 0x07 at byte 5. The branch
                // turns the ICC LED off if it was on, moves from EMV to swipe state and keeps the
                // old emvEvent in shouldReset. Byte 6 then splits it: any value but 0x06 is a
                // decline or chip fallback with no track data, and 0x06 means track data follows.
                if (resData[4] == 0x00)
                {
                    if (resData[5] == 0x11 || resData[5] == 0x07)
                    {
                        IDT_Device.resetSDKStatus();
                        if (IDT_Device._ledStatus > 0)
                        {
                            // bypassCheck is set right before each LED command this method sends.
                            IDT_Device.bypassCheck = true;
                            IDT_Device.sharedController.device_controlLED_ICC(0, 0);
                            IDT_Device._ledStatus = 0;
                        }
                        shouldReset = IDT_Device.emvEvent;
                        IDT_Device.emvEvent = false;
                        IDT_Device.cardSwiped = true;

                        if (resData[5] == 0x11 || resData[5] == 0x07)
                        {
                            // The result is declined by default and chip fallback when byte 5 is
                            // 0x11.
                            if (resData[6] != (byte)0x06)
                            {
                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_DECLINED;
                                if (resData[5] == 0x11)
                                {
                                    cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_CHIP_FALLBACK;
                                }

                                cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;

                                IDTTransactionData tempTags = null;
                                // Tag list for the follow-up result query, written as concatenated
                                // hex tag IDs. A comm object flagged isAlternate 0x01 asks for a
                                // different, shorter list.
                                String tStr = "9F399F029F039F359F1E9A9C9F339F15";
                                if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_OTG, DEVICE_INTERFACE_Types.IDT_DEVICE_USB).isAlternate == (byte)0x01)
                                {
                                    tStr = "DF4ADF4BDF4CDF34";
                                }

                                // Queries the device for those tags. The reply lands in tempTags,
                                // which is checked for null below.
                                IDT_Device.sharedController.emv_retrieveTransactionResult(Common.getByteArray(tStr), ref tempTags);

                                if (tempTags != null && tempTags.emv_unencryptedTags != null)
                                {
                                    // The unencrypted tags become frame bytes 6 to Length-4
                                    // (Length - 9 bytes), followed by the queried tags. For a
                                    // 30-byte frame that is 21 bytes from byte 6, then the reply.
                                    cData.emv_unencryptedTags = new byte[resData.Length - 9 + tempTags.emv_unencryptedTags.Length];
                                    Array.Copy(resData, 6, cData.emv_unencryptedTags, 0, resData.Length - 9);
                                    Array.Copy(tempTags.emv_unencryptedTags, 0, cData.emv_unencryptedTags, resData.Length - 9, tempTags.emv_unencryptedTags.Length);
                                    // The queried copy is zeroed once merged, whether or not
                                    // clearArrays is set.
                                    Array.Clear(tempTags.emv_unencryptedTags, 0, tempTags.emv_unencryptedTags.Length);
                                }
                                else
                                {
                                    // Without a reply, only the frame's bytes 6 to Length-4 are
                                    // kept.
                                    cData.emv_unencryptedTags = new byte[resData.Length - 9];
                                    Array.Copy(resData, 6, cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                                }
                                IDT_Device.resetSDKStatus();
                                IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, 0);

                                if (cData != null)
                                {
                                    if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                                    }
                                    if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                                    }
                                    if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                                    }
                                    if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                                    }
                                    if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                                    }
                                    if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                                    }

                                    if (cData.msr_track1 != null)
                                    {
                                        cData.msr_track1 = "";
                                    }
                                    if (cData.msr_track2 != null)
                                    {
                                        cData.msr_track2 = "";
                                    }
                                    if (cData.msr_track3 != null)
                                    {
                                        cData.msr_track3 = "";
                                    }
                                }

                                if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                                {
                                    IDT_Device.cancelSP();
                                }

                                if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                                {
                                    IDT_Device.cancelKIII();
                                }
                                IDT_Device.resetSDKStatus();

                                if (resData != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }

                                return;
                            }
                        }

                        // In the 0x11 form one extra byte comes before the track data. jump moves
                        // the start by one and shortens the length by one.
                        int jump = 0;
                        if (resData[5] == 0x11)
                        {
                            jump = 1;
                        }

                        // Copies Length - 10 - jump bytes starting at byte 7 + jump. A 40-byte
                        // frame gives bytes 7-36 for 0x07 and bytes 8-36 for 0x11.
                        byte[] tempMsrData = new byte[resData.Length - 10 - jump];
                        Array.Copy(resData, 7 + jump, tempMsrData, 0, tempMsrData.Length);
                        // resData now points to a new array that holds only the track data. The
                        // zeroing at the end of this branch clears that copy, not the caller's
                        // frame.
                        resData = new byte[tempMsrData.Length];

                        cData.msr_rawData = new byte[tempMsrData.Length];
                        Array.Copy(tempMsrData, resData, resData.Length);
                        Array.Copy(tempMsrData, cData.msr_rawData, cData.msr_rawData.Length);

                        // Bit 0x80 of the first track byte selects the enhanced-encryption parser;
                        // otherwise the plaintext layout is parsed.
                        if ((resData[0] & 0x80) == 0x80)
                        {
                            byte[] nonDeobufData = new byte[resData.Length];
                            Array.Copy(resData, nonDeobufData, nonDeobufData.Length);

                            if (IDT_Device.allowEncrypt)
                            {
                                for (int i = 0; i < nonDeobufData.Length; i++)
                                {
                                    nonDeobufData[i] = (byte)(nonDeobufData[i] ^ 0x55);
                                }
                            }

                            Common.parserEnhancedEncryptionMSRFormat(cData, resData, true);
                        }
                        else
                        {
                            parserPlaintextNGAMSRFormat(cData, resData);
                        }
                        // The result code is set after parsing, so any value a parser set is
                        // replaced.
                        cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_DECLINED;
                        if (jump == 1)
                        {
                            cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_CHIP_FALLBACK;
                        }

                        cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;
                        IDT_Device.resetSDKStatus();

                        IDTTransactionData tempTags2 = null;
                        String tStr2 = "9F399F029F039F359F1E9A9C9F339F15";
                        // This alternate list has one more tag than the alternate list in the
                        // non-track variant.
                        if (Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_OTG, DEVICE_INTERFACE_Types.IDT_DEVICE_USB).isAlternate == (byte)0x01)
                        {
                            tStr2 = "DF4ADF4BDF4CDF34DF4F";
                        }
                        IDT_Device.sharedController.emv_retrieveTransactionResult(Common.getByteArray(tStr2), ref tempTags2);

                        if (tempTags2 != null && tempTags2.emv_unencryptedTags != null)
                        {
                            // Here the queried tags replace the unencrypted tags outright, and
                            // nothing from the frame is merged in.
                            cData.emv_unencryptedTags = new byte[tempTags2.emv_unencryptedTags.Length];
                            Array.Copy(tempTags2.emv_unencryptedTags, cData.emv_unencryptedTags, cData.emv_unencryptedTags.Length);
                            Array.Clear(tempTags2.emv_unencryptedTags, 0, tempTags2.emv_unencryptedTags.Length);
                        }
                        IDT_Device.resetSDKStatus();

                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, 0);

                        if (cData != null)
                        {
                            if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                            }
                            if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                            }
                            if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                            }
                            if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                            }
                            if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                            }
                            if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                            }

                            if (cData.msr_track1 != null)
                            {
                                cData.msr_track1 = "";
                            }
                            if (cData.msr_track2 != null)
                            {
                                cData.msr_track2 = "";
                            }
                            if (cData.msr_track3 != null)
                            {
                                cData.msr_track3 = "";
                            }
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                        {
                            IDT_Device.cancelSP();
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                        {
                            IDT_Device.cancelKIII();
                        }
                        IDT_Device.resetSDKStatus();

                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }

                        return;
                    }
                }
            }

            // For these senders, a frame of more than 10 bytes starting 01 00 or 03 00 marks a
            // swipe, so the cardSwiped branch further down parses it.
            if (sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_SERIES
                || Profile.isNEO2(sender)
                || sender == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE
                || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_105
                || sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB
                || sender == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY_III
                || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_III)
            {
                if (resData.Length > 10)
                {
                    if (resData[0] == 0x01 || resData[0] == 0x03)
                    {
                        if (resData[1] == 0x00)
                        {
                            IDT_Device.cardSwiped = true;
                        }
                    }
                }
            }

            // Error frame: a single 0x15 byte, or 9 bytes with 0x15 at byte 3 and 0x03 at byte 5.
            if ((resData.Length == 1 && resData[0] == 0x15) || (resData.Length == 9 && resData[3] == 0x15 && resData[5] == 0x03))
            {
                // For an OTG device with its LED on, device_controlLED_ICC(2, 500) is sent, a
                // background task waits for card removal, a cancelled-swipe callback goes out and
                // the EMV transaction is cancelled. This block does not return, so the cardSwiped
                // and emvEvent tests below still run.
                if (IDT_Device._deviceType == IDT_DEVICE_Types.IDT_DEVICE_OTG && IDT_Device._ledStatus > 0)
                {
                    IDT_Device.resetSDKStatus();
                    IDT_Device.bypassCheck = true;
                    IDT_Device.sharedController.device_controlLED_ICC(2, 500);
                    IDT_Device._ledStatus = 2; // card inserted fail state
                    Task.Factory.StartNew(() => IDT_Device.sharedController.device_listenForCardRemoval());
                    IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_CANCELLED, null, null, null, 0);
                    IDT_Device.sharedController.emv_cancelTransaction();
                }

                // During a swipe, the error is reported as IDTECH_DEVICE_SWIPE_STARTED and the
                // swipe is cancelled on the device.
                if (IDT_Device.cardSwiped)
                {
                    IDT_Device.resetSDKStatus();

                    IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_STARTED, null, null, null, 0);
                    IDT_Device.sharedController.msr_cancelMSRSwipe();
                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }
                    return;
                }
                else if (IDT_Device.emvEvent)
                {
                    // During EMV activity, the error is reported as a cancelled swipe and the EMV
                    // transaction is cancelled. With neither flag set, the frame falls through.
                    IDT_Device.resetSDKStatus();
                    IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_CANCELLED, null, null, null, 0);
                    IDT_Device.sharedController.emv_cancelTransaction();
                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }
                    return;
                }
            }

            // A single 0x83 byte during a swipe is a no-swipe timeout. Outside a swipe it falls
            // through.
            if (resData.Length == 1 && resData[0] == 0x83)
            {
                if (IDT_Device.cardSwiped)
                {
                    IDT_Device.resetSDKStatus();
                    if (IDT_Device._deviceType == IDT_DEVICE_Types.IDT_DEVICE_OTG && IDT_Device._ledStatus > 0)
                    {
                        IDT_Device.bypassCheck = true;
                        IDT_Device.sharedController.device_controlLED_ICC(2, 500);
                        IDT_Device._ledStatus = 2; // card inserted fail state
                        Task.Factory.StartNew(() => IDT_Device.sharedController.device_listenForCardRemoval());
                    }
                    IDT_Device.sharedController.msr_cancelMSRSwipe();
                    IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_NO_SWIPE_TIMEOUT, null, null, null, 0);
                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }
                    return;
                }
            }

            // Validation reply with 03 00 at bytes 10-11. A big-endian length sits at bytes 12-13,
            // and that many bytes from byte 14 are split into groups by Common.processTLVByFFE4.
            if (resData.Length > 14 && resData[10] == 0x03 && resData[11] == 0x00)
            {
                int _length = resData[12] * 256 + resData[13];
                byte[] tempSubData = new byte[_length];
                Array.Copy(resData, 14, tempSubData, 0, _length);

                IDT_Device.resetSDKStatus();
                Dictionary<string, Dictionary<string, string>>[] allTags = Common.processTLVByFFE4(tempSubData);

                if (allTags.Count() > 0)
                {
                    Dictionary<string, string> tags = null;
                    foreach (Dictionary<string, Dictionary<string, string>> level1 in allTags)
                    {
                        // Each group with an "unencrypted" entry is sent as its own
                        // IDTECH_DEVICE_EMV_VALIDATION_DATA callback, so one frame can raise
                        // several.
                        if (level1.TryGetValue("unencrypted", out tags))
                        {
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_EMV_VALIDATION_DATA, Common.encodeTags(tags), null, null, 0);
                        }
                    }
                }

                // Both flags are cleared here. SDK status was already reset before parsing.
                IDT_Device.cardSwiped = false;
                IDT_Device.emvEvent = false;
                if (resData != null && IDT_Device.clearArrays)
                {
                    Array.Clear(resData, 0, resData.Length);
                }
                return;
            }

            // EMV result handling, where the branch depends on the sender. A sender not listed in
            // any branch skips to the shared completion at the end of the method.
            if (IDT_Device.emvEvent)
            {
                // IDT_DEVICE_A80: byte 1 is the contactless application and bytes 2-3 a
                // little-endian count from which 3 is subtracted. The TLV data starts at byte 4.
                // With byte 2 = 0x20 and byte 3 = 0, that is 32 - 3 = 29 bytes.
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_A80)
                {
                    cData.isCTLS = 1;
                    cData.ctlsApplication = (CTLS_APPLICATION)resData[1];

                    byte[] _temp = new byte[resData[2] + resData[3] * 256 - 3];

                    for (int i = 0; i < _temp.Length; i++)
                    {
                        _temp[i] = resData[4 + i];
                    }

                    // Common.processTLVUnencrypted gets the re-XORed bytes. The second pass below
                    // undoes that, so Common.processTLVStream sees the bytes as they stood after
                    // the entry XOR.
                    if (IDT_Device.allowEncrypt)
                    {
                        for (int i = 0; i < _temp.Length; i++)
                        {
                            _temp[i] = (byte)(_temp[i] ^ 0x55);
                        }
                    }
                    Dictionary<string, string> eTags = Common.processTLVUnencrypted(_temp, true);

                    if (IDT_Device.allowEncrypt)
                    {
                        for (int i = 0; i < _temp.Length; i++)
                        {
                            _temp[i] = (byte)(_temp[i] ^ 0x55);
                        }
                    }
                    Common.processTLVStream(_temp, ref cData, true);

                    if (_temp != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(_temp, 0, _temp.Length);
                    }

                    String s = "";
                    // Tags 1F11 and 1F12 hold tracks 1 and 2 as hex text, which is turned into
                    // bytes and read as UTF-8.
                    if (eTags.TryGetValue("1F11", out s))
                    {
                        byte[] bData = Common.getByteArray(s);
                        cData.msr_track1 = System.Text.Encoding.UTF8.GetString(bData);
                        cData.msr_track1Length = cData.msr_track1.Length;
                    }

                    if (eTags.TryGetValue("1F12", out s))
                    {
                        byte[] bData = Common.getByteArray(s);
                        cData.msr_track2 = System.Text.Encoding.UTF8.GetString(bData);
                        cData.msr_track2Length = cData.msr_track2.Length;
                        string[] tempSplit2 = cData.msr_track2.Split('=');

                        if (tempSplit2.Length > 1)
                        {
                            // Same service-code rule as the plaintext parser. Here the text after
                            // '=' is indexed at position 4 directly, so it is expected to hold at
                            // least five characters.
                            char serviceCode = tempSplit2[1][4];
                            if (serviceCode == '2' || serviceCode == '6')
                            {
                                cData.iccPresent = 1;
                            }
                            if (cData.iccPresent == 0)
                            {
                                cData.iccPresent = 2;
                            }
                        }
                    }

                    IDT_Device.emvEvent = false;
                    cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;
                    byte[] tmpResData2 = null;
                    // Sends command 7E26 and, on success with a non-null reply, uses byte 1 of the
                    // reply as the EMV result. In a 2-byte reply, 0x81, 0x82 and 0x84 are first
                    // mapped to condition-not-satisfied, offline-approved and online-required.
                    // Other values, and byte 1 of a longer reply, are cast as they are.
                    if (IDT_Device.sharedController.device_sendDataCommand("7E26", true, ref tmpResData2) == RETURN_CODE.RETURN_CODE_DO_SUCCESS && tmpResData2 != null)
                    {
                        if (tmpResData2.Length == 2)
                        {
                            if (tmpResData2[1] == 0x81)
                            {
                                tmpResData2[1] = (byte)EMV_RESULT_CODE.IDTECH_EMV_CONDITION_NOT_SATISFIED;
                            }
                            if (tmpResData2[1] == 0x82)
                            {
                                tmpResData2[1] = (byte)EMV_RESULT_CODE.IDTECH_EMV_APPROVED_OFFLINE;
                            }
                            if (tmpResData2[1] == 0x84)
                            {
                                tmpResData2[1] = (byte)EMV_RESULT_CODE.IDTECH_EMV_ONLINE_REQUIRED;
                            }
                        }

                        cData.emv_resultCode = (EMV_RESULT_CODE)tmpResData2[1];
                    }
                    IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, 0);

                    if (cData != null)
                    {
                        if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                        }
                        if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                        }
                        if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                        }
                        if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                        }
                        if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                        }
                        if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                        }

                        if (cData.msr_track1 != null)
                        {
                            cData.msr_track1 = "";
                        }
                        if (cData.msr_track2 != null)
                        {
                            cData.msr_track2 = "";
                        }
                        if (cData.msr_track3 != null)
                        {
                            cData.msr_track3 = "";
                        }
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                    {
                        IDT_Device.cancelSP();
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                    {
                        IDT_Device.cancelKIII();
                    }
                    IDT_Device.resetSDKStatus();

                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }

                    return;
                }
                else if (!IDT_Device.IsEligible(resData) && IDT_Device._protocolType != DEVICE_PROTOCOL_Types.TYPE_DUKPT_MSR_MT && sender != IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                {
                    // When IDT_Device.IsEligible rejects the frame, outside TYPE_DUKPT_MSR_MT and
                    // the USB sender, the EMV state ends with IDTECH_DEVICE_READY and
                    // RETURN_CODE_NOT_SUPPORTED.
                    IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_READY, null, null, null, RETURN_CODE.RETURN_CODE_NOT_SUPPORTED);
                    IDT_Device.emvEvent = false;
                    IDT_Device.resetSDKStatus();
                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }
                    return;
                }

                // IDT_DEVICE_SHUTTLE layout: byte 11 is the result code, bytes 12-13 a big-endian
                // payload length, and the payload starts at byte 14.
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE)
                {
                    if (resData.Length > 13)
                    {
                        // The return code is 0xD00 plus the result byte, so 0x23 gives 0xD23.
                        // Shorter frames keep res at 0.
                        res = (RETURN_CODE)(0xD00 + resData[11]);
                    }

                    // An empty payload with a result other than 0x31 or 0x32 ends the transaction
                    // with a ready callback carrying that code. The callback is suppressed when
                    // _bypassCompletion is set.
                    if (resData[12] == 0x00 && resData[13] == 0x00 && resData[11] != 0x31 && resData[11] != 0x32)
                    { // IDTECH_APPROVED

                        if (!IDT_Device._bypassCompletion)
                        {
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_READY, null, null, null, res);
                        }
                        IDT_Device.resetSDKStatus();
                        IDT_Device._bypassCompletion = false;

                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }

                        return;
                    }
                    else if (resData[11] == 0x30 || resData[11] == 0x59)
                    { // IDTECH_EMV_CHIP_BYPASS or TERMINAL_NOT_APPROVED

                        // Result 0x59 becomes swipe-not-allowed; 0x30 becomes online-required.
                        if (resData[11] == 0x59)
                        {
                            cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_SWIPE_NOT_ALLOWED_MSG;

                            // With auto-authenticate on, the tags are wiped and authentication
                            // starts on a background task. This path returns without a callback
                            // and without clearing _bypassCompletion, and threadAuthenticate
                            // resets status.
                            if (IDT_Device._autoAuthenticate)
                            {
                                if (resData != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(resData, 0, resData.Length);
                                }
                                if (cData != null)
                                {
                                    if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                                    }
                                    if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                                    }
                                    if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                                    }
                                }

                                Task.Factory.StartNew(() => { threadAuthenticate(); });
                                return;
                            }
                        }
                        else
                        {
                            cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_ONLINE_REQUIRED;
                        }

                        // Payload byte 0 (frame byte 14) is stepped over. When it is 0x08, an
                        // 8-byte enciphered PIN block follows at frame bytes 15-22, and the TLV
                        // data starts after it at payload index 9.
                        int index = 1;
                        // The payload length is bytes 12-13 read big-endian. 0x00 0x30 gives 48
                        // bytes, copied from frame bytes 14-61.
                        cData.msr_rawData = new byte[resData[12] * 256 + resData[13]];
                        Array.Copy(resData, 14, cData.msr_rawData, 0, cData.msr_rawData.Length);
                        cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;

                        //Enciphered PIN Block
                        if (resData[14] == 0x08)
                        {
                            cData.emv_encipheredOnlinePIN = new byte[8];
                            Array.Copy(resData, 15, cData.emv_encipheredOnlinePIN, 0, 8);
                            index = index + 8;
                        }

                        // TLV
                        if (index < cData.msr_rawData.Length)
                        {
                            // The rest of the payload after that prefix is parsed as TLV.
                            byte[] emvData = new byte[cData.msr_rawData.Length - index];
                            Array.Copy(cData.msr_rawData, index, emvData, 0, emvData.Length);

                            if (IDT_Device.allowEncrypt)
                            {
                                for (int i = 0; i < emvData.Length; i++)
                                {
                                    emvData[i] = (byte)(emvData[i] ^ 0x55);
                                }
                            }
                            Common.processTLVStream(emvData, ref cData, true);
                        }

                        if (!IDT_Device._bypassCompletion)
                        {
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);
                        }
                        else
                        {
                            IDTTransactionData tempIgnore = new IDTTransactionData();
                            tempIgnore.Event = cData.Event;
                            tempIgnore.emv_resultCode = cData.emv_resultCode;
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, tempIgnore, null, res);
                        }

                        if (cData != null)
                        {
                            if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                            }
                            if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                            }
                            if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                            }
                            if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                            }
                            if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                            }
                            if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                            }

                            if (cData.msr_track1 != null)
                            {
                                cData.msr_track1 = "";
                            }
                            if (cData.msr_track2 != null)
                            {
                                cData.msr_track2 = "";
                            }
                            if (cData.msr_track3 != null)
                            {
                                cData.msr_track3 = "";
                            }
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                        {
                            IDT_Device.cancelSP();
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                        {
                            IDT_Device.cancelKIII();
                        }
                        IDT_Device._bypassCompletion = false;
                        IDT_Device.resetSDKStatus();

                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }

                        return;
                    }
                    else if (resData[11] == 0x31 || resData[11] == 0x32 || resData[11] == 0x33 || resData[11] == 0x34
                        || resData[11] == 0x35 || resData[11] == 0x36)
                    { //IDTECH_EMV_OFFLINE_APPROVED or IDTECH_EMV_ONLINE_APPROVED or
                        //IDTECH_EMV_OFFLINE_APPROVED_NOTSENT

                        switch (resData[11])
                        {
                            // Maps result bytes 0x31-0x36 to result codes. 0x33 and 0x35 also flag
                            // an advice, and 0x34 and 0x35 a reversal. The whole payload is then
                            // parsed as TLV, with no track prefix.
                            case 0x31:
                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_OFFLINE_APPROVED;
                                break;
                            case 0x32:
                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_ONLINE_APPROVED;
                                break;
                            case 0x33:
                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_SIGNATURE_APPROVED;
                                cData.emv_hasAdvise = true;
                                break;
                            case 0x34:
                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_OFFLINE_APPROVED_NOT_SENT;
                                cData.emv_hasReversal = true;
                                break;
                            case 0x35:
                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_SIGNATURE_APPROVED_NOT_SENT;
                                cData.emv_hasAdvise = true;
                                cData.emv_hasReversal = true;
                                break;
                            case 0x36:
                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_SALE_DECLINED;
                                break;
                        }
                        //Track Data, EMV Data
                        cData.msr_rawData = new byte[resData[12] * 256 + resData[13]];
                        Array.Copy(resData, 14, cData.msr_rawData, 0, cData.msr_rawData.Length);
                        cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;

                        // The separate copy is XORed, so msr_rawData keeps the bytes as they stood
                        // after the entry XOR.
                        byte[] nonDeobufData = new byte[cData.msr_rawData.Length];
                        Array.Copy(cData.msr_rawData, nonDeobufData, nonDeobufData.Length);

                        if (IDT_Device.allowEncrypt)
                        {
                            for (int i = 0; i < nonDeobufData.Length; i++)
                            {
                                nonDeobufData[i] = (byte)(nonDeobufData[i] ^ 0x55);
                            }
                        }
                        Common.processTLVStream(nonDeobufData, ref cData, true);

                        if (!IDT_Device._bypassCompletion)
                        {
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);
                        }
                        else
                        {
                            IDTTransactionData tempIgnore = new IDTTransactionData();
                            tempIgnore.Event = cData.Event;
                            tempIgnore.emv_resultCode = cData.emv_resultCode;
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, tempIgnore, null, res);
                        }

                        if (cData != null)
                        {
                            if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                            }
                            if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                            }
                            if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                            }
                            if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                            }
                            if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                            }
                            if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                            }

                            if (cData.msr_track1 != null)
                            {
                                cData.msr_track1 = "";
                            }
                            if (cData.msr_track2 != null)
                            {
                                cData.msr_track2 = "";
                            }
                            if (cData.msr_track3 != null)
                            {
                                cData.msr_track3 = "";
                            }
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                        {
                            IDT_Device.cancelSP();
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                        {
                            IDT_Device.cancelKIII();
                        }
                        IDT_Device._bypassCompletion = false;
                        IDT_Device.resetSDKStatus();

                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }

                        return;
                    }
                    else if (resData[11] == 0x00 || resData[11] == 0x23)
                    { //IDTECH_EMV_APPROVED or IDTECH_EMV_SIGNATURE_REQUIRED
                        // Result 0x00 or 0x23, with a first payload byte below 0xC0 and no secure
                        // command, uses a plain layout: three length-prefixed tracks followed by
                        // TLV. Otherwise the frame goes on to the encrypted-TLV test after this
                        // block.
                        if ((resData[14] < 0xc0) && !Common.isSecureCommand)
                        {
                            cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_APPROVED;

                            //Track Data, EMV Data
                            cData.msr_rawData = new byte[resData[12] * 256 + resData[13]];
                            Array.Copy(resData, 14, cData.msr_rawData, 0, cData.msr_rawData.Length);
                            cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;

                            // Same track layout as the 0x03 frame above, with a third track added.
                            int index = 0;

                            char[] track;
                            int len = cData.msr_rawData[index++];
                            if (len > 0)
                            {
                                cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                                track = new char[len];

                                Array.Copy(cData.msr_rawData, index, track, 0, len);
                                index += len;
                                cData.msr_track1Length = len;
                                cData.msr_track1 = new string(track);
                            }

                            len = cData.msr_rawData[index++];
                            if (len > 0)
                            {
                                cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                                track = new char[len];

                                Array.Copy(cData.msr_rawData, index, track, 0, len);
                                index += len;
                                cData.msr_track2Length = len;
                                cData.msr_track2 = new string(track);
                            }

                            // Track 3 is read like the first two; a length of 0 leaves it unset.
                            len = cData.msr_rawData[index++];
                            if (len > 0)
                            {
                                cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                                track = new char[len];

                                Array.Copy(cData.msr_rawData, index, track, 0, len);
                                index += len;
                                cData.msr_track3Length = len;
                                cData.msr_track3 = new string(track);
                            }

                            if (index < cData.msr_rawData.Length)
                            {
                                byte[] emvData = new byte[cData.msr_rawData.Length - index];
                                Array.Copy(cData.msr_rawData, index, emvData, 0, emvData.Length);

                                // Specific CTLS Transaction Result
                                for (int i = 0; i < (emvData.Length - 4); i++)
                                {
                                    // Same DF 30 01 scan as in the 0x03 frame, again reading byte
                                    // 11 from the frame.
                                    if (emvData[i] == 0xDF && emvData[i + 1] == 0x30 && emvData[i + 2] == 0x01)
                                    {
                                        if (emvData[i + 3] == 0x0C) //qVSDC
                                        {
                                            if (resData[11] == 0x23)
                                            {
                                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_ONLINE_REQUIRED;
                                            }

                                            cData.isCTLS = 2;
                                        }
                                        else
                                        {
                                            if (resData[11] == 0x23)
                                            {
                                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_OFFLINE_DECLINED;
                                            }

                                            cData.isCTLS = 1;
                                        }
                                        //terminate for loop
                                        i = emvData.Length;
                                    }
                                }

                                if (IDT_Device.allowEncrypt)
                                {
                                    for (int i = 0; i < emvData.Length; i++)
                                    {
                                        emvData[i] = (byte)(emvData[i] ^ 0x55);
                                    }
                                }
                                Common.processTLVStream(emvData, ref cData, true);

                            }

                            if (!IDT_Device._bypassCompletion)
                            {
                                IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);
                            }
                            else
                            {
                                IDTTransactionData tempIgnore = new IDTTransactionData();
                                tempIgnore.Event = cData.Event;
                                tempIgnore.emv_resultCode = cData.emv_resultCode;
                                IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, tempIgnore, null, res);
                            }

                            if (cData != null)
                            {
                                if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                                }
                                if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                                }
                                if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                                }
                                if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                                }
                                if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                                }
                                if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                                {
                                    Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                                }

                                if (cData.msr_track1 != null)
                                {
                                    cData.msr_track1 = "";
                                }
                                if (cData.msr_track2 != null)
                                {
                                    cData.msr_track2 = "";
                                }
                                if (cData.msr_track3 != null)
                                {
                                    cData.msr_track3 = "";
                                }
                            }

                            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                            {
                                IDT_Device.cancelSP();
                            }

                            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                            {
                                IDT_Device.cancelKIII();
                            }
                            IDT_Device._bypassCompletion = false;
                            IDT_Device.resetSDKStatus();

                            if (resData != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }

                            return;
                        }
                    }

                    // Encrypted TLV: a first payload byte of 0xC0 or more, or result 0x00 or 0x23
                    // with Common.isSecureCommand set. That first byte is an attribute and is left
                    // out, so the data starts at byte 15 and is one byte shorter than bytes 12-13
                    // say. Any other frame reaching here goes to the failure branch.
                    if (resData[14] >= 0xc0 || ((resData[11] == 0x00 || resData[11] == 0x23) && Common.isSecureCommand))
                    {
                        //Encrypted TLV
                        cData.msr_rawData = new byte[resData[12] * 256 + resData[13] - 1];
                        Array.Copy(resData, 15, cData.msr_rawData, 0, cData.msr_rawData.Length);
                        byte[] nonDeobufData = new byte[cData.msr_rawData.Length];
                        Array.Copy(cData.msr_rawData, nonDeobufData, nonDeobufData.Length);

                        if (IDT_Device.allowEncrypt)
                        {
                            for (int i = 0; i < nonDeobufData.Length; i++)
                            {
                                nonDeobufData[i] = (byte)(nonDeobufData[i] ^ 0x55);
                            }
                        }
                        Common.processTLVStream(nonDeobufData, ref cData, true);
                        //Obfuscated Unencrypted EMV Data
                        if (cData != null && cData.emv_unencryptedTags != null && cData.emv_unencryptedTags.Length > 0)
                        {
                            // Looks inside the unencrypted tags for enhanced-encryption data
                            // (DFEE23) and an attribute (DFEE26). The copy is XORed first, as
                            // every blob given to Common.processTLVUnencrypted in this method is.
                            byte[] tlvData = new byte[cData.emv_unencryptedTags.Length];
                            Array.Copy(cData.emv_unencryptedTags, tlvData, tlvData.Length);

                            if (IDT_Device.allowEncrypt)
                            {
                                for (int i = 0; i < tlvData.Length; i++)
                                {
                                    tlvData[i] = (byte)(tlvData[i] ^ 0x55);
                                }
                            }
                            Dictionary<string, string> eTagsLevel2 = Common.processTLVUnencrypted(tlvData, true);

                            if (eTagsLevel2 != null)
                            {
                                //Enhanced Encryption
                                string val = "";
                                eTagsLevel2.TryGetValue("DFEE23", out val);
                                //ProcessEnhancedEncryption
                                if (val != null && val.Length > 6)
                                {
                                    //This is already deobfuscated.
                                    byte[] bTemp = Common.getByteArray(val);
                                    // The DFEE23 value is hex text. Its bytes, minus the first 3
                                    // and the last 3, go to the enhanced parser, so a 40-byte
                                    // value gives 34 bytes from offset 3.
                                    byte[] nOP = new byte[bTemp.Length - 6];
                                    Array.Copy(bTemp, 3, nOP, 0, nOP.Length);
                                    Array.Clear(bTemp, 0, bTemp.Length);

                                    if (IDT_Device.allowEncrypt)
                                    {
                                        for (int i = 0; i < nOP.Length; i++)
                                        {
                                            nOP[i] = (byte)(nOP[i] ^ 0x55);
                                        }
                                    }
                                    Common.parserEnhancedEncryptionMSRFormat(cData, nOP, true);
                                }

                                //Encryption Status
                                string attribute = "";
                                // DFEE26 supplies the attribute byte and, if it has a second byte,
                                // the key type. Without DFEE26, frame byte 14 is used with key
                                // type 0.
                                eTagsLevel2.TryGetValue("DFEE26", out attribute);
                                byte keyType = 0x00;
                                if (attribute != null && attribute.Length > 0)
                                {
                                    byte[] tempBytes = Common.getByteArray(attribute);
                                    attributeByte = tempBytes[0];

                                    if (tempBytes.Length > 1)
                                        keyType = tempBytes[1];
                                }
                                else
                                {
                                    attributeByte = resData[14];
                                }

                                IDTTransactionData.setTransactionAttributes(attributeByte, ref cData, keyType);
                            }
                        }

                        cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;

                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);

                        if (cData != null)
                        {
                            if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                            }
                            if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                            }
                            if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                            }
                            if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                            }
                            if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                            }
                            if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                            }

                            if (cData.msr_track1 != null)
                            {
                                cData.msr_track1 = "";
                            }
                            if (cData.msr_track2 != null)
                            {
                                cData.msr_track2 = "";
                            }
                            if (cData.msr_track3 != null)
                            {
                                cData.msr_track3 = "";
                            }
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                        {
                            IDT_Device.cancelSP();
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                        {
                            IDT_Device.cancelKIII();
                        }

                        IDT_Device.cardSwiped = false;
                        IDT_Device.emvEvent = false;

                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }

                        return;
                    }
                    else
                    {
                        //Swipe failed
                        cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_CONDITION_NOT_SATISFIED;

                        //Track Data, EMV Data
                        cData.msr_rawData = new byte[resData[12] * 256 + resData[13]];
                        // Failure layout: payload byte 0 is a transaction error code. An
                        // application error is followed by a 4-byte big-endian extended status, a
                        // function byte and a state byte. Any other code is followed by SW1, SW2,
                        // an RF state byte and optional TLV data.
                        Array.Copy(resData, 14, cData.msr_rawData, 0, cData.msr_rawData.Length);
                        cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;

                        int index = 0;

                        cData.emv_transaction_Error_Code = (TRANS_ERROR_CODE)cData.msr_rawData[index++];
                        if (cData.emv_transaction_Error_Code == TRANS_ERROR_CODE.IDTECH_CEMV_APP_ERROR)
                        {
                            // Big-endian: bytes 00 01 02 03 give 0x00010203.
                            int emv_ESC = cData.msr_rawData[index++] << 24;
                            emv_ESC += cData.msr_rawData[index++] << 16;
                            emv_ESC += cData.msr_rawData[index++] << 8;
                            emv_ESC += cData.msr_rawData[index++];
                            cData.emv_ESC = (EXTENDED_STATUS_CODES)emv_ESC;
                            cData.emv_appErrorFn = (CEMV_APP_ERROR_FN)cData.msr_rawData[index++];
                            cData.emv_appErrorState = (CEMV_APP_ERROR_STATE)cData.msr_rawData[index++];

                            // An application error is always recorded as isCTLS 2 with a chip
                            // present.
                            cData.isCTLS = 2;
                            cData.iccPresent = 1;
                        }
                        else
                        {
                            cData.SW1 = cData.msr_rawData[index++];
                            cData.SW2 = cData.msr_rawData[index++];
                            cData.emv_RF_State = (RF_STATE)cData.msr_rawData[index++];

                            if (index < cData.msr_rawData.Length)
                            {
                                byte[] emvData = new byte[cData.msr_rawData.Length - index];
                                Array.Copy(cData.msr_rawData, index, emvData, 0, emvData.Length);

                                //CTLS Transaction Result
                                for (int i = 0; i < (emvData.Length - 4); i++)
                                {
                                    if (emvData[i] == 0xDF && emvData[i + 1] == 0x30 && emvData[i + 2] == 0x01)
                                    {
                                        if (emvData[i + 3] == 0x0C) //qVSDC
                                        {
                                            if (resData[11] == 0x23)
                                            {
                                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_ONLINE_REQUIRED;
                                            }

                                            cData.isCTLS = 2;
                                        }
                                        else
                                        {
                                            if (resData[11] == 0x23)
                                            {
                                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_OFFLINE_DECLINED;
                                            }

                                            cData.isCTLS = 1;
                                        }
                                        //terminate for loop
                                        i = emvData.Length;
                                    }
                                }

                                if (IDT_Device.allowEncrypt)
                                {
                                    for (int i = 0; i < emvData.Length; i++)
                                    {
                                        emvData[i] = (byte)(emvData[i] ^ 0x55);
                                    }
                                }
                                Common.processTLVStream(emvData, ref cData, true);
                                // The parsed TLV copy is zeroed even when clearArrays is off.
                                Array.Clear(emvData, 0, emvData.Length);
                            }
                        }

                        if (!IDT_Device._bypassCompletion)
                        {
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);
                        }
                        else
                        {
                            IDTTransactionData tempIgnore = new IDTTransactionData();
                            tempIgnore.Event = cData.Event;
                            tempIgnore.emv_resultCode = cData.emv_resultCode;
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, tempIgnore, null, res);
                        }

                        if (cData != null)
                        {
                            if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                            }
                            if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                            }
                            if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                            }
                            if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                            }
                            if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                            }
                            if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                            }

                            if (cData.msr_track1 != null)
                            {
                                cData.msr_track1 = "";
                            }
                            if (cData.msr_track2 != null)
                            {
                                cData.msr_track2 = "";
                            }
                            if (cData.msr_track3 != null)
                            {
                                cData.msr_track3 = "";
                            }

                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                        {
                            IDT_Device.cancelSP();
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                        {
                            IDT_Device.cancelKIII();
                        }
                        IDT_Device._bypassCompletion = false;
                        IDT_Device.resetSDKStatus();

                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }

                        return;
                    }
                }
                else if (sender == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO || sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB
                    || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_105 || Profile.isNEO2(sender) || sender == IDT_DEVICE_Types.IDT_DEVICE_OTG || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_SERIES)
                {
                    // Header layout for these senders: bytes 4-5 hold a big-endian return code and
                    // byte 6 a status byte. attributeByte is reset to 0 first, so a short frame
                    // does not carry the previous value into this branch.
                    attributeByte = 0x00;

                    if (resData.Length > 6)
                    {
                        res = (RETURN_CODE)(resData[4] * 256 + resData[5]);
                        attributeByte = resData[6];
                    }

                    // 0x15 at byte 3 ends the transaction with a ready callback carrying res, and
                    // cancels EMV on the device.
                    if (resData[3] == 0x15)
                    {
                        IDT_Device.emvEvent = false;
                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_READY, null, null, null, res);
                        IDT_Device.resetSDKStatus();
                        IDT_Device.sharedController.emv_cancelTransaction();
                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                        return;
                    }

                    int MSRTagOffset = 0;
                    // Protocol TYPE_DUKPT_MSR_MT shifts the header by 8: the return code comes
                    // from bytes 10-11 and the status byte from byte 14.
                    if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.TYPE_DUKPT_MSR_MT)
                    {
                        MSRTagOffset = 8;
                        res = (RETURN_CODE)(resData[10] * 256 + resData[11]);
                        attributeByte = resData[14]; // Policy Bit
                    }

                    // Status bit 0x01 clear means a chip card (iccPresent 1), set means 2. Bit
                    // 0x02 clear means DUKPT, set means TDES. These tests read byte 6, or byte 14
                    // with the 8-byte shift, and run before the VP3300_USB offset below is
                    // applied.
                    if ((resData[6 + MSRTagOffset] & 0x01) == 0x00)
                    {
                        cData.iccPresent = 1;
                    }

                    if (cData.iccPresent == 0)
                    {
                        cData.iccPresent = 2;
                    }

                    cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_TDES_ENCRYPT;
                    if ((resData[6 + MSRTagOffset] & 0x02) == 0x00)
                    {
                        cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_DUKPT_ENCRYPT;
                    }

                    // Set transaction attributes before MSR and EMV data
                    IDTTransactionData.setTransactionAttributes(resData[6 + MSRTagOffset], ref cData, 0x00);
                    IDT_Device.emvEvent = false;

                    // The default TLV length is the frame size minus 10: 7 bytes before the data
                    // and 3 after it.
                    int dataLen = resData.Length - 10;
                    if (IDT_Device._protocolType == DEVICE_PROTOCOL_Types.TYPE_DUKPT_MSR_MT)
                    {
                        // Under TYPE_DUKPT_MSR_MT the length is bytes 12-13 minus the status byte.
                        // A result below 0, from a zero length field, aborts the frame after a
                        // status reset.
                        dataLen = resData[12] * 256 + resData[13] - 1;
                        if (dataLen < 0)
                        {
                            IDT_Device.resetSDKStatus();
                            if (resData != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                            return;
                        }
                    }

                    bool shouldHave = false;
                    // IDT_DEVICE_IDTECH_VP3300_USB: the TLV data starts at byte 12, with a
                    // little-endian length in bytes 10-11. Bytes 8-9 give a second little-endian
                    // length, and when it is exactly 32 more than the TLV length, a MAC and MAC
                    // KSN follow the data. With 288 in bytes 8-9 and a TLV length of 256, the
                    // 16-byte MAC is read at bytes 270-285 and the 10-byte KSN at 288-297.
                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB)
                    {
                        MSRTagOffset = 5;
                        dataLen = resData[11] * 256 + resData[10];
                        //valid
                        shouldHave = (resData[9] * 256 + resData[8] - dataLen) == 32 ? true : false;
                    }

                    // Lengths over 2000 bytes abort the frame with only a status reset.
                    if (dataLen > 2000)
                    { // Probably bad data
                        IDT_Device.resetSDKStatus();
                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }
                        return;
                    }

                    byte[] tempEmvData = new byte[dataLen];
                    // The data starts at byte 7 plus the offset: byte 7 by default, 15 under
                    // TYPE_DUKPT_MSR_MT, and 12 for IDT_DEVICE_IDTECH_VP3300_USB.
                    Array.Copy(resData, 7 + MSRTagOffset, tempEmvData, 0, tempEmvData.Length);

                    if (shouldHave)
                    {
                        cData.mac = new byte[16];
                        Array.Copy(resData, 7 + MSRTagOffset + tempEmvData.Length + 2, cData.mac, 0, 16);

                        cData.macKSN = new byte[10];
                        Array.Copy(resData, 7 + MSRTagOffset + tempEmvData.Length + 20, cData.macKSN, 0, 10);
                    }

                    //The deobfuscate block will handle TLV enhanced encryption check
                    if (IDT_Device.allowEncrypt)
                    {
                        for (int i = 0; i < tempEmvData.Length; i++)
                        {
                            tempEmvData[i] = (byte)(tempEmvData[i] ^ 0x55);
                        }
                    }
                    Common.processTLVStream(tempEmvData, ref cData, true);

                    if (tempEmvData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(tempEmvData, 0, tempEmvData.Length);
                    }

                    //Check Unencrypted Tags to see if it has enhanced encryption flag
                    EMV_RESULT_CODE eMVRes = EMV_RESULT_CODE.IDTECH_EMV_CONDITION_NOT_SATISFIED;
                    // eMVRes stays CONDITION_NOT_SATISFIED unless DFEE25 or the header supplies a
                    // result. overwrite records that DFEE25 did.
                    bool overwrite = false;

                    // Unencrypted tags of 4 bytes or fewer are not examined.
                    if (cData != null && cData.emv_unencryptedTags != null && cData.emv_unencryptedTags.Length > 4)
                    {
                        byte[] tlvData = new byte[cData.emv_unencryptedTags.Length];
                        Array.Copy(cData.emv_unencryptedTags, tlvData, tlvData.Length);

                        if (IDT_Device.allowEncrypt)
                        {
                            for (int i = 0; i < tlvData.Length; i++)
                            {
                                tlvData[i] = (byte)(tlvData[i] ^ 0x55);
                            }
                        }
                        Dictionary<string, string> eTagsLevel2 = Common.processTLVUnencrypted(tlvData, true);

                        if (tlvData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(tlvData, 0, tlvData.Length);
                        }

                        if (eTagsLevel2 != null)
                        {

                            String val = "";
                            eTagsLevel2.TryGetValue("DFEE25", out val);

                            if (val != null && val.Length == 4)
                            {
                                // DFEE25 is 4 hex characters. Bit 0x0200 flags a reversal, 0x0100
                                // an advice, and the result is the value with both bits masked
                                // out. "0223" gives 0x0223: reversal set, advice clear, result
                                // 0x0023.
                                int eRes = int.Parse(val, System.Globalization.NumberStyles.HexNumber);
                                cData.emv_hasReversal = (eRes & 0x0200) == 0x0200;
                                cData.emv_hasAdvise = (eRes & 0x0100) == 0x0100;
                                eMVRes = (EMV_RESULT_CODE)(eRes & 0xFCFF);
                                overwrite = true;
                            }

                            //Enhanced Encryption
                            string overWriteData = "";
                            eTagsLevel2.TryGetValue("DFEE23", out overWriteData);
                            if (overWriteData != null && overWriteData.Length > 6)
                            {
                                //This is already deobfuscated.
                                byte[] bTemp = Common.getByteArray(overWriteData);
                                byte[] nOP = new byte[bTemp.Length - 6];
                                Array.Copy(bTemp, 3, nOP, 0, nOP.Length);
                                Array.Clear(bTemp, 0, bTemp.Length);

                                if (IDT_Device.allowEncrypt)
                                {
                                    for (int i = 0; i < nOP.Length; i++)
                                    {
                                        nOP[i] = (byte)(nOP[i] ^ 0x55);
                                    }
                                }
                                Common.parserEnhancedEncryptionMSRFormat(cData, nOP, true);
                            }

                            //Encryption Status
                            string attribute = "";
                            // Only the attribute byte is taken here, with no key type. Because
                            // attributeByte is static, this value also reaches checkTTK on the
                            // declined path below when checkTTK finds no DFEE26 of its own.
                            eTagsLevel2.TryGetValue("DFEE26", out attribute);
                            if (attribute != null && attribute.Length > 0)
                            {
                                byte[] tempBytes = Common.getByteArray(attribute);
                                attributeByte = tempBytes[0];
                            }
                        }
                        eTagsLevel2.Clear();
                    }

                    // Without DFEE25 the result comes from the header. Outside TYPE_DUKPT_MSR_MT
                    // it is the high nibble of byte 4 times 256 plus byte 5, and the low bits of
                    // byte 4 flag advice (0x01) and reversal (0x02); bytes 0x12 and 0x34 give
                    // 0x1034 with the reversal flag set. Under that protocol, only bit 0x01 or
                    // 0x08 of byte 14 changes the result, to offline-declined.
                    if (!overwrite)
                    {
                        if (IDT_Device._protocolType != DEVICE_PROTOCOL_Types.TYPE_DUKPT_MSR_MT)
                        {
                            eMVRes = (EMV_RESULT_CODE)(((resData[4] & 0xF0) * 256) + resData[5]);
                            if (resData[4] > 0x00)
                            {
                                cData.emv_hasAdvise = (resData[4] & 0x01) == 0x01;
                                cData.emv_hasReversal = (resData[4] & 0x02) == 0x02;
                            }
                        }
                        else if ((resData[14] & 0x01) == 0x01 || (resData[14] & 0x08) == 0x08)
                        {
                            eMVRes = EMV_RESULT_CODE.IDTECH_EMV_OFFLINE_DECLINED;
                        }
                    }

                    // The result is final from here, except on the declined path, where it is set
                    // again after the tag query.
                    cData.emv_resultCode = eMVRes;
                    IDT_Device.emvEvent = false;
                    cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;

                    // A decline can be enriched. When the IDT_DEVICE_AUGUSTA_105 USB comm object
                    // is flagged isAlternate 0x01, the result tags are queried into cData, the
                    // event and result are set again, and checkTTK rebuilds the tag set. The
                    // declined path does not check _bypassCompletion and sends the full cData.
                    if (eMVRes == EMV_RESULT_CODE.IDTECH_EMV_DECLINED)
                    {
                        IDTechComm techComm = Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_105, DEVICE_INTERFACE_Types.IDT_DEVICE_USB);
                        if (techComm != null && techComm.isAlternate == 0x01)
                        {
                            string tStr = "DF4ADF4BDF4CDF34";
                            // cData is passed by ref, so the query may replace the object. The
                            // lines after it write to whatever object it leaves.
                            IDT_Device.sharedController.emv_retrieveTransactionResult(Common.getByteArray(tStr), ref cData);
                            cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;
                            cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_DECLINED;
                            checkTTK(ref cData);
                        }

                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, 0);

                        if (cData != null)
                        {
                            if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                            }
                            if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                            }
                            if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                            }
                            if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                            }
                            if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                            }
                            if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                            }

                            if (cData.msr_track1 != null)
                            {
                                cData.msr_track1 = "";
                            }
                            if (cData.msr_track2 != null)
                            {
                                cData.msr_track2 = "";
                            }
                            if (cData.msr_track3 != null)
                            {
                                cData.msr_track3 = "";
                            }
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                        {
                            IDT_Device.cancelSP();
                        }

                        if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                        {
                            IDT_Device.cancelKIII();
                        }
                        IDT_Device.resetSDKStatus();

                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }

                        return;
                    }
                    else if (eMVRes == EMV_RESULT_CODE.IDTECH_EMV_SWIPE_NOT_ALLOWED_MSG && IDT_Device._autoAuthenticate)
                    {
                        // Swipe-not-allowed with auto-authenticate: the tags are wiped and control
                        // passes to threadAuthenticate on a background task, with no completion
                        // callback.
                        if (resData != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(resData, 0, resData.Length);
                        }

                        if (cData != null)
                        {
                            if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                            }
                            if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                            }
                            if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                            }
                        }

                        Task.Factory.StartNew(() => { threadAuthenticate(); });
                        return;
                    }

                    // An OTG device with its LED on is put into LED state 2 and watched for card
                    // removal. Online-required and swipe-not-allowed results are exempt.
                    if (IDT_Device._deviceType == IDT_DEVICE_Types.IDT_DEVICE_OTG
                        && IDT_Device._ledStatus > 0 && eMVRes != EMV_RESULT_CODE.IDTECH_EMV_ONLINE_REQUIRED
                        && eMVRes != EMV_RESULT_CODE.IDTECH_EMV_SWIPE_NOT_ALLOWED_MSG)
                    {
                        IDT_Device.bypassCheck = true;
                        IDT_Device.sharedController.device_controlLED_ICC(2, 500);
                        IDT_Device._ledStatus = 2; // card inserted fail state
                        Task.Factory.StartNew(() => IDT_Device.sharedController.device_listenForCardRemoval());
                    }

                    // Same bypass rule as the other EMV completions.
                    if (!IDT_Device._bypassCompletion)
                    {
                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, 0);
                    }
                    else
                    {
                        IDTTransactionData tempIgnore = new IDTTransactionData();
                        tempIgnore.Event = cData.Event;
                        tempIgnore.emv_resultCode = cData.emv_resultCode;
                        IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, tempIgnore, null, 0);
                    }

                    if (cData != null)
                    {
                        if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                        }
                        if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                        }
                        if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                        }
                        if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                        }
                        if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                        }
                        if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                        {
                            Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                        }

                        if (cData.msr_track1 != null)
                        {
                            cData.msr_track1 = "";
                        }
                        if (cData.msr_track2 != null)
                        {
                            cData.msr_track2 = "";
                        }
                        if (cData.msr_track3 != null)
                        {
                            cData.msr_track3 = "";
                        }
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                    {
                        IDT_Device.cancelSP();
                    }

                    if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
                    {
                        IDT_Device.cancelKIII();
                    }
                    IDT_Device._bypassCompletion = false;
                    IDT_Device.resetSDKStatus();

                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }
                    return;
                }
            }
            else if (IDT_Device.cardSwiped)
            {
                // Swipe-state handling, with no EMV activity. A frame starting 0x15 with more than
                // 2 bytes is an error with a big-endian code in bytes 1-2, and it ends the swipe
                // with a ready callback.
                if ((0x15 == resData[0]) && (resData.Length > 2))
                {
                    IDT_Device.cardSwiped = false;
                    IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_READY, null, cData, null, (RETURN_CODE)(resData[1] * 256 + resData[2]));
                    IDT_Device.resetSDKStatus();
                    if (resData != null && IDT_Device.clearArrays)
                    {
                        Array.Clear(resData, 0, resData.Length);
                    }
                    return;
                }

                if (sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB)
                {
                    // For IDT_DEVICE_IDTECH_VP3300_USB, msr_rawData is the same array as resData,
                    // so zeroing resData later also zeroes msr_rawData.
                    cData.msr_rawData = resData;
                    cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                    byte[] nonDeobufData = new byte[resData.Length];
                    Array.Copy(resData, nonDeobufData, nonDeobufData.Length);

                    if (IDT_Device.allowEncrypt)
                    {
                        for (int i = 0; i < nonDeobufData.Length; i++)
                        {
                            nonDeobufData[i] = (byte)(nonDeobufData[i] ^ 0x55);
                        }
                    }
                    Common.parserEnhancedEncryptionMSRFormat(cData, resData, true);
                }
                else if (sender == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY || sender == IDT_DEVICE_Types.IDT_DEVICE_OTG)
                {
                    // IDT_DEVICE_UNIPAY or OTG swipe: msr_rawData again shares the frame array,
                    // and shouldReset turns the swipe event into a success event.
                    cData.msr_rawData = resData;
                    cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;

                    if (shouldReset)
                    {
                        cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;
                    }

                    IDT_Device.resetSDKStatus();

                    // Turns the OTG LED off before any result is decoded.
                    if (IDT_Device._deviceType == IDT_DEVICE_Types.IDT_DEVICE_OTG && IDT_Device._ledStatus > 0)
                    {
                        IDT_Device.bypassCheck = true;
                        IDT_Device.sharedController.device_controlLED_ICC(0, 0);
                        IDT_Device._ledStatus = 0;
                    }

                    // Three short error shapes end the swipe with a ready callback carrying a
                    // big-endian code: 9 bytes with 0x15 at byte 3 (code at bytes 4-5), 3 bytes
                    // starting 0x15 (code at bytes 1-2), and 10 bytes with 0x15 at byte 4 (code at
                    // bytes 5-6). The 10-byte form leaves cardSwiped set and passes no cData.
                    // Frames of these lengths without the marker are not parsed further.
                    if (resData.Length == 9)
                    {
                        if (0x15 == resData[3])
                        {
                            IDT_Device.cardSwiped = false;
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_READY, null, cData, null, (RETURN_CODE)(resData[4] * 256 + resData[5]));
                            IDT_Device.resetSDKStatus();
                            if (resData != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                            return;
                        }
                    }
                    else if (resData.Length == 3)
                    {
                        if (0x15 == resData[0])
                        {
                            IDT_Device.cardSwiped = false;
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_READY, null, cData, null, (RETURN_CODE)(resData[1] * 256 + resData[2]));
                            IDT_Device.resetSDKStatus();
                            if (resData != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                            return;
                        }
                    }
                    else if (resData.Length == 10)
                    {
                        if (0x15 == resData[4])
                        {
                            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_READY, null, null, null, (RETURN_CODE)(resData[5] * 256 + resData[6]));
                            IDT_Device.resetSDKStatus();
                            if (resData != null && IDT_Device.clearArrays)
                            {
                                Array.Clear(resData, 0, resData.Length);
                            }
                            return;
                        }
                    }
                    else if (sender == IDT_DEVICE_Types.IDT_DEVICE_OTG)
                    {
                        // OTG swipe data comes in one of two framings, selected by isMSREncrypted.
                        if (!isMSREncrypted)
                        {
                            // Frames of more than 10 bytes whose byte 3 is not 0x06 hold
                            // enhanced-encryption data at bytes 3 to Length-4 (Length - 6 bytes).
                            if (resData.Length > 10 && resData[3] != 0x06)
                            {
                                byte[] nonDeobufData = new byte[resData.Length - 6];
                                Array.Copy(resData, 3, nonDeobufData, 0, nonDeobufData.Length);

                                if (IDT_Device.allowEncrypt)
                                {
                                    for (int i = 0; i < nonDeobufData.Length; i++)
                                    {
                                        nonDeobufData[i] = (byte)(nonDeobufData[i] ^ 0x55);
                                    }
                                }
                                Common.parserEnhancedEncryptionMSRFormat(cData, nonDeobufData, true);
                            }
                            else
                            {

                                // Otherwise msr_rawData is bytes 13 to Length-4, and the parser
                                // input is bytes 4 to Length-4 (Length - 7 bytes). Bit 0x80 of
                                // byte 4 chooses enhanced or plaintext parsing. A 40-byte frame
                                // gives 24 raw bytes from byte 13 and 33 parser bytes from byte 4.
                                cData.msr_rawData = new byte[resData.Length - 16];
                                Array.Copy(resData, 13, cData.msr_rawData, 0, cData.msr_rawData.Length);
                                byte[] nonDeobufData = new byte[resData.Length - 7];
                                Array.Copy(resData, 4, nonDeobufData, 0, nonDeobufData.Length);

                                if ((nonDeobufData[0] & 0x80) == 0x80)
                                {
                                    if (IDT_Device.allowEncrypt)
                                    {
                                        for (int i = 0; i < nonDeobufData.Length; i++)
                                        {
                                            nonDeobufData[i] = (byte)(nonDeobufData[i] ^ 0x55);
                                        }
                                    }
                                    Common.parserEnhancedEncryptionMSRFormat(cData, nonDeobufData, true);
                                }
                                else
                                {
                                    parserPlaintextNGAMSRFormat(cData, nonDeobufData);
                                }
                            }
                        }
                        else
                        {
                            // With MSR encryption enabled and a data key present, the whole frame
                            // goes to the enhanced parser. Otherwise msr_rawData is everything
                            // after byte 8, and bit 0x80 of byte 0 chooses the parser.
                            if (resData.Length > 10 && IDT_Device.isMSREncryptionEnabled && IDT_Device.isCheckDataKeyExist)
                            {
                                byte[] nonDeobufData = new byte[resData.Length];
                                Array.Copy(resData, 0, nonDeobufData, 0, nonDeobufData.Length);

                                if (IDT_Device.allowEncrypt)
                                {
                                    for (int i = 0; i < nonDeobufData.Length; i++)
                                    {
                                        nonDeobufData[i] = (byte)(nonDeobufData[i] ^ 0x55);
                                    }
                                }
                                Common.parserEnhancedEncryptionMSRFormat(cData, nonDeobufData, true);
                            }
                            else
                            {
                                cData.msr_rawData = new byte[resData.Length - 9];
                                Array.Copy(resData, 9, cData.msr_rawData, 0, cData.msr_rawData.Length);
                                byte[] nonDeobufData = new byte[resData.Length];
                                Array.Copy(resData, 0, nonDeobufData, 0, nonDeobufData.Length);

                                if ((nonDeobufData[0] & 0x80) == 0x80)
                                {
                                    if (IDT_Device.allowEncrypt)
                                    {
                                        for (int i = 0; i < nonDeobufData.Length; i++)
                                        {
                                            nonDeobufData[i] = (byte)(nonDeobufData[i] ^ 0x55);
                                        }
                                    }
                                    Common.parserEnhancedEncryptionMSRFormat(cData, nonDeobufData, true);
                                }
                                else
                                {
                                    parserPlaintextNGAMSRFormat(cData, nonDeobufData);
                                }
                            }
                        }

                    }
                    else
                    {
                        // if last character is 0D, add one more byte at the beginning, then pass the rest of the code.
                        if (resData[resData.Length - 1] == 0x0D && resData[0] != (byte)0x00)
                        {
                            // IDT_DEVICE_UNIPAY frames that end in 0x0D and do not start with 0x00
                            // get a 0x00 byte prepended. They then take the plaintext path below,
                            // with the track text starting at byte 1. The new array replaces
                            // resData, so later zeroing hits the copy, and msr_rawData still
                            // points at the original array.
                            byte[] temp = (byte[])resData.Clone();
                            resData = null;
                            resData = new byte[temp.Length + 1];
                            Buffer.BlockCopy(temp, 0, resData, 1, temp.Length);
                            resData[0] = (byte)0x00;
                        }

                        // 0x00 at byte 0 selects the plaintext parser. Bit 0x04 selects the
                        // encrypted parser once IDT_Device.IsEligible accepts the bytes after byte
                        // 0, and a rejection marks the event as a failure. A frame matching
                        // neither keeps the swipe event with only msr_rawData set.
                        if (resData[0] == 0x00) // unipay plaintext format
                        {
                            parserUniPayPlaintextMSRFormat(cData, resData);
                        }
                        else if ((resData[0] & 0x04) == 0x04) // unipay encryption format
                        {
                            byte[] tempNOP = new byte[resData.Length - 1];
                            for (int i = 0; i < tempNOP.Length; i++)
                            {
                                tempNOP[i] = resData[i + 1];
                            }

                            if (!IDT_Device.IsEligible(tempNOP))
                            {
                                cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_FAILURE;
                            }
                            else
                            {
                                parserUniPayEncryptionMSRFormat(cData, resData);
                            }
                        }
                    }
                }

                // Second pass over frames starting 01 00 or 03 00 from these senders, now decoding
                // them. Three shapes are recognised: FF EE 12 at bytes 4-6 (TLV), byte 3 above
                // 0x1F (text tracks), and anything else (a length-prefixed structure).
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_105
                    || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_SERIES
                    || Profile.isNEO2(sender)
                    || sender == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE
                    || sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB
                    || sender == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY_III
                    || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_III)
                {
                    if (resData.Length > 10)
                    {
                        if (resData[0] == 0x01 || resData[0] == 0x03)
                        {
                            if (resData[1] == 0x00)
                            {
                                if (resData[0] == 0x01 && resData[1] == 0x00 && resData[4] == 0xff && resData[5] == 0xEE&& resData[6] == 0x12)
                                {
                                    cData.ctlsApplication = (CTLS_APPLICATION)resData[2];

                                    // Byte 2 is the contactless application. Bit 0x01 of byte 3
                                    // gives isCTLS 1 (else 2), and bit 0x02 gives TDES (else
                                    // DUKPT). The TLV runs from byte 4 to two bytes before the
                                    // end.
                                    if ((resData[3] & 0x01) == 0x01)
                                    {
                                        cData.isCTLS = 1;
                                    }

                                    if (cData.isCTLS == 0)
                                    {
                                        cData.isCTLS = 2;
                                    }
                                    cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_DUKPT_ENCRYPT;
                                    if ((resData[3] & 0x02) == 0x02)
                                    {
                                        cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_TDES_ENCRYPT;
                                    }

                                    byte[] emvTLV = Common.subBytes(resData, 4, resData.Length - 6);

                                    if (IDT_Device.allowEncrypt)
                                    {
                                        for (int i = 0; i < emvTLV.Length; i++)
                                        {
                                            emvTLV[i] = (byte)(emvTLV[i] ^ 0x55);
                                        }
                                    }

                                    Common.processTLVStream(emvTLV, ref cData, true);

                                    if (emvTLV != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(emvTLV, 0, emvTLV.Length);
                                    }

                                    // Transaction Attributes
                                    IDTTransactionData.setTransactionAttributes(resData[3], ref cData, 0x00);
                                    // Reported as a swipe, with the attributes already applied
                                    // from byte 3 with key type 0.
                                    cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                                }
                                else if (resData[0] == 0x01 && resData[1] == 0x00 && resData[3] > 0x1F)
                                {
                                    // When byte 3 is above 0x1F, the track text starts there
                                    // directly. Any application other than
                                    // IDT_CTLS_TC_APP_DATA_RETURNED sets isCTLS 1, and that one
                                    // sets 2.
                                    cData.ctlsApplication = (CTLS_APPLICATION)resData[2];
                                    if (cData.ctlsApplication != CTLS_APPLICATION.IDT_CTLS_TC_APP_DATA_RETURNED)
                                    {
                                        cData.isCTLS = 1;
                                    }

                                    if (cData.isCTLS == 0)
                                    {
                                        cData.isCTLS = 2;
                                    }
                                    // Takes the text from byte 3 up to the last 2 bytes and splits
                                    // it on ';'. The first piece is track 1, and the second, with
                                    // ';' put back, is track 2. "%B1^X?;4000=2512101?" yields
                                    // "%B1^X?" and ";4000=2512101?". Text with no ';' gives track
                                    // 1 only.
                                    string[] track = Common.byteToString(resData, 3, resData.Length - 5).Split(';');

                                    if (track.Count() > 0)
                                    {
                                        cData.msr_track1 = track[0];
                                        cData.msr_track1Length = cData.msr_track1.Length;
                                    }

                                    if (track.Count() > 1)
                                    {
                                        cData.msr_track2 = ";" + track[1];
                                        cData.msr_track2Length = cData.msr_track2.Length;
                                        if (cData.msr_track2Length > 0)
                                        {
                                            string[] tempSplit2 = cData.msr_track2.Split('=');
                                            if (tempSplit2.Length > 1)
                                            {
                                                char serviceCode = tempSplit2[1][4];
                                                if (serviceCode == '2' || serviceCode == '6')
                                                {
                                                    cData.iccPresent = 1;
                                                }
                                                if (cData.iccPresent == 0)
                                                {
                                                    cData.iccPresent = 2;
                                                }
                                            }
                                        }
                                    }

                                    cData.msr_rawData = new byte[resData.Length];
                                    Array.Copy(resData, cData.msr_rawData, resData.Length);
                                    cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                                }
                                else
                                {
                                    cData.ctlsApplication = (CTLS_APPLICATION)resData[2];
                                    if (cData.ctlsApplication != CTLS_APPLICATION.IDT_CTLS_TC_APP_DATA_RETURNED)
                                    {
                                        cData.isCTLS = 1;
                                    }

                                    if (cData.isCTLS == 0)
                                    {
                                        cData.isCTLS = 2;
                                    }

                                    // Length-prefixed structure: bytes 3-4 hold a big-endian total
                                    // length. From byte 5 come a track 1 length and text, a track
                                    // 2 length and text, an optional clearing record and EMV TLV.
                                    // Each later part is read only while pLoc is still inside the
                                    // total (below tlen + 5).
                                    int tlen = resData[3] * 256 + resData[4];
                                    int pLoc = 5;
                                    // The generic USB sender always reports isCTLS 1 for this
                                    // shape.
                                    if (sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                                        cData.isCTLS = 1;

                                    cData.msr_rawData = Common.subBytes(resData, pLoc, tlen);

                                    if (tlen > 0)
                                    {
                                        // track1
                                        int trackLen = resData[pLoc++];
                                        // A track length of 0 still records the length and leaves
                                        // the text unset.
                                        cData.msr_track1Length = trackLen;
                                        if (trackLen > 0)
                                        {
                                            cData.msr_track1 = Common.byteToString(resData, pLoc, trackLen);
                                            pLoc += trackLen;
                                        }

                                        // track2
                                        if (pLoc < (tlen + 5))
                                        {
                                            trackLen = resData[pLoc++];
                                            cData.msr_track2Length = trackLen;
                                            if (trackLen > 0)
                                            {
                                                cData.msr_track2 = Common.byteToString(resData, pLoc, trackLen);
                                                string[] tempSplit2 = cData.msr_track2.Split('=');
                                                if (tempSplit2.Length > 1)
                                                {
                                                    char serviceCode = tempSplit2[1][4];
                                                    if (serviceCode == '2' || serviceCode == '6')
                                                    {
                                                        cData.iccPresent = 1;
                                                    }
                                                    if (cData.iccPresent == 0)
                                                    {
                                                        cData.iccPresent = 2;
                                                    }
                                                }
                                                pLoc += trackLen;
                                            }
                                        }

                                        // clearing record
                                        if (pLoc < (tlen + 5))
                                        {
                                            // A 0x01 marker starts the clearing record. The byte
                                            // after it is skipped, and the next is a length in BER
                                            // form: 0x81 means the following byte is the length,
                                            // and 0x82 means the following two bytes, big-endian.
                                            // 0x82 0x01 0x04 gives 260.
                                            if (resData[pLoc++] == 0x01)
                                            {
                                                pLoc += 1;
                                                int len = resData[pLoc++];
                                                if (len == 0x81)
                                                {
                                                    len = resData[pLoc++];
                                                }
                                                if (len == 0x82)
                                                {
                                                    len = resData[pLoc++] * 256 + resData[pLoc++];
                                                }
                                                byte[] clearingRecord = Common.subBytes(resData, pLoc, len);
                                                if (IDT_Device.allowEncrypt)
                                                {
                                                    for (int j = 0; j < clearingRecord.Length; j++)
                                                    {
                                                        clearingRecord[j] = (byte)(clearingRecord[j] ^ 0x55);
                                                    }
                                                }
                                                // Only the "unencrypted" group of the clearing
                                                // record is kept, re-encoded as tag bytes.
                                                Dictionary<string, Dictionary<string, string>> allDsRp = Common.processTLV(clearingRecord, true);
                                                if (clearingRecord != null && IDT_Device.clearArrays)
                                                {
                                                    Array.Clear(clearingRecord, 0, clearingRecord.Length);
                                                }

                                                Dictionary<string, string> level1 = new Dictionary<string, string>();
                                                allDsRp.TryGetValue("unencrypted", out level1);
                                                cData.emv_clearingRecord = Common.encodeTags(level1);
                                                pLoc += len;
                                            }
                                        }

                                        // get encrypted tags
                                        if (pLoc < (tlen + 5))
                                        {
                                            // The EMV TLV runs from pLoc to two bytes before the
                                            // end of the frame, not to the end given by the length
                                            // field.
                                            byte[] emvTLV = Common.subBytes(resData, pLoc, resData.Length - 2 - pLoc);

                                            if (IDT_Device.allowEncrypt)
                                            {
                                                for (int i = 0; i < emvTLV.Length; i++)
                                                {
                                                    emvTLV[i] = (byte)(emvTLV[i] ^ 0x55);
                                                }
                                            }

                                            Common.processTLVStream(emvTLV, ref cData, true);

                                            if (emvTLV != null && IDT_Device.clearArrays)
                                            {
                                                Array.Clear(emvTLV, 0, emvTLV.Length);
                                            }

                                            // Checks tag DF30, nested in FFEE01 inside the
                                            // unencrypted tags. Any value other than "00" sets
                                            // isCTLS 2.
                                            Dictionary<string, string> eTagsLevel2 = null;
                                            if (cData != null && cData.emv_unencryptedTags != null)
                                            {
                                                byte[] tlvData = new byte[cData.emv_unencryptedTags.Length];
                                                Array.Copy(cData.emv_unencryptedTags, tlvData, tlvData.Length);

                                                if (IDT_Device.allowEncrypt)
                                                {
                                                    for (int i = 0; i < tlvData.Length; i++)
                                                    {
                                                        tlvData[i] = (byte)(tlvData[i] ^ 0x55);
                                                    }
                                                }
                                                eTagsLevel2 = Common.processTLVUnencrypted(tlvData, true);
                                            }

                                            if (eTagsLevel2 != null)
                                            {
                                                string dfee01 = "";
                                                // The FFEE01 value is hex text. It is re-XORed
                                                // before parsing, like the other tag blobs.
                                                eTagsLevel2.TryGetValue("FFEE01", out dfee01);
                                                if (dfee01 != null)
                                                {
                                                    byte[] bTags = Common.getByteArray(dfee01);

                                                    if (IDT_Device.allowEncrypt)
                                                    {
                                                        for (int i = 0; i < bTags.Length; i++)
                                                        {
                                                            bTags[i] = (byte)(bTags[i] ^ 0x55);
                                                        }
                                                    }
                                                    Dictionary<string, string> clTLVData = Common.processTLVUnencrypted(bTags, true);

                                                    if (clTLVData != null)
                                                    {
                                                        clTLVData.TryGetValue("DF30", out dfee01);
                                                        if (dfee01 != null && !dfee01.Equals("00"))
                                                        {
                                                            cData.isCTLS = 2;
                                                        }
                                                    }
                                                }
                                            }
                                            cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Third pass: frames of more than 10 bytes with a fixed 4-byte header at bytes 0-3
                // and 0x02 at byte 10. Byte 11 is the result, bytes 12-13 a big-endian payload
                // length, and the payload starts at byte 14.
                if (sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_105
                    || sender == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_SERIES
                    || Profile.isNEO2(sender)
                    || sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB
                    || sender == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE
                    || sender == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY_III
                    || sender == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_III)
                {
                    if (resData.Length > 10)
                    {
                        if (resData[0] == (byte)0x56 && resData[1] == (byte)0x69 && resData[2] == (byte)0x56 && resData[3] == (byte)0x4F && resData[10] == (byte)0x02)
                        {
                            byte pEMVRes = resData[11];
                            // The return code is 0xC00 plus the result byte, and 0 for result 0,
                            // so 0x23 gives 0xC23.
                            res = (RETURN_CODE)0xC00 + pEMVRes;
                            if (pEMVRes == 0x00)
                            {
                                res = 0x0;
                            }

                            // Result codes: 0x00 approved, 0x30 online-required, 0x23 and 0x57
                            // offline-declined, 0x0A terminated. 0x01 from IDT_DEVICE_UNIPAY_III
                            // becomes 0xFF, and any other value leaves emv_resultCode unset.
                            if (sender == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY_III && pEMVRes == 0x01)
                            {
                                cData.emv_resultCode = (EMV_RESULT_CODE)0xFF;
                            }

                            if (pEMVRes == 0x00)
                            {
                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_APPROVED;
                            }

                            if (pEMVRes == 0x30)
                            {
                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_ONLINE_REQUIRED;
                            }

                            if (pEMVRes == 0x23 || pEMVRes == 0x57)
                            {
                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_OFFLINE_DECLINED;
                            }

                            if (pEMVRes == 0x0A)
                            {
                                cData.emv_resultCode = EMV_RESULT_CODE.IDTECH_EMV_TERMINATED;
                            }

                            int pLen = resData[12] * 256 + resData[13];
                            int pLoc = 14;
                            cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED;

                            // Reported as a swipe, or as a success when shouldReset was set by one
                            // of the EMV-state tests above.
                            if (shouldReset)
                            {
                                cData.Event = EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS;
                            }

                            if (sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
                                cData.isCTLS = 1;

                            // msr_rawData is everything after the 14-byte header except the last 2
                            // bytes, whatever the length field says.
                            cData.msr_rawData = Common.subBytes(resData, 14, resData.Length - 16);

                            // Results 0x00, 0x23, 0x57 and 0x0A with a non-empty payload are
                            // decoded as data. Any other result, or an empty payload, goes to the
                            // error layout below.
                            bool handled = false;
                            if (pLen > 0)
                            {
                                switch (pEMVRes)
                                {
                                    case 0x00:
                                    case 0x23:
                                    case 0x57:
                                    case 0x0A:
                                        {
                                            // FF EE 12 or FF EE 1F at bytes 15-17, or DF EE at
                                            // bytes 15-16, marks a tagged layout in which byte 14
                                            // is an attribute byte. Other payloads use the track
                                            // layout.
                                            if ((resData[15] == 0xff
                                                && resData[16] == 0xEE
                                                && (resData[17] == 0x12 || resData[17] == 0x1f))
                                                || (resData[15] == 0xDF && resData[16] == 0xEE))
                                            {
                                                if ((resData[14] & 0x01) == 0x01)
                                                {
                                                    cData.isCTLS = 1;
                                                }

                                                if (cData.isCTLS == 0)
                                                {
                                                    cData.isCTLS = 2;
                                                }

                                                IDTTransactionData.setTransactionAttributes(resData[14], ref cData, 0);
                                                int index = 15;
                                                int hIdx = 0;
                                                Dictionary<string, string> tags = null;
                                                int tag = 0;

                                                // Walks tags from byte 15 until three bytes before
                                                // the end. Common.getNextTag returns the tag group
                                                // in tags, the bytes consumed in hIdx, and a kind.
                                                // At a 0x01 marker the group is the clearing record.
                                                // Otherwise a leading 0x00 byte is skipped, and kind
                                                // 0, 1 or 2 appends the group to the unencrypted,
                                                // encrypted or masked tags.
                                                while (index < (resData.Length - 3))
                                                {
                                                    if (resData[index] == 0x01)
                                                    {
                                                        tag = Common.getNextTag(resData, index, ref tags, ref hIdx);
                                                        cData.emv_clearingRecord = Common.encodeTags(tags);
                                                        index += hIdx;
                                                    }
                                                    else
                                                    {
                                                        if (resData[index] == 0x00)
                                                        {
                                                            index += 1;
                                                        }

                                                        tag = Common.getNextTag(resData, index, ref tags, ref hIdx);
                                                        byte[] tempTags = Common.encodeTags(tags);
                                                        index += hIdx;

                                                        switch (tag)
                                                        {
                                                            case 0x00:
                                                                cData.emv_unencryptedTags = Common.combineByteArrays(cData.emv_unencryptedTags, tempTags);
                                                                break;
                                                            case 0x01:
                                                                cData.emv_encryptedTags = Common.combineByteArrays(cData.emv_encryptedTags, tempTags);
                                                                break;
                                                            case 0x02:
                                                                cData.emv_maskedTags = Common.combineByteArrays(cData.emv_maskedTags, tempTags);
                                                                break;
                                                        }
                                                        // The temporary encoding is zeroed once appended,
                                                        // even with clearArrays off.
                                                        Array.Clear(tempTags, 0, tempTags.Length);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Track layout: here the contactless application
                                                // comes from byte 10. Parsing follows the
                                                // length-prefixed structure above, but starts at
                                                // byte 14 and is bounded by pLen + 14.
                                                cData.ctlsApplication = (CTLS_APPLICATION)resData[10];
                                                int trackLen = resData[pLoc++];
                                                cData.msr_track1Length = trackLen;
                                                if (trackLen > 0)
                                                {
                                                    cData.msr_track1 = Common.byteToString(resData, pLoc, trackLen);
                                                    pLoc += trackLen;
                                                }

                                                if (pLoc < (pLen + 14))
                                                {
                                                    trackLen = resData[pLoc++];
                                                    cData.msr_track2Length = trackLen;
                                                    if (trackLen > 0)
                                                    {
                                                        cData.msr_track2 = Common.byteToString(resData, pLoc, trackLen);
                                                        string[] tempSplit2 = cData.msr_track2.Split('=');
                                                        if (tempSplit2.Length > 1)
                                                        {
                                                            char serviceCode = tempSplit2[1][4];
                                                            if (serviceCode == '2' || serviceCode == '6')
                                                            {
                                                                cData.iccPresent = 1;
                                                            }
                                                            if (cData.iccPresent == 0)
                                                            {
                                                                cData.iccPresent = 2;
                                                            }
                                                        }
                                                        pLoc += trackLen;
                                                    }
                                                }

                                                //CLEARING RECORD
                                                if (pLoc < (pLen + 14))
                                                {
                                                    // Same clearing-record rule as above: a 0x01 marker,
                                                    // one skipped byte, then a BER-form length.
                                                    if (resData[pLoc++] == 0x01)
                                                    {
                                                        pLoc += 1;
                                                        int len = resData[pLoc++];
                                                        if (len == 0x81)
                                                        {
                                                            len = resData[pLoc++];
                                                        }
                                                        if (len == 0x82)
                                                        {
                                                            len = resData[pLoc++] * 256 + resData[pLoc++];
                                                        }
                                                        byte[] clearingRecord = Common.subBytes(resData, pLoc, len);
                                                        if (IDT_Device.allowEncrypt)
                                                        {
                                                            for (int j = 0; j < clearingRecord.Length; j++)
                                                            {
                                                                clearingRecord[j] = (byte)(clearingRecord[j] ^ 0x55);
                                                            }
                                                        }
                                                        Dictionary<string, Dictionary<string, string>> allDsRp = Common.processTLV(clearingRecord, true);
                                                        if (clearingRecord != null && IDT_Device.clearArrays)
                                                        {
                                                            Array.Clear(clearingRecord, 0, clearingRecord.Length);
                                                        }

                                                        Dictionary<string, string> level1 = new Dictionary<string, string>();
                                                        allDsRp.TryGetValue("unencrypted", out level1);
                                                        cData.emv_clearingRecord = Common.encodeTags(level1);
                                                        pLoc += len;
                                                    }
                                                }
                                                if (pLoc < (pLen + 14))
                                                {
                                                    // As above, the TLV runs to two bytes before the end
                                                    // of the frame.
                                                    byte[] emvTLV = Common.subBytes(resData, pLoc, resData.Length - 2 - pLoc);

                                                    if (IDT_Device.allowEncrypt)
                                                    {
                                                        for (int i = 0; i < emvTLV.Length; i++)
                                                        {
                                                            emvTLV[i] = (byte)(emvTLV[i] ^ 0x55);
                                                        }
                                                    }

                                                    Common.processTLVStream(emvTLV, ref cData, true);

                                                    if (emvTLV != null && IDT_Device.clearArrays)
                                                    {
                                                        Array.Clear(emvTLV, 0, emvTLV.Length);
                                                    }

                                                    Dictionary<string, string> eTagsLevel2 = null;
                                                    if (cData != null && cData.emv_unencryptedTags != null)
                                                    {
                                                        byte[] tlvData = new byte[cData.emv_unencryptedTags.Length];
                                                        Array.Copy(cData.emv_unencryptedTags, tlvData, tlvData.Length);

                                                        if (IDT_Device.allowEncrypt)
                                                        {
                                                            for (int i = 0; i < tlvData.Length; i++)
                                                            {
                                                                tlvData[i] = (byte)(tlvData[i] ^ 0x55);
                                                            }
                                                        }
                                                        eTagsLevel2 = Common.processTLVUnencrypted(tlvData, true);
                                                    }

                                                    if (eTagsLevel2 != null)
                                                    {
                                                        string dfee01 = "";
                                                        eTagsLevel2.TryGetValue("FFEE01", out dfee01);
                                                        if (dfee01 != null)
                                                        {
                                                            byte[] bTags = Common.getByteArray(dfee01);

                                                            if (IDT_Device.allowEncrypt)
                                                            {
                                                                for (int i = 0; i < bTags.Length; i++)
                                                                {
                                                                    bTags[i] = (byte)(bTags[i] ^ 0x55);
                                                                }
                                                            }
                                                            Dictionary<string, string> clTLVData = Common.processTLVUnencrypted(bTags, true);

                                                            if (clTLVData != null)
                                                            {
                                                                clTLVData.TryGetValue("DF30", out dfee01);
                                                                if (dfee01 != null && !dfee01.Equals("00"))
                                                                {
                                                                    cData.isCTLS = 2;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // handled is set for the four result values, whichever
                                        // layout ran.
                                        handled = true;
                                        break;
                                }
                            }

                            if (!handled)
                            {
                                // Error layout: the return code is 0xD00 plus the result byte, or
                                // 0 for result 0. With more than 3 payload bytes, the first four
                                // are an error code, SW1, SW2 and the RF state. With more than 4,
                                // pLen - 4 bytes of TLV follow.
                                res = (RETURN_CODE)(0xD00 + pEMVRes);
                                if (pEMVRes == 0x00)
                                {
                                    res = 0x0;
                                }

                                if (pLen > 3)
                                {
                                    cData.msr_errorCode = resData[pLoc++];
                                    cData.SW1 = resData[pLoc++];
                                    cData.SW2 = resData[pLoc++];
                                    cData.emv_rfStateCode = resData[pLoc++];
                                }

                                if (pLen > 4)
                                {
                                    byte[] emvTLV = Common.subBytes(resData, pLoc, pLen - 4);

                                    if (IDT_Device.allowEncrypt)
                                    {
                                        for (int i = 0; i < emvTLV.Length; i++)
                                        {
                                            emvTLV[i] = (byte)(emvTLV[i] ^ 0x55);
                                        }
                                    }

                                    Common.processTLVStream(emvTLV, ref cData, true);

                                    if (emvTLV != null && IDT_Device.clearArrays)
                                    {
                                        Array.Clear(emvTLV, 0, emvTLV.Length);
                                    }

                                    Dictionary<string, string> eTagsLevel2 = null;
                                    if (cData != null && cData.emv_unencryptedTags != null)
                                    {
                                        byte[] tlvData = new byte[cData.emv_unencryptedTags.Length];
                                        Array.Copy(cData.emv_unencryptedTags, tlvData, tlvData.Length);

                                        if (IDT_Device.allowEncrypt)
                                        {
                                            for (int i = 0; i < tlvData.Length; i++)
                                            {
                                                tlvData[i] = (byte)(tlvData[i] ^ 0x55);
                                            }
                                        }
                                        eTagsLevel2 = Common.processTLVUnencrypted(tlvData, true);
                                    }

                                    if (eTagsLevel2 != null)
                                    {
                                        string dfee01 = "";
                                        eTagsLevel2.TryGetValue("FFEE01", out dfee01);
                                        if (dfee01 != null)
                                        {
                                            byte[] bTags = Common.getByteArray(dfee01);

                                            if (IDT_Device.allowEncrypt)
                                            {
                                                for (int i = 0; i < bTags.Length; i++)
                                                {
                                                    bTags[i] = (byte)(bTags[i] ^ 0x55);
                                                }
                                            }
                                            Dictionary<string, string> clTLVData = Common.processTLVUnencrypted(bTags, true);

                                            if (clTLVData != null)
                                            {
                                                clTLVData.TryGetValue("DF30", out dfee01);
                                                if (dfee01 != null && !dfee01.Equals("00"))
                                                {
                                                    cData.isCTLS = 2;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Shared completion for every frame no branch returned from, including unmatched ones.
            // SDK status is reset, the unencrypted tags are checked for DFEE23 and DFEE26 as in
            // the encrypted-TLV branch, one completion callback goes out with res, and the data is
            // wiped.
            IDT_Device.resetSDKStatus();

            if (cData != null && cData.emv_unencryptedTags != null && cData.emv_unencryptedTags.Length > 0)
            {
                byte[] tlvData = new byte[cData.emv_unencryptedTags.Length];
                Array.Copy(cData.emv_unencryptedTags, tlvData, tlvData.Length);

                if (IDT_Device.allowEncrypt)
                {
                    for (int i = 0; i < tlvData.Length; i++)
                    {
                        tlvData[i] = (byte)(tlvData[i] ^ 0x55);
                    }
                }
                Dictionary<string, string> eTagsLevel2 = Common.processTLVUnencrypted(tlvData, true);

                if (eTagsLevel2 != null)
                {
                    //Enhanced Encryption
                    string val = "";
                    eTagsLevel2.TryGetValue("DFEE23", out val);
                    //ProcessEnhancedEncryption
                    if (val != null && val.Length > 6)
                    {
                        //This is already deobfuscated.
                        byte[] bTemp = Common.getByteArray(val);
                        // As elsewhere, the first and last 3 bytes of the DFEE23 value are cut off
                        // before enhanced parsing.
                        byte[] nOP = new byte[bTemp.Length - 6];
                        Array.Copy(bTemp, 3, nOP, 0, nOP.Length);
                        Array.Clear(bTemp, 0, bTemp.Length);

                        if (IDT_Device.allowEncrypt)
                        {
                            for (int i = 0; i < nOP.Length; i++)
                            {
                                nOP[i] = (byte)(nOP[i] ^ 0x55);
                            }
                        }
                        Common.parserEnhancedEncryptionMSRFormat(cData, nOP, true);
                    }

                    //Encryption Status
                    string overWriteData = "";
                    // DFEE26 sets attributeByte and the key type when present. Otherwise the
                    // attribute left by an earlier step or frame is applied with key type 0.
                    eTagsLevel2.TryGetValue("DFEE26", out overWriteData);
                    byte keyType = 0x00;
                    if (overWriteData != null && overWriteData.Length > 0)
                    {
                        byte[] tempBytes = Common.getByteArray(overWriteData);
                        attributeByte = tempBytes[0];

                        if (tempBytes.Length > 1)
                        {
                            keyType = tempBytes[1];
                        }
                    }

                    IDTTransactionData.setTransactionAttributes(attributeByte, ref cData, keyType);
                }
            }
            // Sent even when cData is still empty, so an unrecognised frame is reported as a
            // completion with default fields. _bypassCompletion is not checked here.
            IDT_Device.sendCallback(DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED, null, cData, null, res);

            if (cData != null)
            {
                if (cData.msr_encTrack1 != null && IDT_Device.clearArrays)
                {
                    Array.Clear(cData.msr_encTrack1, 0, cData.msr_encTrack1.Length);
                }
                if (cData.msr_encTrack2 != null && IDT_Device.clearArrays)
                {
                    Array.Clear(cData.msr_encTrack2, 0, cData.msr_encTrack2.Length);
                }
                if (cData.msr_encTrack3 != null && IDT_Device.clearArrays)
                {
                    Array.Clear(cData.msr_encTrack3, 0, cData.msr_encTrack3.Length);
                }
                if (cData.emv_encryptedTags != null && IDT_Device.clearArrays)
                {
                    Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                }
                if (cData.emv_maskedTags != null && IDT_Device.clearArrays)
                {
                    Array.Clear(cData.emv_maskedTags, 0, cData.emv_maskedTags.Length);
                }
                if (cData.emv_unencryptedTags != null && IDT_Device.clearArrays)
                {
                    Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                }

                if (cData.msr_track1 != null)
                {
                    cData.msr_track1 = "";
                }
                if (cData.msr_track2 != null)
                {
                    cData.msr_track2 = "";
                }
                if (cData.msr_track3 != null)
                {
                    cData.msr_track3 = "";
                }
            }

            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_USB)
            {
                IDT_Device.cancelSP();
            }

            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && sender == IDT_DEVICE_Types.IDT_DEVICE_IDTECH_VP3300_USB && (object)Profile.KioskIIIComm != null)
            {
                IDT_Device.cancelKIII();
            }

            // The swipe and EMV flags are reset after the callback. This path leaves pinpadEvent
            // and _bypassCompletion as they were.
            IDT_Device.resetSDKStatus();
            IDT_Device.cardSwiped = false;
            IDT_Device.emvEvent = false;
        }

        /// <summary>
        /// Rewrites a transaction's tags into a fixed output set. If the emvTerminate flag on
        /// IDTechComm is set, all tag arrays are dropped and the flag is cleared. Otherwise masked
        /// tags are always dropped and swipe events are left alone. Success events have their
        /// unencrypted and encrypted tags decoded, then replaced by a new unencrypted set built tag
        /// by tag. Events of other kinds keep their unencrypted and encrypted tags.
        /// </summary>
        private static void checkTTK(ref IDTTransactionData cData)
        {
            if (cData == null)
            {
                return;
            }

            if (IDTechComm.emvTerminate)
            {
                IDTechComm.emvTerminate = false;
                cData.emv_unencryptedTags = null;
                cData.emv_encryptedTags = null;
                cData.emv_maskedTags = null;
                return;
            }

            cData.emv_maskedTags = null;
            if (cData.Event == EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_DATA_SWIPED)
            {
                return;
            }

            if (cData.Event == EVENT_TRANSACTION_DATA_Types.IDTECH_EVENT_TRANSACTION_SUCCESS)
            {
                bool overwrite = false;
                Dictionary<string, string> eTags = new Dictionary<string, string>();
                Dictionary<string, string> eTags1 = new Dictionary<string, string>();
                Dictionary<string, string> eOutTags = new Dictionary<string, string>();
                string val = "";

                // Both tag blobs are re-XORed before decoding, as for every
                // Common.processTLVUnencrypted call here. The encrypted blob is zeroed and dropped
                // once decoded.
                if (cData.emv_unencryptedTags != null)
                {
                    byte[] tlvData = new byte[cData.emv_unencryptedTags.Length];
                    Array.Copy(cData.emv_unencryptedTags, tlvData, tlvData.Length);

                    if (IDT_Device.allowEncrypt)
                    {
                        for (int i = 0; i < tlvData.Length; i++)
                        {
                            tlvData[i] = (byte)(tlvData[i] ^ 0x55);
                        }
                    }
                    eTags = Common.processTLVUnencrypted(tlvData, true);
                    Array.Clear(tlvData, 0, tlvData.Length);
                }

                if (cData.emv_encryptedTags != null)
                {
                    byte[] tlvData = new byte[cData.emv_encryptedTags.Length];
                    Array.Copy(cData.emv_encryptedTags, tlvData, tlvData.Length);

                    if (IDT_Device.allowEncrypt)
                    {
                        for (int i = 0; i < tlvData.Length; i++)
                        {
                            tlvData[i] = (byte)(tlvData[i] ^ 0x55);
                        }
                    }
                    eTags1 = Common.processTLVUnencrypted(tlvData, true);
                    Array.Clear(tlvData, 0, tlvData.Length);
                    Array.Clear(cData.emv_encryptedTags, 0, cData.emv_encryptedTags.Length);
                    cData.emv_encryptedTags = null;
                }

                //Encryption Status
                eTags.TryGetValue("DFEE26", out val);
                // DFEE26 from the unencrypted tags supplies the attribute byte and an optional key
                // type. If it is absent, the static attributeByte keeps whatever was last
                // assigned.
                byte keyType = 0x00;
                if (val != null && val.Length > 0)
                {
                    byte[] data = Common.getByteArray(val);
                    attributeByte = data[0];

                    if (data.Length > 1)
                    {
                        keyType = data[1];
                    }
                }

                IDTTransactionData.setTransactionAttributes(attributeByte, ref cData, keyType);

                // Chip fallback keeps DF4A and DF4C when non-empty, plus DF4B and a firmware
                // version. iccPresent is set to 2 here, but the common tail below sets it to 1.
                if (cData.emv_resultCode == EMV_RESULT_CODE.IDTECH_EMV_CHIP_FALLBACK)
                {
                    cData.iccPresent = 0x02;
                    if (eTags.TryGetValue("DF4A", out val))
                    {
                        if (val != null && val.Length > 0)
                        {
                            eOutTags.Add("DF4A", val);
                        }
                    }
                    if (eTags.TryGetValue("DF4C", out val))
                    {
                        if (val != null && val.Length > 0)
                        {
                            eOutTags.Add("DF4C", val);
                        }
                    }

                    if (eTags.TryGetValue("DF4B", out val))
                    {
                        eOutTags.Add("DF4B", val);
                    }

                    // Firmware
                    if (eTags.TryGetValue("DF34", out val))
                    {
                        // A DF34 shorter than 5 hex characters is replaced by the firmware version
                        // read from the device, hex-encoded. If that read returns nothing, DF34 is
                        // left out.
                        if (val.Length < 5)
                        {
                            string ver = "";
                            IDT_Device.sharedController.device_getFirmwareVersion(ref ver);

                            if (ver != null && ver.Length > 0)
                            {
                                eOutTags.Add("DF34", Common.stringToHexString(ver));
                            }
                        }
                        else
                        {
                            eOutTags.Add("DF34", val);
                        }
                    }
                    else
                    {
                        string ver = "";
                        IDT_Device.sharedController.device_getFirmwareVersion(ref ver);

                        if (ver != null && ver.Length > 0)
                        {
                            eOutTags.Add("DF34", Common.stringToHexString(ver));
                        }
                    }
                }
                else
                {
                    // Other success results: each listed tag is emitted in this order, with an
                    // empty value when the source lacks it. Tag 57 comes from the encrypted set
                    // and all the others from the unencrypted set. Dictionary.Add throws on a
                    // repeated key, so each tag may be added only once.
                    if (eTags1.TryGetValue("57", out val))
                    {
                        eOutTags.Add("57", val);
                    }
                    else
                    {
                        eOutTags.Add("57", "");
                    }

                    // Report Unencrypted Tags
                    if (eTags.TryGetValue("DF4A", out val))
                    {
                        eOutTags.Add("DF4A", val);
                    }
                    else
                    {
                        eOutTags.Add("DF4A", "");
                    }

                    if (eTags.TryGetValue("DF4C", out val))
                    {
                        // A DF4C value containing "cccc" is rewritten character by character: each
                        // 'c' becomes "2a", and each other character becomes "3" followed by that
                        // character. "12cccc" becomes "3132" followed by "2a2a2a2a".
                        if (val.Contains("cccc"))
                        {
                            StringBuilder sb = new StringBuilder();
                            foreach (char c in val)
                            {
                                if (c == 'c')
                                {
                                    sb.Append("2a");
                                }
                                else
                                {
                                    sb.Append("3");
                                    sb.Append(c);
                                }
                            }
                            eOutTags.Add("DF4C", sb.ToString());
                        }
                        else {
                            eOutTags.Add("DF4C", val);
                        }
                    }
                    else
                    {
                        eOutTags.Add("DF4C", "");
                    }

                    if (eTags.TryGetValue("84", out val))
                    {
                        eOutTags.Add("84", val);
                    }
                    else
                    {
                        eOutTags.Add("84", "");
                    }

                    if (eTags.TryGetValue("9F39", out val))
                    {
                        // A 9F39 starting with '0' becomes "0510". Any other value becomes "9010"
                        // and sets overwrite, which later forces DF4B into the output. Without
                        // 9F39, a declined result still gets "9010"; otherwise the tag is left
                        // out.
                        if (val.StartsWith("0"))
                        {
                            eOutTags.Add("9F39", "0510");
                        }
                        else
                        {
                            eOutTags.Add("9F39", "9010");
                            overwrite = true;
                        }
                    }
                    else if (cData.emv_resultCode == EMV_RESULT_CODE.IDTECH_EMV_DECLINED)
                    {
                        eOutTags.Add("9F39", "9010");
                    }

                    if (eTags.TryGetValue("5F34", out val))
                    {
                        eOutTags.Add("5F34", val);
                    }
                    else
                    {
                        eOutTags.Add("5F34", "");
                    }

                    if (eTags.TryGetValue("9F27", out val))
                    {
                        eOutTags.Add("9F27", val);
                    }
                    else
                    {
                        eOutTags.Add("9F27", "");
                    }

                    if (eTags.TryGetValue("9F02", out val))
                    {
                        eOutTags.Add("9F02", val);
                    }
                    else
                    {
                        eOutTags.Add("9F02", "");
                    }

                    if (eTags.TryGetValue("9F03", out val))
                    {
                        eOutTags.Add("9F03", val);
                    }
                    else
                    {
                        eOutTags.Add("9F03", "");
                    }

                    if (eTags.TryGetValue("9F34", out val))
                    {
                        eOutTags.Add("9F34", val);
                    }
                    else
                    {
                        eOutTags.Add("9F34", "");
                    }

                    if (eTags.TryGetValue("9F35", out val))
                    {
                        eOutTags.Add("9F35", val);
                    }
                    else
                    {
                        eOutTags.Add("9F35", "");
                    }

                    if (eTags.TryGetValue("9F1E", out val))
                    {
                        eOutTags.Add("9F1E", val);
                    }
                    else
                    {
                        eOutTags.Add("9F1E", "");
                    }

                    // 9F53 is written with the fixed value "52" whatever the input. DF4D and 9F15
                    // further down are also fixed.
                    eOutTags.Add("9F53", "52");

                    if (eTags.TryGetValue("9F09", out val))
                    {
                        eOutTags.Add("9F09", val);
                    }
                    else
                    {
                        eOutTags.Add("9F09", "");
                    }

                    if (eTags.TryGetValue("9F41", out val))
                    {
                        eOutTags.Add("9F41", val);
                    }
                    else
                    {
                        eOutTags.Add("9F41", "");
                    }

                    eOutTags.Add("DF4D", "0500005000");

                    if (eTags.TryGetValue("9F26", out val))
                    {
                        eOutTags.Add("9F26", val);
                    }
                    else
                    {
                        eOutTags.Add("9F26", "");
                    }

                    if (eTags.TryGetValue("9F10", out val))
                    {
                        eOutTags.Add("9F10", val);
                    }
                    else
                    {
                        eOutTags.Add("9F10", "");
                    }

                    if (eTags.TryGetValue("82", out val))
                    {
                        eOutTags.Add("82", val);
                    }
                    else
                    {
                        eOutTags.Add("82", "");
                    }

                    if (eTags.TryGetValue("9F36", out val))
                    {
                        eOutTags.Add("9F36", val);
                    }
                    else
                    {
                        eOutTags.Add("9F36", "");
                    }

                    if (eTags.TryGetValue("9F37", out val))
                    {
                        eOutTags.Add("9F37", val);
                    }
                    else
                    {
                        eOutTags.Add("9F37", "");
                    }

                    if (eTags.TryGetValue("95", out val))
                    {
                        eOutTags.Add("95", val);
                    }
                    else
                    {
                        eOutTags.Add("95", "");
                    }

                    if (eTags.TryGetValue("9A", out val))
                    {
                        eOutTags.Add("9A", val);
                    }
                    else
                    {
                        eOutTags.Add("9A", "");
                    }

                    if (eTags.TryGetValue("9C", out val))
                    {
                        eOutTags.Add("9C", val);
                    }
                    else
                    {
                        eOutTags.Add("9C", "");
                    }

                    if (eTags.TryGetValue("9F33", out val))
                    {
                        eOutTags.Add("9F33", val);
                    }
                    else
                    {
                        eOutTags.Add("9F33", "");
                    }

                    eOutTags.Add("9F15", "0000");

                    if (eTags.TryGetValue("DF21", out val))
                    {
                        eOutTags.Add("DF21", val);
                    }
                    else
                    {
                        eOutTags.Add("DF21", "");
                    }

                    // DF4F is "03" for a declined result. Otherwise it takes the source value,
                    // with an empty or missing value turned into "00".
                    if (cData.emv_resultCode == EMV_RESULT_CODE.IDTECH_EMV_DECLINED)
                    {
                        eOutTags.Add("DF4F", "03");
                    }
                    else
                    {
                        if (eTags.TryGetValue("DF4F", out val))
                        {
                            if (val.Length == 0)
                            {
                                val = "00";
                            }

                            eOutTags.Add("DF4F", val);
                        }
                        else
                        {
                            val = "00";
                            eOutTags.Add("DF4F", val);
                        }
                    }

                    if (eTags.TryGetValue("9F07", out val))
                    {
                        eOutTags.Add("9F07", val);
                    }
                    else
                    {
                        eOutTags.Add("9F07", "");
                    }

                    if (eTags.TryGetValue("5F25", out val))
                    {
                        eOutTags.Add("5F25", val);
                    }
                    else
                    {
                        eOutTags.Add("5F25", "");
                    }

                    if (eTags.TryGetValue("5F24", out val))
                    {
                        eOutTags.Add("5F24", val);
                    }
                    else
                    {
                        eOutTags.Add("5F24", "");
                    }

                    if (eTags.TryGetValue("5F28", out val))
                    {
                        eOutTags.Add("5F28", val);
                    }
                    else
                    {
                        eOutTags.Add("5F28", "");
                    }

                    // DF4B is included only when 9F39 did not start with '0', or the result is
                    // declined or chip fallback.
                    if (overwrite || cData.emv_resultCode == EMV_RESULT_CODE.IDTECH_EMV_DECLINED || cData.emv_resultCode == EMV_RESULT_CODE.IDTECH_EMV_CHIP_FALLBACK)
                    {
                        if (eTags.TryGetValue("DF4B", out val))
                        {
                            eOutTags.Add("DF4B", val);
                        }
                        else
                        {
                            eOutTags.Add("DF4B", "");
                        }
                    }

                    // Firmware
                    if (eTags.TryGetValue("DF34", out val))
                    {
                        // Same firmware rule as in the chip-fallback branch.
                        if (val.Length < 5)
                        {
                            string ver = "";
                            IDT_Device.sharedController.device_getFirmwareVersion(ref ver);

                            if (ver != null && ver.Length > 0)
                            {
                                eOutTags.Add("DF34", Common.stringToHexString(ver));
                            }
                        }
                        else
                        {
                            eOutTags.Add("DF34", val);
                        }
                    }
                    else
                    {
                        string ver = "";
                        IDT_Device.sharedController.device_getFirmwareVersion(ref ver);

                        if (ver != null && ver.Length > 0)
                        {
                            eOutTags.Add("DF34", Common.stringToHexString(ver));
                        }
                    }
                }

                // Common tail for success events: the contactless flag, chip flag and TDES are set
                // for every rebuilt result, the encrypted tags are dropped, and the old
                // unencrypted tags are zeroed before the new set replaces them.
                cData.isCTLS = 2;
                cData.iccPresent = 1;
                cData.captureEncryptType = CAPTURE_ENCRYPT_TYPE.IDT_TDES_ENCRYPT;

                cData.emv_encryptedTags = null;
                if (cData.emv_unencryptedTags != null)
                {
                    Array.Clear(cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                }
                // The new set is encoded by Common.encodeTagsNoSort, and the working dictionaries
                // are then emptied.
                cData.emv_unencryptedTags = Common.encodeTagsNoSort(eOutTags);
                eOutTags.Clear();
                eTags.Clear();
                eTags1.Clear();
            }
        }

    }
}
