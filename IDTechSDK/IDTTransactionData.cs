namespace IDTechSDK
{
    // Card data of one transaction (swipe, EMV, PIN), filled by the parsers and handed to the callbacks.
    public class IDTTransactionData
    {
        public EVENT_TRANSACTION_DATA_Types Event;
        public EVENT_NOTIFICATION_Types Notification;
        public CAPTURE_ENCRYPT_TYPE captureEncryptType;
        public CAPTURE_CARD_TYPE captureCardType;
        public CTLS_APPLICATION ctlsApplication;
        public string device_RSN;
        public int iccPresent;
        public int isCTLS;
        public byte SW1, SW2;
        public byte[] mac, macKSN;

        public byte[] msr_rawData;
        public CAPTURE_ENCODE_TYPE msr_cardType;
        public string msr_track1, msr_track2, msr_track3;
        public int msr_track1Length, msr_track2Length, msr_track3Length;
        public byte[] msr_encTrack1, msr_encTrack2, msr_encTrack3;
        public byte[] msr_hashTrack1, msr_hashTrack2, msr_hashTrack3;
        public byte[] msr_KSN, msr_sessionID;
        public byte msr_errorCode, msr_captureEncodeStatus;

        public EMV_RESULT_CODE emv_resultCode;
        public byte[] emv_unencryptedTags, emv_encryptedTags, emv_maskedTags;
        public byte[] emv_clearingRecord, emv_encipheredOnlinePIN;
        public bool emv_hasAdvise, emv_hasReversal;
        public EXTENDED_STATUS_CODES emv_ESC;
        public RF_STATE emv_RF_State;
        public byte emv_rfStateCode;
        public CEMV_APP_ERROR_FN emv_appErrorFn;
        public CEMV_APP_ERROR_STATE emv_appErrorState;
        public TRANS_ERROR_CODE emv_transaction_Error_Code;

        public string pin_KSN, pin_pinblock, pin_KeyEntry;

        public byte[] captured_PAN, captured_Expiry, captured_CSC, captured_KSN, captured_MACKSN, captured_MACValue, captured_InitialVector;
        public string captured_firstPANDigits, captured_lastPANDigits;
        public bool captured_SHA256;

        // attribute = the card data's encryption status byte (MSR format byte / tag DFEE26[0]):
        // bit 1 set = TDES, clear = DUKPT, as the parsers read it (parse.cs parserUniPayEncryptionMSRFormat)
        public static void setTransactionAttributes(byte attribute, ref IDTTransactionData data, int keyType)
        {
            data.captureEncryptType = (attribute & 0x02) == 0x02 ? CAPTURE_ENCRYPT_TYPE.IDT_TDES_ENCRYPT : CAPTURE_ENCRYPT_TYPE.IDT_DUKPT_ENCRYPT;
        }
    }

    // an LCD screen object as the reader reports it
    public class lcdItem
    {
        public string screenName, objectName;
        public ushort screenID, objectID, topLeftX, topLeftY, bottomRightX, bottomRightY;
    }

    public class SpectrumInfo
    {
    }

    public class SpectrumInfoExt
    {
    }
}
