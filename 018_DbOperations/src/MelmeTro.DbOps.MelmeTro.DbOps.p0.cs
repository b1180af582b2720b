[assembly: System.Reflection.AssemblyVersion("3.0.5865.0")]
