/*
 * Declares an attribute usable only on assemblies; its string constructor argument is discarded.
 */
using System;
using System.Net.NetworkInformation;

namespace NEO2_msr
{
    [AttributeUsage(AttributeTargets.Assembly)]
    class AssemblyInfoAttribute : Attribute { public AssemblyInfoAttribute(string str) { } }
}
