namespace RALRINORUtility
{
    // The XML helper that the device engines' RKI code creates (017 VP3300_device.cs:445, 004 18-L100 IDTech_device.cs:398).
    // Neither uses a member of it, so it has none.
    public class XML
    {
    }
}
