using System;

namespace PKIWeb {
    class AssemblyInfoAttribute : System.Attribute {
        public AssemblyInfoAttribute(string str) {

        }
    }
}
