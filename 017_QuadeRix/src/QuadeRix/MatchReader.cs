/*
 * Walks a regex MatchCollection over the stored input text, keeping the current match and a start
 * and end position so that the text between matches can be cut out. Reset rewinds to the first
 * match and records in hasRows whether any match exists. AdvanceMatch then steps forward, moving
 * the previous end into start. AppendAllGroups uses this to rebuild the text: for each match it
 * appends the preceding segment and the replacement result, then the text after the last match.
 */
using System.Text.RegularExpressions;

namespace QuadeRix
{
	internal sealed class MatchReader
	{
		public bool HasRows()
		{
			return hasRows;
		}
		public void AppendGroup(TextBuilder builder,string replacement)
		{
			builder.Append(SoapInputHandler.ResolveResultText<Match,string>(current,replacement,830,880));
		}
		/// <summary>
		/// Returns false without changing state when matches is null; once the collection is used
		/// up, current becomes null, so group reads must not follow a false result.
		/// </summary>
		public bool AdvanceMatch()
		{
			bool advanced=false;
			if(matches!=null)
			{
				advanced=index<SshClient2.CountMatches<MatchCollection>(matches,'ł','ņ');
				if(advanced)
				{
					current=MelmeTro.help.mft.pg_RSBsetc_rst.ReadMatchAt<MatchCollection>(matches,index++,409,'Ʊ');
					start=end;
					state.Count=CreateTableStatement.GetCaptureIndex<Capture>(current,132,185);
					end=state.Count+RfcStructMarshaller.f<Capture>(current,864,878);
				}
				else
				{
					current=null;
				}
			}
			return advanced;
		}
		public bool IsActive()
		{
			return hasRows;
		}
		public bool IsGroupEmpty(int groupIndex)
		{
			string value=GetGroupValue(groupIndex);
			return value==null||EncodeStream.GetStringLength<string>(value,57,14)==0;
		}
		public string GetGroupValue(int groupIndex)
		{
			return XmlReaderBase.GetGroup<GroupCollection>(Buffers.R<Match>(current,499,'Ɨ'),groupIndex,'ɔ','ɤ').Value;
		}
		public void Reset()
		{
			index=0;
			current=null;
			state.Count=0;
			end=0;
			start=0;
			hasRows=AdvanceMatch();
		}
		public string GetSegment()
		{
			return TextCodec.Substring(input,start,state.Count) as string;
		}
		public string ReadGroup(string replacement)
		{
			TextBuilder builder=new TextBuilder();
			AppendGroup(builder,replacement);
			return EdiHelpers.FormatAsString<object>(builder,'*',108) as string;
		}
		public string GetRemainder()
		{
			return TextCodec.TailOfString(input,end) as string;
		}
		public void AppendAllGroups(TextBuilder builder,string replacement)
		{
			Reset();
			bool more=hasRows;
			while(more)
			{
				builder.Append(GetSegment());
				AppendGroup(builder,replacement);
				more=AdvanceMatch();
			}
			builder.Append(GetRemainder());
			// Rewinding again puts the reader back on its first match, so it can be used for
			// another pass.
			Reset();
		}
		public string ReadAllGroups(string replacement)
		{
			TextBuilder builder=new TextBuilder();
			AppendAllGroups(builder,replacement);
			return EdiHelpers.FormatAsString<object>(builder,'ˋ',653) as string;
		}
		public MatchReader(string text,MatchCollection found)
		{
			state=new MacData.MacState();
			matches=null;
			index=0;
			current=null;
			state.Count=0;
			end=0;
			start=0;
			hasRows=false;
			input="";
			input=text;
			matches=found;
			Reset();
		}
		
		private MatchCollection matches;
		
		private int index;
		
		private Match current;
		
		private int end;
		
		private int start;
		
		private bool hasRows;
		
		private string input;
		
		private MacData.MacState state;
	}
}
