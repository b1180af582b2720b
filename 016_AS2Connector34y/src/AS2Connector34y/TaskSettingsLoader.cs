/*
 * Loads a table of TaskInfo entries from settings text that is fetched through FileHelper.Q and
 * FileHelper.Rj. The node at sKey is walked by 1-based position ("sKey/[1]/", "sKey/[2]/", ...).
 * Each child is loaded into a TaskInfo from that child's selected string and stored under the
 * child's GetBaseUri name. If sKey is not present, an empty table is returned.
 */
namespace AS2Connector34y
{
   using System;
   using MelmeTro;


   public class TaskSettingsLoader
   {
      
      protected internal static char[] Characters = new char[]{'P','L','A','C','E','H','O','L','D','E','R'};
      public string TasksSection= "Tasks";
      public string SettingsSection = "Settings";
      public bool IsEnabled=false;
      protected internal TextBuilder Builder = new TextBuilder();

      public void WriteWarning(RSBContext context, string warning)
      {
         // The output name here is "warning#", not the "edi:warning#" used by the readers and
         // writers.
         context.SetOutput("warning#",warning); 
      }

      public static ObjectHashtable LoadSettings(RSBContext context,String sKey,String sRow)
      {
         Object tasks = FileHelper.Rj(FileHelper.Q(context,sRow));
         Object m_sm = new NamespaceReader(context,(string)tasks);
         
         Object task = new ObjectHashtable();
         if(((NamespaceReader)m_sm).HasXPath(sKey))
         {
            ((NamespaceReader)m_sm).SetPath(sKey);
            int n=((NamespaceReader)m_sm).NodeCount();
            for (int i = 1; i <= n; i++)
            {
               Object sTask=sKey+"/["+i+"]/";

               ((NamespaceReader)m_sm).SetPath((string)sTask);
               Object name = ((NamespaceReader)m_sm).GetBaseUri();
               Object jobs = new TaskInfo();

               ((TaskInfo)jobs).Load(context,((NamespaceReader)m_sm).SelectString((string)sTask));
               ((ObjectHashtable)task).SetValue((string)name,(TaskInfo)jobs);
            }
         }
         return (ObjectHashtable)task;
      }

   }
}
