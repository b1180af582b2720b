/*
 * Ends a session by passing the context to the inherited CloseHandle, which finds the handle from
 * the 'handle' input.
 */
namespace AS2Connector34y
{
   using System;
   using MelmeTro;
   using System.Collections;

   public class EndOperation:EdiHandleManager,RSBOperation
   {
      public string Info()
      {
         Object info = "<rsb:info desc='End read or write an X12, EDIFACT or VDA Document. '> <input name='handle' desc='The handler of the specified EDI reader or writer.' required='true'/></rsb:info>";
         return (string)info;
      }

      public void Exec(RSBContext context)
      {
         CloseHandle(context);
      }

      /// <summary>
      /// Holds an entry table and a count; nothing in this class reads or writes them.
      /// </summary>
      internal sealed class SessionState
      {
         internal Hashtable Entries;
         internal int Count;
      }
   }
}
