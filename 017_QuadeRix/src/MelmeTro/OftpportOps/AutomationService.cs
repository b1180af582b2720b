/*
 * Lists the OFTP ports under the data path and, for each whose automationenabled value parses as
 * true, calls SendFile through the context with an item carrying the port id, isauto TRUE and file
 * *. A failure on one port is logged with its id and the loop moves on to the next.
 */
using System;
using System.Collections;
using MelmeTro;
using QuadeRix;
namespace MelmeTro.OftpportOps
{
 public class AutomationService : RSBOperation
 {
  public string Info() 
  {
   return "<rsb:info desc='Automatically transfer files.'></rsb:info>";
  }
  public void Exec(RSBContext context) 
  {
   string _arg34 = DbHelper.ReadDataPath(context);
   object _list1_cur = Port2.ListPorts(_arg34,"OFTP");
   IEnumerator _list1_coll = (IEnumerator)MySqlKeys.GetItemEnumerator<ArrayList>(_list1_cur as TypedList<Port2>, 814, 894);
   IDisposable _list1_disp = (IDisposable) (_list1_coll as IDisposable);
   try {
    while(_list1_coll.MoveNext()) {
     Port2 _automation1 = (Port2)_list1_coll.Current;
     if(FileUtils.ParseBool(_automation1.GetValue("automationenabled"), false))
     {
      
      try
      {
       object _arg830 = context.CreateItem();
       ((RSBItem)_arg830).SetAttr("portId",_automation1.GetPortId());
       ((RSBItem)_arg830).SetAttr("isauto","TRUE");
       ((RSBItem)_arg830).SetAttr("file","*");
       
       
       context.Call((RSBOperation)new SendFile(), (RSBItem)_arg830);
       
       
       
      }
      catch(System.Exception _ex1)
      {
       
       System.Exception _arg831 = _ex1;
       string _arg93 = FileUtils.ExceptionMessage(_arg831);
       // RSBException failures get their composed error text, in brackets, put before the message.
       if(_arg831 is RSBException)
       {
        _arg93 = "[" + ConnectionEventSink2.ComposeErrorText<RSBException>((RSBException)_arg831, 749, 739) + "] " + _arg93;
       }
       ((RSBLogService)context.GetService("log.service")).LogError("Unable to send files to [" + _automation1.GetPortId() + "]: " + _arg93);
      }
     }
    }
   } finally {
    // The as cast leaves null when the enumerator is not disposable, hence the check.
    if(_list1_disp != null) {
     _list1_disp.Dispose();
    }
   }
  }

  internal static double PickLarger(double first, double second, char key1, int key2) {
   return Math.Max(first, second);
  }

  internal static int ResolveIndex(IntPtr address, int key1, char key2) {
   // ToInt32 throws OverflowException when a 64-bit address does not fit in an int.
   return address.ToInt32();
  }
 }
}
