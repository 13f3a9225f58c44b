namespace VP3300_msr
{
    // The instance-table keys that classDict uses; the same keys as the VP3300 device engine's classDict (VP3300_device/IDTech_device.cs).
    partial class IDTech_msr
    {
        /// <summary>
        /// Key shared by every caller while IDT_Device.singleClassInstance is set.
        /// </summary>
        private const string SINGLE_DEVICE_INSTANCE = "singleClassInstance";
        private const string DEFAULT_USBHID = "USB";
    }
}
