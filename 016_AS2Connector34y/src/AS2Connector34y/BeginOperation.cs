/*
 * Opens an EDI reader or writer handle from the operation's inputs and returns it to the caller
 * with any warnings collected while opening. Exec asks the inherited CreateHandleByMode for the
 * handle string, sets it as edi:handle, then looks the same handle up again as a VdaReader or
 * VdaWriter so its pending warnings are written into the same output item.
 */
namespace AS2Connector34y
{
   using System;
   using MelmeTro;
   using System.Text;
   using ConnectorException2 = QuadeRix.ConnectionException;

   public class BeginOperation:EdiHandleManager,RSBOperation
   {
      public string Info()
      {
         return "<rsb:info desc='Begin read or write an X12, EDIFACT or VDA Document. '> <input name='edifile' desc='An X12, EDIFACT or VDA file path. ' required='true'/><input name='standard' desc='The EDI specification of the document.' values='X12,EDIFACT,VDA' default='X12' required='true'/><input name='mode' desc='Indicates whether the file can be read or write.' values='READ,WRITE' default='READ' required='true' /><input name='schemafile' desc='The schema of the specified EDI file or directory.' /><output name='edi:handle' desc='The handle of the specified EDI reader or writer.' /><output name='edi:warning#' desc='The warnings of the specified EDI reader or writer.' /></rsb:info>";
      }

      public void Exec(RSBContext context)
      {
         Object Source = CreateHandleByMode(context);
         context.SetOutput("edi:handle",(string)Source);
         // The comparison is ordinal and case-sensitive, so "read", an empty mode or a null mode
         // all take the writer branch.
         if(string.Equals(context.GetInput("mode"),"READ"))
         {
            ((VdaReader)GetEdiReader((string)Source)).WriteWarnings(context);
         }else
         {
            ((VdaWriter)GetEdiWriter((string)Source)).WriteWarnings(context);
         }
         // Pushed last so the handle and the warnings leave as one result item.
         context.PushItem();
      }

      internal static Encoding GetEncoding(short check, char key)
      {
         // Both arguments are ignored; the result is always UTF-8.
         return Encoding.UTF8;
      }

      internal sealed class EdiSessionState
      {
         internal ErrorNotifier Notifier;
         internal ConnectorException2 Error;
         internal object State;
         internal byte[] Data;
         internal string Name;
         internal string Text;
      }
   }
}
