namespace ZipOpsc
{
	/// <summary>The extract callbacks a worker takes as its progress handler when its owner hands it one.</summary>
	internal interface IWriteSink : IExtractCallbacks
	{
	}
}
