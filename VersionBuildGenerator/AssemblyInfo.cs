using System;

namespace VersionBuildGenerator
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) : base()
        {
        }
    }
}
