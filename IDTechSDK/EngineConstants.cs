// Constant holders that the device engines read from the SDK core.
// Where each value comes from (the engine files name these constants but never give their values):
//   GRSI_CONSTants: SERVICE_CODE_MSR/CMD_SWIPE/CMD_SWIPECANCEL and SERVICE_CODE_DEVICE/CMD_getExternalMacWhiteList are the
//     literal bytes of the NEO2 twin (NEO2_msr/msr.cs: grsiP2Command(0x6C,0x02), (0x6C,0x03), (0x70,0x02)); CMD_setDevicePolling is the
//     poll-mode sub-command of IDTech_device.TerminalSettings.cs device_setPollMode (0x45). SERVICE_CODE_SYSTEM, CMD_CPQ_TOOLS_USBMODE and FIELD1_ERROR are picked.
//   ERROR_CODEs.SUCCESS_NO_ERROR and StatusCodes.Success: 0, the IDG "OK" status that every engine tests for (status != 0 -> getIDGError).
//   StatusCodes.Data_Not_Available, TLVTags.KDynamicPollingMode, Constants.RP_CAT, CARD_ACTION, Commander and Commands: picked
//     (no file shows them); the command groups (Commander D0/03/02, Commands F2) collide with no command byte pair the engines send.
//   Commander tag names: AID 9F06, Amount 9F02, Amount_Other 9F03, Transaction_Type 9C are the EMV tags the VP3300/NEO2 emv twins merge
//     for the same inputs; Tag is the key under which Common.processTLVByFFE4 gives each FFE4 group's tags.
//     Status FFE6, CLOS FFE2, Length FFE5 (tags inside a group) are picked.
//   Constants.MIN_COMMAND_LEN: 7, the shortest frame the twin engines accept from grsiP2Command (ctls: "cmd.Length < 7").
//   CommonCore: the resend pause (500 ms) and packet timeout (1500 ms) of the VP3300 twin updateFirmwareIDG (IDTech_device.FirmwareIDG.cs).
//   TLV_Type.IDTECH_TYPE_CARDNOTIFICATION: the card-notification command of the L100 twin (L100_device/IDTech_device.cs device_cardNotification, "20 23 ...").
//   IDT_CONNECTION_Types / DEVICE_CONNECTION_Types: names for DEVICE_INTERFACE_Types values (the code compares them with getConnectionType()).
namespace IDTechSDK
{
    public static class GRSI_CONSTants
    {
        public const byte SERVICE_CODE_MSR = 0x6C, CMD_SWIPE = 0x02, CMD_SWIPECANCEL = 0x03;
        /// <summary>
        /// SERVICE_CODE_DEVICE/CMD_getExternalMacWhiteList and SERVICE_CODE_MSR/CMD_SWIPE share
        /// 0x02, so a command is identified by the service-code and command pair, never by the
        /// command byte alone.
        /// </summary>
        public const byte SERVICE_CODE_DEVICE = 0x70, CMD_getExternalMacWhiteList = 0x02, CMD_setDevicePolling = 0x45;
        public const byte SERVICE_CODE_SYSTEM = 0x77, CMD_CPQ_TOOLS_USBMODE = 0x10;
        public const byte FIELD1_ERROR = 0x01;
    }

    /// <summary>
    /// Both enums are byte-based, so a raw status byte from a response casts straight to either
    /// one.
    /// </summary>
    public enum ERROR_CODEs : byte { SUCCESS_NO_ERROR = 0x00 }

    public enum StatusCodes : byte { Success = 0x00, Data_Not_Available = 0x0D }

    /// <summary>What the reader did with the card; sent as the one data byte of the msr engines' callback.</summary>
    public enum CARD_ACTION : byte { Footer = 0x00, CARD_ACTION_MSR_SWIPE = 0x01 }

    public static class TLVTags
    {
        public const string KDynamicPollingMode = "DFEE7E";
    }

    public static class TLV_Type
    {
        public const string IDTECH_TYPE_CARDNOTIFICATION = "20 23 00 00 00 00 00 03";
    }

    public static class CommonCore
    {
        public const int _FIRMWARE_RESEND_DELAY = 500, _FIRMWARE_RESEND_TIMEOUT = 1500;
    }

    public static partial class Constants
    {
        public const byte RP_CAT = 0x18;
        public const int MIN_COMMAND_LEN = 7;
    }

    public static class IDT_CONNECTION_Types
    {
        /// <summary>
        /// IP and DEVICE_CONNECTION_Types.LAN are the same ETHERNET value, so testing
        /// getConnectionType() against either gives the same result.
        /// </summary>
        public const DEVICE_INTERFACE_Types IP = DEVICE_INTERFACE_Types.ETHERNET;
    }

    public static class DEVICE_CONNECTION_Types
    {
        public const DEVICE_INTERFACE_Types LAN = DEVICE_INTERFACE_Types.ETHERNET, USB_HID = DEVICE_INTERFACE_Types.USB_HID;
    }

    /// <summary>Group and sub-command bytes and tag names of the VP3300 contactless engine (VP3300_ctls/IDTech_ctls.cs).</summary>
    public static class Commander
    {
        /// <summary>
        /// Sub-command bytes repeat across groups (0x02 is Set_Configuration under D0 and
        /// Get_Terminal_Data under 03), so a sub-command only has meaning together with its group
        /// byte.
        /// </summary>
        public const byte CTLS_Cardholder_Interaction = 0x02, Activate_Transaction = 0x01;
        public const byte CTLS_Configuration = 0xD0;
        public const byte Set_Configuration = 0x02, Get_Application_Data = 0x03, Remove_Application_Data = 0x04, Data_Parameters = 0x05;
        public const byte Set_CAPK = 0x10, Get_CAPK = 0x11, Remove_CAPK = 0x12, Get_CAPK_List_RID = 0x13;
        public const byte CTLS_General_Control = 0x03;
        public const byte Get_Terminal_Data = 0x02, Get_Configuration_Group = 0x06, Set_Terminal_Data = 0x10, Set_Configuration_Group = 0x13,
            Remove_Configuration_Group = 0x15, Set_Configuration_Default = 0x19;
        public const string AID = "9F06", Amount = "9F02", Amount_Other = "9F03", Transaction_Type = "9C";
        /// <summary>
        /// This line compiles only while Common.AIDstring is a const string, because a const can
        /// only be built from other constants.
        /// </summary>
        public const string Tag = Common.AIDstring, Status = "FFE6", CLOS = "FFE2", Length = "FFE5";
    }

    /// <summary>Command and sub-command of the NEO2 LCD engine's commands (NEO2_lcd/IDTech_lcd.cs), group F2.</summary>
    public static class Commands
    {
        /// <summary>
        /// readonly fixes only the reference, so these arrays are shared instances. A caller has to
        /// copy one before changing it, or every later command built from it would carry the
        /// change.
        /// </summary>
        public static readonly byte[] CMD_LCD_LINE1 = { 0xF2, 0x01 }, CMD_LCD_LINE2 = { 0xF2, 0x02 }, CMD_LCD_CLEAR_DISPLAY = { 0xF2, 0x03 },
            CMD_LCD_SET_BACKLIGHT = { 0xF2, 0x04 },
            CMD_LCD_CREATE_SCREEN = { 0xF2, 0x10 }, CMD_LCD_DESTROY_SCREEN = { 0xF2, 0x11 }, CMD_LCD_SHOW_SCREEN = { 0xF2, 0x12 },
            CMD_LCD_CLONE_SCREEN = { 0xF2, 0x13 }, CMD_LCD_GET_ACTIVE_SCREEN = { 0xF2, 0x14 }, CMD_LCD_GET_ALL_SCREENS = { 0xF2, 0x15 },
            CMD_LCD_ADD_ITEM = { 0xF2, 0x20 }, CMD_LCD_REMOVE_ITEM = { 0xF2, 0x21 }, CMD_LCD_UPDATE_LABEL = { 0xF2, 0x22 },
            CMD_LCD_UPDATE_COLOR = { 0xF2, 0x23 }, CMD_LCD_UPDATE_POSITION = { 0xF2, 0x24 }, CMD_LCD_GET_ALL_OBJECTS = { 0xF2, 0x25 },
            CMD_LCD_GET_BUTTON_EVENT = { 0xF2, 0x26 },
            CMD_LCD_QUERY_SCREEN_NAME = { 0xF2, 0x30 }, CMD_LCD_QUERY_SCREEN_ID = { 0xF2, 0x31 }, CMD_LCD_QUERY_OBJECT_NAME = { 0xF2, 0x32 },
            CMD_LCD_QUERY_OBJECT_ID = { 0xF2, 0x33 },
            CMD_LCD_STORE_SCREEN_INFO = { 0xF2, 0x40 }, CMD_LCD_LOAD_SCREEN_INFO = { 0xF2, 0x41 }, CMD_LCD_CLEAR_SCREEN_INFO = { 0xF2, 0x42 };
    }
}
