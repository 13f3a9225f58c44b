using System.Runtime.CompilerServices;

// The tests and the example reach the internal engines (021_part carries the other assembly attributes).
[assembly: InternalsVisibleTo("IDTechSDK.Tests")]
[assembly: InternalsVisibleTo("IDTechSDK.Example")]
