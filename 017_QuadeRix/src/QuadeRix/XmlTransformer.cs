/*
 * Runs a string through XmlStreamParser, with itself as both constructor arguments, and returns
 * the text that OnStartDocument builds up; all other callbacks do nothing. On any exception during
 * parsing, Transform returns the input unchanged.
 */
using System;
using MelmeTro;
namespace QuadeRix
{
	
	sealed class XmlTransformer:QuadeRix.IFolderWriter
	{
		private System.String text = "";
		public  string Transform(string input)
		{
			// Reset on each call, since text is a field that OnStartDocument appends to.
			text = "";
			try
			{
				XmlStreamParser parser = new XmlStreamParser(this, this);
				parser.WriteRaw(QuadeRix.TransferPump.ReplaceText<string, string, string>("<xmlInput>", input, "<xmlInput>", '˥', 'ˮ'));
			}
			catch (System.Exception)
			{
				text = input;
			}
			return text;
		}
		
		public  void  OnStartDocument(System.String value)
		{
			// The only callback that changes text; each value is joined onto what earlier calls
			// built.
			text = QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>(text, value, 117, 82);
		}
		
		public  void  OnEndDocument(System.String value)
		{
		}
		
		public  void  ProcessEntry(System.String prefix, System.String localName, System.String qName, bool attrs)
		{
		}
		
		public  void  OnComment(System.String value)
		{
		}
		
		public  void  NotifyRecordUpdated(int index, System.String value)
		{
		}
		
		public  void  OnAttributeList(System.String name, System.String[] values)
		{
		}
		
		public  void  OnEntityReference(System.String value)
		{
		}
		
		public  void  OnDoctype(System.String value)
		{
		}
		
		public  void  OnXmlDeclaration(System.String value)
		{
		}
		
		public  void  OnCData(System.String name, System.String value)
		{
		}
		
		public  void  OnStartElement(System.String prefix, System.String localName, System.String qName, bool attrs)
		{
		}
		
		public  void  OnEndElement(System.String name, System.String value)
		{
		}
	}
}
