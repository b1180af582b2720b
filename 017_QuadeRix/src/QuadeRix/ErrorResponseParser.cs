/*
 * Pulls the code and message out of an Error element while XML is parsed as a stream of callbacks.
 * OnElementStart raises a flag on any element named Error and, once that flag is up, marks entry
 * into Code or Message. OnElementEnd lowers those marks, and OnCharacterData appends text to the
 * code buffer or the message buffer depending on which mark is up. Elements are matched on local
 * name only, so namespace prefixes make no difference. Reset has to run before each reuse, because
 * nothing else lowers the Error flag or empties the buffers.
 */
using System;

namespace QuadeRix
{
	#pragma warning disable
	internal sealed class ErrorResponseParser : XmlParser
	{
		#region Private fields
		TextBuffer2 messageText;
		TryElement.TryState state;
		#endregion

		#region Internal methods
		public ErrorResponseParser(object context)
			: base(null, context)
		{
			state = new TryElement.TryState();
			valueSink = new TextBuffer2();
			messageText = new TextBuffer2();
			FinalizeParser();
		}

		/// <summary>
		/// Returns 0 after clearing all three flags and both buffers. DOM building and text capture
		/// are switched on again on every call.
		/// </summary>
		public int Reset()
		{
			ResetParser();
			SetBuildDom(true);
			SetTextCapture(true);
			state.TryFlagA = false;
			this.hasFinished = false;
			state.TryFlagB = false;
			valueSink.Reset();
			messageText.Reset();
			int result = 0;
			return result;
		}

		public bool HasError()
		{
			bool result = (bool)state.TryFlagA;
			return result;
		}

		public string ReadPrimary()
		{
			string result = (string)(((IComparable)valueSink.GetText()) as string);
			return result;
		}

		public string ReadSecondary()
		{
			string result = (string)(((IComparable)messageText.GetText()) as string);
			return result;
		}

		/// <summary>
		/// Text outside an Error element is dropped. Inside one, the Code mark is checked first, so
		/// a single call never appends to both buffers.
		/// </summary>
		public override void OnCharacterData(string text)
		{
			if (state.TryFlagA)
			{
				if (hasFinished)
				{
					valueSink.Append(text);
				}
				else if (state.TryFlagB)
				{
					messageText.Append(text);
				}
			}
		}

		public override void OnElementEnd(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (state.TryFlagA)
			{
				if ((CompareOrdinal(localName, "Code") == 0))
				{
					hasFinished = false;
				}
				else if ((CompareOrdinal(localName, "Message") == 0))
				{
					state.TryFlagB = false;
				}
			}
		}

		/// <summary>
		/// The Error check comes first, so an Error element nested inside Error only raises the
		/// flag again. Code and Message are recognised only after an Error start has been seen.
		/// </summary>
		public override void OnElementStart(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if ((CompareOrdinal(localName, "Error") == 0))
			{
				state.TryFlagA = true;
			}
			else if (state.TryFlagA)
			{
				if ((CompareOrdinal(localName, "Code") == 0))
				{
					hasFinished = true;
				}
				else if ((CompareOrdinal(localName, "Message") == 0))
				{
					state.TryFlagB = true;
				}
			}
		}
		#endregion

		#region ActionBodies  

		internal sealed class ConnectionContext
		{
			internal SdbRequest Handle; internal IBlobCollector Options;

			internal ConnectionContext()
			{
			}
		}
		#endregion
	}

	#pragma warning restore
}
