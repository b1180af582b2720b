/*
 * Extends TripleValue with a byte array that is set directly within the assembly or by subclasses.
 * BuildDnPrefix returns that same array, and Clone makes a shallow copy, so a clone shares it.
 */
namespace SmtpOpsu
{
	internal sealed class BinaryValue : TripleValue
	{
		
		protected internal byte[] binaryData;

		public BinaryValue() : this("", "", "")
		{
		}
		
		public BinaryValue(string scheme, string dlgHeader, string dlgData) : base(scheme, dlgHeader, dlgData)
		{
		}

		public string GetLabelText()
		{
			object text = base.GetLabel();
			return text as string;
		}
		public byte[] BuildDnPrefix()
		{
			object data = binaryData;
			return (byte[])data;
		}
		public override object Clone()
		{
			object clone = MemberwiseClone();
			return clone;
		}
	}
}
