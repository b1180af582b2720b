using System;
using System.Reflection;
using System.Web;

namespace shared30l
{
    /// <summary>
    /// Encodes as an integer. The static helpers ignore their int arguments.
    /// </summary>
    internal sealed class ApplicationStateAccessor : Asn1Int
    {
        public ApplicationStateAccessor()
        {
        }

        internal static MethodInfo GetMethodByName(Type type, string name, int guard1, int guard2)
        {
            // Returns null when no public method has that name, and throws if the name is
            // ambiguous.
            return type.GetMethod(name);
        }

        internal static void AddState(HttpApplicationState state, string name, object value, int guard1, int guard2)
        {
            state.Add(name, value);
        }
    }
}
