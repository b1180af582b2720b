namespace AS2Connector34y
{
   using System;
   using System.IO;

   /// <summary>
   /// The library's EDI reader that VdaReader derives from, over the program's built reader
   /// (017's QuadeRix.EdiConnection2 on its EdiConnector): the standard, the schema format and
   /// files, the input stream, Config, the XPath cursor, the selected segment's elements and
   /// components, and its warnings (ReportRecord). Only the members VdaReader and the EDI
   /// operations call stand here, each under the name they call it by.
   /// </summary>
   public class As2Session : IDisposable
   {
      /// <summary>The VDA lines and read cursor (line, column) that VdaReader keeps itself.</summary>
      protected string[] itemNames;
      protected int pendingCount;
      protected int timeoutSeconds;

      private Reader reader;

      public As2Session()
      {
         reader = new Reader(this);
      }

      /// <summary>The built reader, whose warning event goes to ReportRecord.</summary>
      private sealed class Reader : QuadeRix.EdiConnection2
      {
         private As2Session owner;

         internal Reader(As2Session owner) { this.owner = owner; }

         public override void NotifyFullSegment(int code, string name, int position, string tag, string text, string detail, string extra, int length)
         {
            owner.ReportRecord(code, name, position, tag, text, detail, extra, length);
         }
      }

      /// <summary>The standard: 0 X12, 1 EDIFACT.</summary>
      public int GetStatus() { return reader.GetStandardCode(); }
      public void SetRetryCount(int standard) { reader.SetStandard(standard); }
      /// <summary>The schema format (0 automatic).</summary>
      public void SetTimeout(int schemaFormat) { reader.SetFormat(schemaFormat); }
      /// <summary>Loads one schema file.</summary>
      public void SetKeyPath(string schemaFile) { reader.ExecuteCommand(schemaFile); }
      /// <summary>Parses the EDI document read from the stream.</summary>
      public void SendStream(Stream input) { reader.ExportStream(input); }
      /// <summary>Config: "name" reads a setting, "name=value" sets it (hasXPath=path tells whether the path is there).</summary>
      public string Lookup(string config) { return reader.ResolveSessionValue(config); }

      /// <summary>The XPath cursor: selects the node at the path; GetLastError reads it back.</summary>
      public void SetPath(string xpath) { reader.SetSessionValue(xpath); }
      public string GetLastError() { return reader.GetSessionId(); }
      /// <summary>The selected node's type (7 a segment, 8 a loop ...) and its child count.</summary>
      public int GetBufferSize() { return reader.GetSegmentCode(); }
      public int GetCount() { return reader.GetCount(); }

      /// <summary>The selected segment's elements: count, name, value, component count; a
      /// component is chosen with SetItemValue, then read by name and value.</summary>
      public int GetItemCount() { return reader.GetElementCount(); }
      public string GetItemLabel(int index) { return reader.GetElementLabel(index); }
      public string GetItemDescription(int index) { return reader.GetElementTag(index); }
      public int GetItemValue(int index) { return reader.GetElementSize(index); }
      public void SetItemValue(int index, int component) { reader.SetElementNumber(index, component); }
      public string GetItemName(int index) { return reader.GetElementText(index); }
      public string GetItemText(int index) { return reader.GetElementValue(index); }

      /// <summary>A warning of the parse; the reader itself keeps none.</summary>
      public virtual void ReportRecord(int sourcePosition, string source, int sourceLine, string errorClass, string code, string message, string sample, int severity)
      {
      }

      public void Dispose()
      {
         reader.Dispose();
      }
   }
}
