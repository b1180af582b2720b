// Stand-in for Visual Studio's designer assembly Microsoft.VSDesigner, which no package serves: its
// VsConnectionManager lists the data connections saved in Server Explorer. 002's DesignUtil finds
// the type by its assembly-qualified name; where Visual Studio's assembly is not found (outside
// Visual Studio) that name resolves to this one, whose Server Explorer holds no connections.
using System;
using System.Reflection;

namespace Microsoft.VSDesigner.Data.VS
{
    public class VsConnectionManager
    {
        public VsConnectionManager(IServiceProvider provider) { }

        public int GetConnectionCount() { return 0; }

        public string GetConnectionName(int index) { throw new ArgumentOutOfRangeException("index"); }

        public string GetProvider(int index) { throw new ArgumentOutOfRangeException("index"); }

        public string GetConnectionString(int index) { throw new ArgumentOutOfRangeException("index"); }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ResolveDesignerAssembly()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                new AssemblyName(args.Name).Name == "Microsoft.VSDesigner" ? typeof(VsConnectionManager).Assembly : null;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
