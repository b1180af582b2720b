using System;
using MelmeTro;
using QuadeRix;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
    internal sealed class DirectoryEntry
    {
        public string Guid;
        public string Name;
        public Int64 Size;
        public string Modified;
        public bool IsDirectory;
    }
}
