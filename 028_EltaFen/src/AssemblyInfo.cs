using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("16.0.5976.0")]
