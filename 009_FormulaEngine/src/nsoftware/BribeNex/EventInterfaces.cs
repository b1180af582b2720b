/*
 * Declares the callback contracts for two components. One receives XML parsing events: element
 * starts and ends, attributes, text, comments, declarations, entity references and errors. The
 * other receives zip archive events for entry progress, entry names, extraction status and raw
 * data blocks. The bool[] skip and bool[] cancel parameters are arrays passed by reference, so a
 * handler can write a flag into them for the caller to read back.
 */
using nsoftware.BribeNexZip;
using M = nsoftware.Sys.Internal.Public;

namespace nsoftware.BribeNex {
	//interface for the IEXMLp events
	internal interface IEXMLpEvents {
		void ReceiveBinary(byte[] data);
		void Notify(string message);
		void StartElement(string namespaceUri,string element,string qualifiedName,bool isEmpty);
		void EndElement(string element);
		void Error(int code,string description);
		void ElementAttributes(string element,string[] attributes);
		void Comment(string text);
		void Text(string text);
		void XmlDeclaration(string version);
		void ProcessingInstruction(string name, string text);
		void EmptyElement(string namespaceUri,string element,string qualifiedName,bool isEmpty);
		void EntityReference(string name, string value);
	}
}

namespace nsoftware.BribeNexZip
{
  	//interface for the IEZip events
  	internal interface IEZipEvents {
		void EntryStatus(int index,bool[] skip);
		void EntryCompleted(int index);
		void FileProgress(string fileName,int bytesProcessed,int percentDone,string status,bool[] cancel);
		void ExtractStatus(string[] fileNames,bool[] cancel);
		void EntryNames(int index,string[] names);
		void DataBlock(byte[] data, string fileName, long offset, int length);
  	}
}
