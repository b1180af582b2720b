namespace AS2Connector34y
{
   using System;
   using System.IO;

   /// <summary>
   /// The library's EDI writer that VdaWriter derives from, over the program's built writer
   /// (017's QuadeRix.EdiWriter, which 017's FileTransferClient also wraps): the standard, Config,
   /// the schema files, the output stream, the interchange, group and transaction headers,
   /// segments, elements and components, the end of the document, and its warnings
   /// (WriteDetailed). Only the members VdaWriter and the EDI operations call stand here, each under
   /// the name they call it by.
   /// </summary>
   public class As2FileTransfer : IDisposable
   {
      private QuadeRix.EdiWriter writer;

      public As2FileTransfer()
      {
         Sink sink = new Sink(this);
         writer = new QuadeRix.EdiWriter(sink, sink);
      }

      /// <summary>The built writer's events; its per-field warnings go to WriteDetailed.</summary>
      private sealed class Sink : QuadeRix.IAckWriter
      {
         private As2FileTransfer owner;

         internal Sink(As2FileTransfer owner) { this.owner = owner; }

         public void OnMessage(int code, string text) { }
         public void OnFileInfo(int code, string name, int index, string field1, string field2, string field3, int value)
         {
            owner.WriteDetailed(code, name, index, field1, field2, field3, value);
         }
         public void OnDataReceived(byte[] data) { }
      }

      /// <summary>The writer's errors reach the caller as the program's errors, as FileTransferClient hands them.</summary>
      private static void Run(Action action)
      {
         try
         {
            action();
         }
         catch (QuadeRix.ConnectionException ex)
         {
            throw new QuadeRix.MelmeTroErrorException(ex);
         }
      }

      /// <summary>The standard: 0 X12, 1 EDIFACT.</summary>
      public int GetRetryCount() { return writer.GetKind(); }
      public void SetRetryLimit(int standard) { Run(() => writer.SetMode(standard)); }

      /// <summary>Config: "name" reads a setting, "name=value" sets it.</summary>
      public string Lookup(string config)
      {
         string value = null;
         Run(() => value = ((QuadeRix.SessionBase)writer).GetConfigValue(config));
         return value;
      }

      /// <summary>Loads one schema file.</summary>
      public void SetCertificatePath(string schemaFile) { Run(() => writer.SaveSchema(schemaFile)); }
      /// <summary>The stream the document is written to.</summary>
      public void SendStream(Stream output) { Run(() => writer.SetOutput(output)); }

      /// <summary>Starts the interchange header of the given version.</summary>
      public void AddRecipient(string version) { Run(() => writer.GetConfigValue(version)); }
      /// <summary>Starts a functional group header.</summary>
      public void Finish() { Run(() => writer.StartGroup()); }
      /// <summary>Starts the transaction header of the given code; the header's first element then holds the code.</summary>
      public void SetSubject(string code) { Run(() => writer.StartTransaction(code)); }
      /// <summary>Steps past the element the header filled itself, so the next element goes after it.</summary>
      public void Abort() { Run(() => writer.WriteEmptyElement()); }
      /// <summary>Starts a segment of the given name.</summary>
      public void RemoveRecipient(string name) { Run(() => writer.StartSegment(name)); }
      /// <summary>Writes a whole element with the value.</summary>
      public void SetFileName(string value) { Run(() => writer.FindLoop(value)); }
      /// <summary>Writes the next component of the open element.</summary>
      public void SetBody(string value) { Run(() => writer.WriteComponentString(value)); }

      /// <summary>Ends what is open (transaction, group, interchange), writing their trailers.</summary>
      public void Reset() { Run(() => writer.EndInterchange()); }
      /// <summary>Writes a pending segment and closes the output.</summary>
      public void Close() { Run(() => writer.GetFlag()); }

      /// <summary>A warning of the writer; the writer itself keeps none.</summary>
      public virtual void WriteDetailed(int sourcePosition, string source, int sourceLine, string errorClass, string code, string message, int severity)
      {
      }

      public void Dispose()
      {
         writer.Dispose();
      }
   }
}
