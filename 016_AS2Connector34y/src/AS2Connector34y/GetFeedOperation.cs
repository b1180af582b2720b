/*
 * Reads data from an open EDI reader into output items, chosen by an xpath input. When the reader
 * is in state 20, one fixed-width slice is read through ReadNext and the xpath is used as its
 * index string. Otherwise the xpath names a node. Every repeat of that node is walked in turn: a
 * segment (type 8) is read one child record at a time, and any other type is read as a single
 * record. Each segment or record is pushed as its own item with its warnings.
 */
namespace AS2Connector34y
{
   using System;
   using System.Text;
   using MelmeTro;

   public class GetFeedOperation:EdiHandleManager,RSBOperation
   {
      public string Info()
      {
         return "<rsb:info desc='Gets a feed from an X12, VDA or EDIFACT Document. '> <input name='handle' desc='The handler of the specified EDI reader or writer.' required='true'/><input name='xpath' desc='The xpath of the specified segment' required='true'/><input name='reportinvalidxpath' desc='The xpath of the specified segment' default='false'/><output name='edi:*' desc='EDI elements and components value.' /><output name='edi:xpath' desc='Current xpath.' /><output name='edi:warning#' desc='The warnings of the specified EDI reader or writer.' /></rsb:info>";
      }

      public void Exec(RSBContext context)
      {

         Object Source = GetReaderFromContext(context);
         string xpath = context.GetInput("xpath");
         if(((VdaReader)Source).CurrentState() == 20)
         {
            context.SetOutput("edi:value",((VdaReader)Source).ReadNext(xpath));
            context.SetOutput("edi:xpath",xpath);
            ((VdaReader)Source).WriteWarnings(context);
            context.PushItem();
         }else
         {
            // The trailing slash is removed so that "hasXPath=" and getXPath both see a path like
            // "N1". getXPath would otherwise build "N1/[2]".
            if(xpath.EndsWith("/"))
            {
               xpath = xpath.Substring(0,xpath.Length-1);
            }

            // An xpath that does not exist ends the call with no output, unless reportinvalidxpath
            // is true. In that case SetPath is left to deal with the bad path.
            if(!FileHelper.ParseBool(((VdaReader)Source).Lookup("hasXPath="+xpath), false) && !FileHelper.ParseBool(context.GetInput("reportinvalidxpath"), false))
            {
               return; 
            }
            ((VdaReader)Source).SetPath(xpath);
            // The node type is read once, from the first match, and is used for every later
            // repeat.
            int SegmentType = ((VdaReader)Source).GetBufferSize();

            int count = 1;
            string currentPath = xpath;
            for(;;)
            {
               if(!FileHelper.ParseBool(((VdaReader)Source).Lookup("hasXPath="+currentPath), false))
               {
                  break;
               }
               ((VdaReader)Source).SetPath(currentPath);
               if(SegmentType == 8)
               {
                  readSegment(context,((VdaReader)Source));
               }else
               {
                  readRecord(context, (VdaReader)Source, true);
               }
               // Builds the next repeat: with xpath "N1", the first pass reads "N1", then count 1
               // gives "N1[2]", then "N1[3]", until hasXPath fails.
               currentPath = getXPath(xpath,count++);
               // An xpath that already ends in an index such as "N1[2]" names exactly one node, so
               // the loop stops after one pass.
               if(xpath.EndsWith("]"))
               {
                  break;
               }
            }
         }
      }

      /// <summary>
      /// Writes every item of the current record. An item whose GetItemValue count is above zero is
      /// treated as composite and gives one output per component, named "edi:" + item + "_" +
      /// component. Any other item gives a single "edi:" + item output. needAnwers is false when
      /// readSegment calls this, so the whole segment is pushed once and not once per record.
      /// </summary>
      private void readRecord(RSBContext context, VdaReader Source, bool needAnwers)
      {
         for(int Index=0; Index < Source.GetItemCount(); Index++)
         {
            IComparable name = Source.GetItemLabel(Index);
            int eleCount = Source.GetItemValue(Index);
            if(eleCount > 0)
            {
               for(int Tlc=0; Tlc < eleCount; Tlc++)
               {
                  Source.SetItemValue(Index,Tlc);
                  object cmpName = Source.GetItemName(Index);
                  context.SetOutput("edi:"+name+"_"+cmpName,Source.GetItemText(Index));
               }
            }else
            {
               context.SetOutput("edi:"+name,Source.GetItemDescription(Index));
            }
         }
         if(needAnwers)
         {
            Source.WriteWarnings(context);
            context.SetOutput("edi:xpath",Source.GetLastError());
            context.PushItem();
         }
      }

      /// <summary>
      /// GetLastError is used here as the current path. Each child is addressed by position through
      /// readRecordName, and a child that is not of type 7 stops the read with "Unknown segment.".
      /// </summary>
      private void readSegment(RSBContext context, VdaReader Source)
      {
         IComparable name = Source.GetLastError();
         int eleCount = Source.GetCount();
         for(int Index=0; Index < eleCount; Index++)
         {
            IComparable recordName = readRecordName(((string)name),Index);
            Source.SetPath((string)recordName);
            int type = Source.GetBufferSize();
            if(type == 7)
            {
               readRecord(context, Source, false);
            }else
            {
               throw new TaskException("Unknown segment.");
            }
         }
         Source.WriteWarnings(context);
         context.SetOutput("edi:xpath",((string)name));
         context.PushItem();
      }

      private string readRecordName(string parentName, int Index)
      {
         // Example: parent "LOOP" with Index 0 gives "LOOP/[1]". Children are 1-based while Index
         // is 0-based.
         if(!parentName.EndsWith("/"))
         {
            parentName = parentName+"/";
         }
         object name = parentName+"["+(Index+1)+"]";
         return (string)name;
      }

      private string getXPath(string xpath, int count)
      {
         if(xpath.EndsWith("/"))
         {
            xpath = xpath.Substring(0,xpath.Length-1);
         }
         Object xpath_nth = new StringBuilder();
         ((StringBuilder)xpath_nth).Append(xpath).Append("[").Append(count+1).Append("]");
         return xpath_nth.ToString();
      }

      /// <summary>
      /// Only the key size is set; check and key are ignored.
      /// </summary>
      internal static void SetKeySize<T0>(T0 algorithm, int size, char check, int key) where T0 : System.Security.Cryptography.AsymmetricAlgorithm
      {
         algorithm.KeySize = size;
      }
   }
}
