using System.Reflection;

[assembly: AssemblyTitle("VP3300_msr.dll")]
[assembly: AssemblyDescription("Engine # for VP3300 Companion app (MSR Only)")]
[assembly: AssemblyCompany("Northwind Devices")]
[assembly: AssemblyProduct("VP3300_msr.dll")]
[assembly: AssemblyCopyright("Copyright © 2018, Northwind Devices")]
[assembly: AssemblyVersion("1.2.7.0")]
[assembly: AssemblyFileVersionAttribute("1.2.7.0")]
