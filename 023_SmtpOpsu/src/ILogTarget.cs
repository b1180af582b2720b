using System;

namespace SmtpOpsu
{
    /// <summary>
    /// Log target that SmtpOps' log writer, once one is attached, hands each formatted line and its level.
    /// </summary>
    internal interface ILogTarget
    {
        void Write(string line, int level);
    }
}
