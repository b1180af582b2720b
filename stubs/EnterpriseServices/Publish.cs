// Stand-in for System.EnterpriseServices.Internal.Publish, the Windows class that installs an
// assembly in the global assembly cache; Mono leaves it unimplemented. This GAC is a folder: the
// setting GAC_ROOT names it (a "gac" folder beside the program when it is not set); GacInstall copies
// the assembly into it, GacRemove deletes it from there.
using System;
using System.IO;

namespace System.EnterpriseServices.Internal
{
    public class Publish
    {
        private static string Root()
        {
            string root = Environment.GetEnvironmentVariable("GAC_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gac");
            return root;
        }

        public void GacInstall(string assemblyPath)
        {
            if (!File.Exists(assemblyPath)) throw new FileNotFoundException("Assembly not found.", assemblyPath);
            Directory.CreateDirectory(Root());
            File.Copy(assemblyPath, Path.Combine(Root(), Path.GetFileName(assemblyPath)), true);
        }

        public void GacRemove(string assemblyPath)
        {
            string installed = Path.Combine(Root(), Path.GetFileName(assemblyPath));
            if (File.Exists(installed)) File.Delete(installed);
        }
    }
}
