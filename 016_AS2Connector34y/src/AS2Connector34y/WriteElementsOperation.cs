/*
 * Writes the field# inputs through an open writer. In state 20 every field is written as a raw VDA
 * segment. In any other state, the type input decides what happens. A header or segment type uses
 * field 0 with its own writer call; FUNCTIONALGROUPHEADER only calls Finish. The remaining fields
 * then go to SetBody for COMPONENTS, or to SetFileName for every other type. Warnings are written
 * and one item is pushed in each case.
 */
namespace AS2Connector34y
{
   using System;
   using MelmeTro;

   public class WriteElementsOperation:EdiHandleManager,RSBOperation
   {
      public string Info()
      {
         Object info = "<rsb:info desc='Gets a feed from an X12, EDIFACT or VDA Document. '> <input name='handle' desc='The handler of the specified EDI reader or writer.' required='true'/><input name='type' desc='The input EDI element type.' values='INTERCHANGEHEADER,FUNCTIONALGROUPHEADER,TRANSACTIONHEADER,SEGMENT,ELEMENTS,COMPONENTS' required='true'/><input name='field#' desc='The value of the specified EDI element.'/><output name='edi:*' desc='TBD:' /><output name='edi:warning#' desc='The warnings of the specified EDI reader or writer.' /></rsb:info>";
            return (string)info;
      }

      public void Exec(RSBContext context)
      {
         Object Source = GetWriterFromContext(context);
         string mode = context.GetInput("type");
         int inputSize = context.GetInputCount("field");
         int readIndex=0;
         if(((VdaWriter)Source).GetState() == 20)
         {
            // Raw mode ignores the type input and writes fields in order, starting at 0.
            while(readIndex < inputSize)
            {
               ((VdaWriter)Source).WriteSegment(context.GetInput("field",readIndex++));
            }
            ((VdaWriter)Source).WriteWarnings(context);
            context.PushItem();
            return;
         }

         // Types are matched case-sensitively. A type that matches nothing here, such as ELEMENTS,
         // consumes no field first.
         if(string.Equals(mode,"INTERCHANGEHEADER"))
         {
            if(inputSize < 1)
            {
                  throw new TaskException("Not enough data to interchange header");
            }
            ((VdaWriter)Source).AddRecipient(context.GetInput("field",0));
            // field 0 is used up, so the loops below start at field 1.
            readIndex++;
         }else if(string.Equals(mode,"FUNCTIONALGROUPHEADER"))
         {
             ((VdaWriter)Source).Finish();
         }else if(string.Equals(mode,"TRANSACTIONHEADER"))
         {
            if(inputSize < 1)
            {
                  throw new TaskException("Not enough data to interchange header");
            }
            ((VdaWriter)Source).SetSubject(context.GetInput("field",0));
            ((VdaWriter)Source).Abort();
            readIndex++;
         }else if(string.Equals(mode,"SEGMENT"))
         {
            if(inputSize < 1)
            {
               throw new TaskException("Not enough data to interchange header");
            }
            ((VdaWriter)Source).RemoveRecipient(context.GetInput("field",0));
            readIndex++;
         }

         // Example: type SEGMENT with three fields sends field 0 to RemoveRecipient, and fields 1
         // and 2 to SetFileName.
         if(string.Equals((string)mode,"COMPONENTS"))
         {
            while(readIndex < inputSize)
            {
               ((VdaWriter)Source).SetBody(context.GetInput("field",readIndex));
               readIndex++;
            }
         }else
         {
            while(readIndex < inputSize)
            {
               ((VdaWriter)Source).SetFileName(context.GetInput("field",readIndex));
               readIndex++;
            }
         }

         ((VdaWriter)Source).WriteWarnings(context);
         context.PushItem();
      }

      internal static int LastIndexOfText<T0, T1>(T0 text, T1 value, int check, short key) where T0 : class where T1 : class
      {
         // Both values are cast to string. check and key are ignored.
         return ((string)(object)text).LastIndexOf((string)(object)value);
      }

      internal sealed class ElementState
      {
         internal char Value;
      }
   }
}
