using System.Runtime.CompilerServices;

// The csproj's InternalsVisibleTo items are not emitted while GenerateAssemblyInfo is off (021_part carries the assembly info).
[assembly: InternalsVisibleTo("IDTechSDK.Tests")]
[assembly: InternalsVisibleTo("IDTechSDK.Example")]
