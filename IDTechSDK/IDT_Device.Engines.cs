namespace IDTechSDK
{
    // IDT_Device statics that the engines call and the core's IDT_Device.cs does not hold.
    public partial class IDT_Device
    {
        // The Spectrum Pro GUID/version replies (L100 device_setUID, device_getVersions). SpectrumInfo and SpectrumInfoExt have no
        // member that any file reads, so the reply leaves nothing in them; the caller gets a fresh object.
        public static void processSpectrumGUID(byte[] data, ref SpectrumInfo info)
        {
            if (info == null)
                info = new SpectrumInfo();
        }

        public static void processSpectrum(byte[] data, ref SpectrumInfoExt info)
        {
            if (info == null)
                info = new SpectrumInfoExt();
        }

        /// <summary>Whether reader data can be decoded as card data (IDTech_parse): there has to be some.</summary>
        public static bool IsEligible(byte[] data)
        {
            return data != null && data.Length > 0;
        }
    }
}
