// Constants that RALRINORUtility's CommandHelper and StringHelper read. No value is shown in the code:
// FMEP_SERIALNO goes through StringHelper.Formatx2, which reads it as hex and writes two hex digits;
// the message text is chosen to say what HexToByte refuses.
namespace RALRINORUtility
{
    public static class Constants
    {
        public const string FMEP_SERIALNO = "0";
    }

    public static class ErrorMessage
    {
        /// <summary>
        /// HexToByte throws this when its input is empty or longer than two characters.
        /// </summary>
        public const string ONLY_HEXDIGITS_ARE_ALLOWED = "Only hex digits are allowed.";
    }
}
