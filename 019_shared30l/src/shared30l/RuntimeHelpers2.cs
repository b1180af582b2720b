/*
 * Holds an IApplier whose Apply does nothing, plus static helpers that return an assembly name's
 * version and a session value by key; their two integer arguments are ignored.
 */
using System;


using System.Reflection;
using System.Web.SessionState;
using MelmeTro;






namespace shared30l
{
    internal sealed class RuntimeHelpers2 : IApplier
    {
        public void Apply(QuerySession pK, ItemAttributes pu)
        {
        }

        internal static Version GetVersion(AssemblyName name, int check1, int check2)
        {
            return name.Version;
        }

        internal static object GetSessionValue(HttpSessionState session, string key, int check1, int check2)
        {
            return session[key];
        }
    }
}
