/*
 * Strips markup from a string by wrapping it in a synthetic root element and parsing it with
 * XmlReaderCore, this class acting as the event handler. Only character events are collected, so
 * tags, comments and processing instructions drop out. The result lives in one field reset per
 * call, so one instance should not serve overlapping GetText calls.
 */
using System;

using BeldeVioClass = MelmeTro.BeldeVio;

using MelmeTro;

namespace MelmeTro.FeedOps
{
	/// <summary>
	/// Summary description for GetXText.
	/// </summary>
	internal sealed class GetXText: IXmlParserHandler
	{
		private string noMarkupText = "";

		public string GetText(string val)
		{
			noMarkupText = "";

			try {
				XmlReaderCore parser = new XmlReaderCore(this, this);
				// The wrapper gives bare text or several top-level nodes a single root; e.g. "a
				// <b>bold</b> word" yields "a bold word".
				parser.Parse(("<" + "xmlInput>" + val + "</" + "xmlInput>"));
			} catch(Exception) {
					// If parsing throws, the whole input comes back unchanged, discarding any text
					// gathered so far.
					noMarkupText = val;
			}
        	return noMarkupText;
		}



		public void FireCharacters(string text)
		{
			noMarkupText += text;
		}
	
		public void FireComment(string text)
		{
		}
	
		public void FireEndElement(string nameSpace, string element, string QName, bool isEmpty)
		{
		}
	
		public void FireEndPrefixMapping(string prefix)
		{
		}
	
		public void FireError(int errorCode, string description)
		{
		}
	
		public void FireEvalEntity(string entity, string[] value)
		{
		}
	
		public void FireIgnorableWhitespace(string text)
		{
		}
	
		public void FireMeta(string text)
		{
		}
	
		public void FirePI(string text)
		{
		}
	
		public void FireSpecialSection(string sectionId, string text)
		{
		}
	
		public void FireStartElement(string nameSpace, string element, string QName, bool isEmpty)
		{
		}

		public void FireStartPrefixMapping(string prefix, string URI)
		{
		}

	}
}
