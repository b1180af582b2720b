namespace QuadeRix
{
	/// <summary>
	/// The events an AS4Client passes back to the client object that owns it (ConnectionClient2):
	/// Oe connected, Og disconnected, BN end of transfer, Oh error, Oa header, OM log line,
	/// x recipient info, d signer certificate details, uM signer info, Bl start of transfer,
	/// R transfer progress.
	/// </summary>
	public interface ExcelCellRange
	{
		void Oe(int code, string text);
		void Og(int code, string text);
		void BN(int code);
		void Oh(int code, string text);
		void Oa(string name, string value);
		void OM(string name, string value);
		void x(string first, string second, string third, string fourth);
		void d(string first, string second, string third, string fourth, string fifth, bool flag);
		void uM(string first, string second, string third);
		void Bl(int index);
		void R(int code, long position, int length, byte[] data);
	}
}
