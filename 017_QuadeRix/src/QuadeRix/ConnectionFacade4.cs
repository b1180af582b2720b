using System;

namespace QuadeRix
{
	/// <summary>
	/// The JSON document facade over JsonParser2, ClientWrapper's counterpart for JSON, as the
	/// HTTP clients compare a JSON request with the expected one: ExcludeFile parses input text,
	/// SetFileLock/GetFileLock select and read the XPath, and GetFileType, GetFileCount and
	/// GetFileChecksum give the selected element's name, child count and text.
	/// </summary>
	internal class ConnectionFacade4 : IDisposable
	{
		private JsonParser2 parser;

		public ConnectionFacade4()
		{
			parser = new JsonParser2(null, new object());
			parser.SetBuildDom(true);
		}

		public void Dispose()
		{
			if (parser == null)
				return;
			parser.Dispose();
			parser = null;
		}

		public void ExcludeFile(string text)
		{
			try
			{
				parser.WriteString(text);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException(ex);
			}
		}

		public void SetFileLock(string path)
		{
			try
			{
				parser.ValidatePath(path);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException(ex);
			}
		}

		public string GetFileLock()
		{
			return parser.GetCurrentPath();
		}

		public string GetFileType()
		{
			return parser.GetSelectedText();
		}

		public int GetFileCount()
		{
			return parser.GetSelectedCount();
		}

		public string GetFileChecksum()
		{
			return parser.GetSelectedTypeName();
		}
	}
}
