/*
 * Accepts a listing entry only when it is a directory and its name matches pat through
 * RequestHelpers.EqualsIgnoreCase. pat defaults to "*".
 */
using System;
namespace FormulaEngine
{

    internal sealed class DirectoryFilter : FileFilter2
    {

        private string pat = "*";

        public DirectoryFilter()
        {

        }

        public DirectoryFilter(string pat)
        {
            this.pat = pat;
        }

        public bool Accept(FileEntry2 dir, String name)
        {
            FileEntry2 file = new FileEntry2(dir.GetDisplayPath(), name);
            bool ret = file.IsDirectory() && RequestHelpers.EqualsIgnoreCase(name, pat);
            return ret;
        }

    }
}
