/*
 * Declares a filter whose Accept method judges a JavaFile and a name, returning true to accept.
 */
using System;
namespace MelmeTro.core.j2cs
{

    internal interface FilenameFilter
    {
        bool Accept(JavaFile f, System.String name);
    }
}
