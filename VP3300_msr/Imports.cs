/*
 * Declares an attribute taking one string, which its constructor discards.
 */
using System;

namespace VP3300_msr
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
