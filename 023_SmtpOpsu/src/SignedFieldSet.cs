using System.Runtime.InteropServices;

namespace SmtpOpsu
{
    internal sealed class SignedFieldSet : AsnElement
    {
		/// <summary>The seed StringInternPool mixes into its hashes (the tick count, as a name table takes it).</summary>
		internal static int GetStatusCode(char c, char d)
		{
			return System.Environment.TickCount;
		}

    	internal static string ConcatValues<T0, T1, T2>(T0 a, T1 b, T2 c, char d, char e) { return string.Concat((object)a, (object)b, (object)c); }

        #region "Public Fields"

        // Fields
        internal OptionalRdnSequence OptionalRdnPart = new OptionalRdnSequence();
        internal ObjectCloner CloneHelper = new ObjectCloner();

        #endregion

        #region "Public Methods"

        // Constructors
        public SignedFieldSet()
            : base()
        {
            ExpectedTag = 48;
        }

        public override void Encode(Asn1Codec a)
        {
            object c = new Asn1Codec();
            OptionalRdnPart.Encode(c as Asn1Codec);
            CloneHelper.Encode((Asn1Codec)c);
            (c as Asn1Codec).SetIdentifier(ExpectedTag);
            a.WriteEncoded((c as Asn1Codec).BuildEncoding());
        }

        protected internal override int Decode(byte[] a, int c)
        {
            c = OptionalRdnPart.ReadFrom(a, c);
            bool flag = OptionalRdnPart.IsComplete;
            if (!flag)
            {
                return c;
            }
            c = CloneHelper.ReadFrom(a, c);
            flag = CloneHelper.IsComplete;
            if (!flag)
            {
                return c;
            }
            c = this.SkipEndOfContent(a, c);
            return c;
        }

        #endregion

        #region "Internal Types"

        internal sealed class DigestState
        {
            internal uint[] Hash0;
            internal uint[] Hash1;
            internal uint[] Hash2;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct FieldDescriptor
        {
            internal string Name;
            internal string Value;
            internal bool IsCritical;
            internal string Oid;
            internal bool IsPresent;
        }

        #endregion
    }
}
