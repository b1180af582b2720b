/*
 * Declares a check of whether a FileEntry is queued under a given name.
 */
using System;

namespace SmtpOpsu
{
    internal interface FilterBase
    {
        bool HasQueuedFile(FileEntry entry, String name);
    }
}
