/*
 * Holds a name and a byte array for the NodeBase2 hierarchy. GetContent returns the name, GetBytes
 * returns the array, and SetBytes stores whatever DataCodec.CopyBytes returns. Two static generic
 * helpers write one formatted line to a TextWriter and set a DbParameter's SourceVersion.
 */
using System.Data;
using System.Data.Common;
using System.IO;

namespace QuadeRix
{
    internal sealed class BinaryPayload2 : NodeBase2
    {
        private string name = "";
        private byte[] data = new byte[0];
        public BinaryPayload2(string name, byte[] data)
        {
            this.name = name;
            this.data = data;
        }
        public string GetContent()
        {
            return this.name;
        }
        public byte[] GetBytes()
        {
            return this.data;
        }
        public void SetBytes(byte[] value)
        {
            this.data = DataCodec.CopyBytes(value);
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares this instance's byte array
        /// until SetBytes replaces the array on one side.
        /// </summary>
        public override object Clone()
        {
            return base.MemberwiseClone();
        }
        /// <summary>
        /// The format must be a string at runtime; otherwise the cast throws InvalidCastException.
        /// </summary>
        internal static void WriteLogLine<T0, T1>(T0 writer, T1 format, object[] args, char check, short key) where T0 : TextWriter where T1 : class
        {
            writer.WriteLine((string)(object)format, args);
        }
        internal static void SetParameterVersion<T0>(T0 parameter, DataRowVersion version, short check, int key) where T0 : DbParameter
        {
            parameter.SourceVersion = version;
        }
    }
}
