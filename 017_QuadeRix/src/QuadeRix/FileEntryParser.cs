using System;
using System.Collections;

namespace QuadeRix
{
	/// <summary>
	/// Reads a server fact line by position, using a field order given as space or semicolon
	/// separated names.
	/// </summary>
	internal sealed class FileEntryParser
	{
		private string source;
		private bool ready;
		private string[] factNames;
		private long fileSize;
		private string fileTime;
		private string fileName;

		internal FileEntryParser(string format)
		{
			factNames = null;
			source = null;
			ready = false;
			fileSize = 0L;
			fileTime = "";
			fileName = "";
			Parse(format);
		}

		public string GetSource()
		{
			return source;
		}

		public void Parse(string format)
		{
			ElementList names = new ElementList();
			StringTokenizer2 tokenizer = new StringTokenizer2(format, " ;");
			while (tokenizer.HasMoreTokens())
			{
				string token = tokenizer.NextToken();
				token = EnumParser.TrimText<string>(token, 362, 352) as string;
				SessionHandler.CollectState<ArrayList, object>(names, token, 131, 230);
			}
			factNames = (string[])MelmeTro.help.mft.pg_serveriis6_rst.ToTypedArray<Type, ArrayList>(names, typeof(string), 777, 895);
			source = format;
		}

		public bool IsReady()
		{
			return ready;
		}

		public long GetFileSize()
		{
			return fileSize;
		}

		public string GetFileTime()
		{
			return fileTime;
		}

		public string GetFileName()
		{
			return fileName;
		}

		/// <summary>
		/// Tokens past the number of known facts are ignored; unknown fact names still use up a
		/// token.
		/// </summary>
		public void ParseFields(string line)
		{
			StringTokenizer2 tokenizer = new StringTokenizer2(line, " ;");
			int index = 0;
			while (index < factNames.Length && tokenizer.HasMoreTokens())
			{
				string token = tokenizer.NextToken();
				string fact = factNames[index];
				if (EncodingHelper.EqualsIgnoreCaseText(fact, "filename"))
				{
					fileName = token;
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(fact, "filetime"))
				{
					// A time spanning several tokens is joined with single spaces; fileTime is
					// never reset, so a second line appends to the first.
					if (EncodeStream.GetStringLength<string>(fileTime, 878, 857) > 0)
					{
						fileTime = PathAndCryptoSupport.JoinPaths<string, string>(fileTime, " ", 150, 177);
					}
					fileTime = PathAndCryptoSupport.JoinPaths<string, string>(fileTime, token, 768, 807);
				}
				else if (EncodingHelper.EqualsIgnoreCaseText(fact, "filesize"))
				{
					// Size is parsed from the token as is; with no filesize fact it stays 0.
					fileSize = MelmeTro.help.mft.pg_RSBcheck_rst.ParseLong<string>(token, 'Φ', 973);
				}
				index++;
			}
		}
	}
}
