// RALRINORUtility.XML (the VP3300 and L100 device code make one) is the webservice XML parser that PKIWeb.XML holds.
namespace RALRINORUtility
{
    /// <summary>
    /// Adds no members; all parsing behaviour comes from PKIWeb.XML.
    /// </summary>
    public class XML : PKIWeb.XML { }
}
