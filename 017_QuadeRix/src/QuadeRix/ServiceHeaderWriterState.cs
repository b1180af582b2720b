namespace QuadeRix
{
	/// <summary>Holder of the header fields ServiceHeaderWriter shares with its parse logic.</summary>
	internal sealed class ServiceHeaderWriterState
	{
		internal sealed class HeaderState
		{
			internal TextBuffer2 HeaderInstanceId, FreeFormText, ResponseActionCode, ActionCode, ActionMessageStandard, PartnerDefinedPayloadId, PipCode, UniformResourceLocator, GlobalTransactionCode;
			internal bool Signal;
			/// <summary>Index of the attachment part.</summary>
			internal int AttachmentIndex;
			/// <summary>File name of the attachment part.</summary>
			internal string AttachmentFileName;
		}
	}
}
