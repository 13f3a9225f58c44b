/*
 * Holds a device's capability flags for reader interfaces and EMV level 2 support, plus flags for
 * emulated display, MSR and PIN devices.
 */
namespace IDTechSDK
{
    class DeviceProfile
    {
        public bool supportMSR;
        public bool supportPIN;
        public bool supportICC;
        public bool supportCTL;
        public bool supportICCEMVL2;
        public bool supportCTLSEMVL2;

        public bool needVirtualDeviceLCD;
        public bool needVirtualDeviceMSR;
        public bool needVirtualDevicePIN;

        /// <summary>
        /// Clears all nine flags, returning an already-used profile to the same all-false state a
        /// new instance starts in.
        /// </summary>
        public void defaultSet()
        {
            supportMSR = false;
            supportPIN = false;
            supportICC = false;
            supportCTL = false;
            supportICCEMVL2 = false;
            supportCTLSEMVL2 = false;
            needVirtualDeviceLCD = false;
            needVirtualDeviceMSR = false;
            needVirtualDevicePIN = false;
        }
    }
}
