/*
 * Reads a VDA document in one of two modes, chosen by m_CurrentState. States 0 and 1 count as
 * idle, and state, status and stream handling go to the As2Session base. State 20 is raw mode. In
 * raw mode, Load reads the whole stream as UTF-8 and splits it on "\n" into itemNames. ReadNext
 * then returns fixed-width slices, using pendingCount as the line cursor and timeoutSeconds as the
 * column cursor. Problems are collected in m_Warnings, and WriteWarnings empties that list into
 * the context.
 */
namespace AS2Connector34y
{
   using System;
   using MelmeTro;
   using StreamWrapper = QuadeRix.StreamWrapper;

   public class VdaReader:As2Session
   {

      private int m_CurrentState;
      private BlockCipherTransform.CachedValue m_Warnings;

      public int CurrentState()
      {
         return (IsIdle())?GetStatus():m_CurrentState;
      }
      
      public void SetState(int states)
      {
         m_CurrentState = states;
         if(IsIdle())
         {
            SetRetryCount(states);
         }
      }

      public string ReadNext(string index)
      {
         int[] _index = new int[3];
         int elementIndex,componentIndex,length;

         // ReadNext works only in raw mode after Load has filled itemNames.
         if(m_CurrentState != 20 || itemNames == null)
         {
            throw new TaskException("No VDA data.");
         }
         ParseIndex(index,_index);

         // A line index of -1 means the line was left out of the index string, so reading
         // continues on the cursor's line.
         elementIndex = _index[0] > -1 ? _index[0] : pendingCount;
         if(elementIndex >= itemNames.Length)
         {
            // Running past the end is reported as a warning and gives null. It does not throw.
            m_Warnings.Value.Add("No more line. Count is "+itemNames.Length+", Index is "+elementIndex+"."
            );
            return null;  
         }

         string line = itemNames[elementIndex];

         componentIndex = _index[1] > -1 ? _index[1] : timeoutSeconds;
         if(componentIndex >= line.Length)
         {
            m_Warnings.Value.Add("No more data. Count is "+line.Length+", Index is "+componentIndex+".");
            return null;
         }
         
         length = _index[2];
         // A request that is too long is cut short. For example, on an 8-character line, "5!6"
         // warns and returns the 3 characters from column 5.
         if(componentIndex+length > line.Length)
         {
            m_Warnings.Value.Add("No enough data. Length is "+line.Length+", Index is "+
            componentIndex+", Length is "+length+".");
            length = line.Length - componentIndex;
         }
         
         string answer = line.Substring(componentIndex,length);

         pendingCount = elementIndex;
         timeoutSeconds = componentIndex+length;
         if(timeoutSeconds == line.Length)
         {
            timeoutSeconds = 0;
            pendingCount++;
         }
         return answer;
      }

      internal void Load(StreamWrapper inStream)
      {
         if(IsIdle())
         {
            SendStream((System.IO.Stream)inStream);
         }else if(m_CurrentState == 20)
         {
            try
            {
               // The split is on "\n" only, so a carriage return before it stays in the line and
               // counts toward its length.
               itemNames = FileHelper.SplitByString(FileHelper.BytesToUtf8String(FileHelper.ReadToEnd(inStream)), false, "\n");
            }catch(RSBException e)
            {
               throw new TaskException("Cannot parse VDA: "+FileHelper.ExceptionMessage(e));
            }
         }
      }


      public void Close()
      {
         Dispose();
      }


      public bool IsIdle()
      {
         return m_CurrentState == 0 || m_CurrentState == 1;
      }
         
      /// <summary>
      /// Parses "line:column!length" into array as [line, column, length]. A part that is left out
      /// or is not a number becomes -1. For example, "3!10" gives [-1, 3, 10]. The length is
      /// required: "2:" or "2:5!" throws, as does a null or empty string.
      /// </summary>
      public static void ParseIndex(string index,int[] array)
      {
         if(FileHelper.IsNullOrEmpty(index))
         {
            throw new TaskException("Invalid Index String.");
         }
         array[0] = array[1] = array[2] = -1;
         int i =  index.IndexOf(':');
         if(i >= 0)
         {
            array[0] = FileHelper.ParseIntOrDefault(index.Substring(0,i),-1);
            index = index.Substring(i+1);
         }
         
         i = index.IndexOf('!');
         if(i >= 0)
         {
            array[1] = FileHelper.ParseIntOrDefault(index.Substring(0,i),-1);
            index = index.Substring(i+1);
         }
         
         array[2] = FileHelper.ParseIntOrDefault(index,-1);
         if(array[2] == -1)
         {
            throw new TaskException("Invalid Index String.");
         }
      }

	  public override void ReportRecord(int sourcePosition, string source, int sourceLine, string errorClass, string code, string message, string sample,int severity)
	  {   
		 base.ReportRecord(sourcePosition,source,sourceLine,errorClass,code,message,sample,severity);
         // The base handler runs first; only the position, source and line number are kept as
         // warning text.
         m_Warnings.Value.Add(sourcePosition+": "+source+" ("+sourceLine+")");
      }

      public void WriteWarnings(RSBContext context)
      {
         try
         {
            for (int Index=0; Index < m_Warnings.Value.GetSize(); Index++)
            {
               context.SetOutput("edi:warning#", m_Warnings.Value.GetValue(Index));
            }
         
         }finally
         {
         // The list is cleared even if SetOutput throws, so warnings are never written twice.
         m_Warnings.Value.Clear();
         }

      }

      public VdaReader()
      {
         m_Warnings.Value = new TypedArrayList<string>();
         m_CurrentState = 0;
         pendingCount = 0;
         timeoutSeconds = 0;
         itemNames = null;
      }

      internal static byte[] ToBytes<T0>(T0 stream, short check, char key) where T0 : System.IO.MemoryStream
      {
         // Returns the stream's bytes; check and key are ignored.
         return stream.ToArray();
      }

      internal static void SetLastWriteTime<T0>(T0 info, DateTime time, short check, short key) where T0 : System.IO.FileSystemInfo
      {
         // Only LastWriteTime is set; the trailing arguments are ignored.
         info.LastWriteTime = time;
      }
   }
}
