using System.Reflection;
[assembly: AssemblyVersion("16.0.0.0")]
