using System.Runtime.CompilerServices;

// The tests and the example reach the internal engines (Properties/AssemblyInfo.cs carries the other assembly attributes).
[assembly: InternalsVisibleTo("IDTechSDK.Tests")]
[assembly: InternalsVisibleTo("IDTechSDK.Example")]
