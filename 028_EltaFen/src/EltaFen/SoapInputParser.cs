/*
 * Reads SOAP request text from a channel into the connection's "_input" item. ReadSoapInput clears
 * that item, marks it with "@soap" and hands the text to parse, which runs it through
 * SgmlMarkupReader with a SoapParseHandler. The handler collects each element's text and, when the
 * element ends, stores it as a numbered attribute named after the element. Any parse failure
 * becomes an RSBException with code "rsb:parse_soap_packet".
 */
using System;
using System.IO;

using MelmeTro;

namespace EltaFen
{
	/// <summary>
	///  parse a soap file into a fo packet object
	/// </summary>
	internal sealed class SoapInputParser: OperationHandler
	{
		private String toStr(Exception t)
		{
			return System.String.Concat("Failure parsing SOAP: ", AesCounter.FormatValue<object>(t, 247, 178) as String);
		}

		private void parse(String soapString, FeedData querypacket)
		{
			try
			{
				SgmlMarkupReader xp=new SgmlMarkupReader(new SoapParseHandler(querypacket), new object());
				xp.QA(false);
				xp.WriteText(soapString);
			}
			catch(Exception ex001)
			{
				throw new RSBException("rsb:parse_soap_packet", toStr(ex001));
			}
		}

		////////////////////////////////////////////////////////////
		//
		// SOAPCONTENT
		//
				
		public FeedData ReadSoapInput(BusContext cnn, Channel wgo)
		{
			// The same "_input" item is reused across requests, so it is cleared with "*" before
			// parsing.
			Object query=cnn.GetOrAddItem("_input");
			(query as FeedData).ClearAttr("*");
			(query as FeedData).SetAttr("@soap", "@soap");
			
			try
			{
				this.parse(wgo.qV(), query as FeedData);
			}
			catch(System.IO.IOException e1)
			{
				// parse already wraps its own exceptions, so an IOException here comes from
				// reading the channel.
				throw new RSBException("rsb:soap_input_check", toStr(e1));
			}
			return query as FeedData;
		}

		private sealed class SoapParseHandler: CertOptions
		{
			/// <summary>
			/// Character data of the current element.
			/// </summary>
			private TextBuffer sh;
			private MelmeTro.BeldeVio.GetInfo.InfoState _soapPacket;

			public SoapParseHandler(FeedData soapPacket)
			{
				_soapPacket=new MelmeTro.BeldeVio.GetInfo.InfoState();
				sh=new TextBuffer(16);
					
				_soapPacket.Profile=soapPacket;
			}

			public void FireStartElement(String namespaceURI, String local, String qName, bool atts)
			{
				// A start tag empties the buffer, so text of a parent element before its first
				// child is dropped.
				sh.SetLength(0);
			}
			public void FireEndElement(String namespaceURI, String local, String qName, bool atts)
			{
				if(!ValueConverter.b(local))
				{
					try
					{
						// Keys are numbered from one past the current count: with two "Name"
						// values already stored, the next goes to "Name#3". A prefixed name such
						// as "m:Name" is also stored under "Name". Exceptions are swallowed, and
						// the buffer is then left uncleared.
						int count=_soapPacket.Profile.E(local);
						String key=local + "#" + (count + 1);
						_soapPacket.Profile.SetAttr(key, AesCounter.FormatValue<object>(sh, 26, 95) as string);
						int ind=local.IndexOf(':');
						if(ind != -1)
						{
							local=local.Substring(ind + 1);
							count=_soapPacket.Profile.E(local);
							key=local + "#" + (count + 1);
							_soapPacket.Profile.SetAttr(key, AesCounter.FormatValue<object>(sh, 324, 257) as string);
						}
						sh.SetLength(0);
					}
					catch(Exception exy)
					{
					}
				}
			}
			public void FireCharacters(String ch)
			{
				// Text may arrive in several pieces, so it is appended rather than replaced.
				sh.Append(ch);
			}

			/// <summary>
			/// The remaining callbacks are accepted and ignored.
			/// </summary>
			public void FireEndPrefixMapping(String pref) 
			{}

			public void FireMeta(String str)
			{}

			public void FireStartPrefixMapping(String pref, String uri) 
			{}

			public void FireComment(String str) 
			{}

			public void FirePI(String str) 
			{}

			public void FireEvalEntity(String var1, String[] vars) 
			{}

			public void FireError(int t, String msg) 
			{}

			public void FireSpecialSection(string kinst, string str) 
			{}

			public void FireIgnorableWhitespace(string str) 
			{}
		}
	}
}
