using System;

namespace SysOpsi
{
    internal sealed class WmiHelpers
    {
        internal static System.Text.Encoding GetEncoding(int codePage, short key, short salt)
        {
            // A code page that is not installed or not valid throws.
            return System.Text.Encoding.GetEncoding(codePage);
        }

        internal static System.Diagnostics.ProcessStartInfo GetStartInfo<T0>(T0 process, short key, char salt) where T0 : System.Diagnostics.Process
        {
            return process.StartInfo;
        }

        internal static char[] DecodeChars<T0>(T0 encoding, byte[] bytes, int index, int count, char key, int salt) where T0 : System.Text.Encoding
        {
            // Only bytes from index through index + count - 1 are decoded. A range outside the
            // array throws.
            return encoding.GetChars(bytes, index, count);
        }

        internal static object ReadStructure<T0>(nint pointer, T0 structureType, short key, short salt) where T0 : System.Type
        {
            // PtrToStructure copies the native memory at pointer into a new managed object, so
            // that memory must be laid out as structureType.
            return System.Runtime.InteropServices.Marshal.PtrToStructure(pointer, (System.Type)structureType);
        }

        internal static System.Management.ManagementObjectCollection.ManagementObjectEnumerator GetObjectEnumerator<T0>(T0 collection, char key, int salt)
            where T0 : System.Management.ManagementObjectCollection
        {
            // The returned enumerator is IDisposable, so the caller owns its disposal.
            return collection.GetEnumerator();
        }

        internal static System.DateTime ParseDate<T0, T1, T2>(T1 text, T2 format, T0 provider, int key, char salt) where T0 : System.IFormatProvider where T1 : class where T2 : class
        {
            // The casts throw InvalidCastException unless text and format are strings. ParseExact
            // requires the whole text to match the format, or it throws FormatException.
            return System.DateTime.ParseExact((string)(object)text, (string)(object)format, provider);
        }

        internal static void ApplyCredentials<T0, T1>(T0 options, T1 value, char key, int salt) where T0 : System.Management.ConnectionOptions where T1 : class
        {
            // The key pair picks the field: XOR 88 the user name, any other the password.
            if ((key ^ salt) == 88)
                options.Username = (string)(object)value;
            else
                options.Password = (string)(object)value;
        }
    }
}
