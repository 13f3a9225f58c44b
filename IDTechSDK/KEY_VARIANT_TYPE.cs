/*
 * Enumerates key variant types as explicit byte-sized numeric codes.
 */
namespace IDTechSDK
{
    public enum KEY_VARIANT_TYPE
    {
        /// <summary>
        /// Zero is also any unassigned enum's default value.
        /// </summary>
        KEY_VARIANT_TYPE_UNKNOWN = 0x00,
        KEY_VARIANT_TYPE_DATA    = 0x01,
        KEY_VARIANT_TYPE_PIN     = 0x02
    };
}
