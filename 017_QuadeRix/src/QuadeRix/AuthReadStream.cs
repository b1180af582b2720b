namespace QuadeRix
{
    /// <summary>
    /// Reads bytes one at a time from the source. When the source reports N() (all input used), the inflater
    /// is first told via ReadNextChunk().
    /// </summary>
    internal sealed class AuthReadStream : StreamWrapper
    {
		/// <summary>A public method of a type by its name and parameter types; the last two arguments are not used.</summary>
		internal static System.Reflection.MethodInfo FindMethod<T0, T1>(T1 type, T0 name, System.Type[] types, int key1, int key2) where T0 : class where T1 : System.Type
		{
			return type.GetMethod((string)(object)name, types);
		}

        private FenreNix.BitInput source;

        private Pkcs7VerifyStream.SignerHolder holder;

        public AuthReadStream(FenreNix.BitInput input, Bzip2InputStream inflater)
        {
			this.holder = new Pkcs7VerifyStream.SignerHolder();
            source = null;
            object empty = null;

            this.holder.Payload = empty as Bzip2InputStream;
            source = input;
            InflateStream stream = inflater;

            this.holder.Payload = (Bzip2InputStream)(object)stream;
        }

        public override int ReadByte()
        {
            int result;

            if (source.IsNeedingInput())
            {
                this.holder.Payload.ReadNextChunk();
            }
            result = source.GetBits(8);

            return result;
        }
    }
}
