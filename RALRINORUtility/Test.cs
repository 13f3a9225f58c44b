/*
 * Holds labels for reader operations and a startRALRINOR method that creates a CommandHelper,
 * discards it, and returns fixed text.
 */
namespace RALRINORUtility
{
    public class Test
    {
        private const string cmdGETUID = "Get device UID";
        private const string cmdGETNONCE = "Get nonce";
        private const string cmdGETCERTS = "Get certficates";
        private const string cmdGETSIGNKEYS = "Get sign keys";
        private const string cmdGETSENDCERT = "Send certificates to reader";
        public Test()
        {
        }
        public string startRALRINOR()
        {
            new CommandHelper();
            string test = "START 2016";
            return test;
        }
    }


}
