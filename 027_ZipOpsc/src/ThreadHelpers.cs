namespace ZipOpsc
{
	/// <summary>
	/// The small state holders that SessionConfiguration, ZipOperationBase and TransformBase keep
	/// their flags in.
	/// </summary>
	internal sealed class ThreadHelpers
	{
		internal sealed class FlagHolder
		{
			internal bool Value;
		}

		internal sealed class DisposeState
		{
			internal bool IsDisposed;
		}
	}
}
