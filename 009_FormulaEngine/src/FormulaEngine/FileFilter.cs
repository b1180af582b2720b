/*
 * Counterpart of DirectoryFilter for files: it accepts an entry only when it is a file and its
 * name matches pat through RequestHelpers.EqualsIgnoreCase. pat defaults to "*".
 */
using System;

namespace FormulaEngine
{

    internal sealed class FileFilter : FileFilter2
    {

        private string pat = "*";

        public FileFilter()
        {

        }

        public FileFilter(string pat)
        {
            this.pat = pat;
        }

        public bool Accept(FileEntry2 dir, String name)
        {
            FileEntry2 file = new FileEntry2(dir.GetDisplayPath(), name);
            bool ret = file.IsFile() && RequestHelpers.EqualsIgnoreCase(name, pat);
            return ret;
        }

    }

}
