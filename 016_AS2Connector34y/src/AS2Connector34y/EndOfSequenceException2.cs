/*
 * Exception with the fixed message "No more elements.", thrown by ArrayListEnumerator.GetNext past
 * the end. SetPropertyValue forwards to PropertyInfo.SetValue.
 */
using System;
using System.Reflection;

namespace AS2Connector34y
{
    internal sealed class EndOfSequenceException2 : Exception
    {
        internal EndOfSequenceException2() : base("No more elements.")
        {
        }

        internal static void SetPropertyValue<T0, T1, T2>(T1 property, T2 target, T0 value, object[] index, short key, char seed) where T1 : PropertyInfo
        {
            property.SetValue((object)target, (object)value, index);
        }
    }
}
