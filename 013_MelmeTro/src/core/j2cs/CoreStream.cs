namespace MelmeTro.core.j2cs
{
	/// <summary>
	/// Base of the Java-style stream classes: holds the .NET stream they wrap.
	/// </summary>
	class CoreStream
	{
		protected internal System.IO.Stream BaseStream;
	}
}
