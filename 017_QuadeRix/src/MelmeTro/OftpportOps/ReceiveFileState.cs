using QuadeRix;

namespace MelmeTro.OftpportOps.ReceiveFile
{
	/// <summary>Holder of the loop name and the schema document XsdClassBuilder reads.</summary>
	internal struct ReceiveFileState
	{
		internal TextBuffer2 Channel;
		internal XmlParser Info2;
	}
}
