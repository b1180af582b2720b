/*
 * Writes a VDA document in the same two modes as VdaReader. In states 0 and 1 the work goes to the
 * As2FileTransfer base. In other states the stream given to Attach is kept, and WriteSegment
 * writes each chunk to it as UTF-8 bytes with no separator added, in state 20 only. Attach must
 * run before WriteSegment, or WriteSegment throws. The hiding GetRetryCount disposes the base and
 * then closes the kept stream.
 */
namespace AS2Connector34y
{
   using System;
   using System.Collections;
   using MelmeTro;
   using StreamWrapper = QuadeRix.StreamWrapper;

   public class VdaWriter:As2FileTransfer
   {
      private int m_CurrentState;
      private StreamWrapper m_OutStream;
      private StreamAdapter.StreamState m_Warnings;

      public int GetState()
      {
         // When idle, the state is read from the base retry count, and SetState keeps that count
         // in step.
         return (IsIdle())?base.GetRetryCount():m_CurrentState;
      }
      
      public void SetState(int states)
      {
         m_CurrentState = states;
         if(IsIdle())
         {
            SetRetryLimit(states);
         }

      }

      public void WriteSegment(string chunk)
      {

         if(m_CurrentState != 20 || m_OutStream == null)
         {
            throw new TaskException("Invalid VDA writer.");
         }
         
         try
         {
            // The chunk is written exactly as given, so callers must include any line endings
            // themselves.
            m_OutStream.Write(FileHelper.GetUtf8Bytes(chunk));
         }catch(System.IO.IOException e)
         {
            // IOException is wrapped so that callers see a TaskException with the underlying
            // message.
            throw new TaskException("Write VDA error: "+FileHelper.ExceptionMessage(e));
         }
      }

      internal void Attach(StreamWrapper inStream)
      {
         if(IsIdle())
         {
           SendStream((System.IO.Stream)inStream);
         }else
         {
           // Any state other than 0 or 1 keeps the stream, but only state 20 lets WriteSegment use
           // it.
           m_OutStream = inStream;
         }
      }

      /// <summary>
      /// Hides the base GetRetryCount; any IOException from closing the stream is discarded after
      /// Dispose has run.
      /// </summary>
      public new void GetRetryCount()
      {
         Dispose();
         if(m_OutStream != null)
         {
            try
            {
               m_OutStream.Close();
            }catch(System.IO.IOException)
            {
            }
         }
      }


      public bool IsIdle()
      {
         return m_CurrentState == 0 || m_CurrentState == 1;
      }

      public override void WriteDetailed(int sourcePosition, string source, int sourceLine, string errorClass, string code, string message,int severity)
      {   
         base.WriteDetailed(sourcePosition,source,sourceLine,errorClass,code,message,severity);
         // The base handler runs first; only the position, source and line number are kept as
         // warning text.
         m_Warnings.Errors.Add(sourcePosition+": "+source+" ("+sourceLine+")");
      }
	
	   public void WriteWarnings(RSBContext context)
      {
         try
         {
            for (int Index=0; Index < m_Warnings.Errors.GetSize(); Index++)
            {
               context.SetOutput("edi:warning#", m_Warnings.Errors.GetValue(Index));
            }
         
         }finally
         {
            // Cleared in finally so that a failed output does not send the same warnings again.
            m_Warnings.Errors.Clear();
         }

      }

      public VdaWriter()
      {
         m_Warnings = new StreamAdapter.StreamState();
         m_Warnings.Errors = new TypedArrayList<string>();
         m_CurrentState = 0;
         m_OutStream = null;
      }

      internal static int IndexOfItem<T0, T1>(T0 list, T1 item, int check, int key) where T0 : ArrayList
      {
         return list.IndexOf(item);
      }

      internal static bool TryParseLong<T0>(T0 text, ref long value, short check, char key) where T0 : class
      {
         return long.TryParse(text as string, out value);
      }
   }
}
