/*
 * Declares what an operation sees while it runs: its input, output and meta items, and input and
 * output attributes read or set by name and index. It can also push result items and call other
 * feeds, by name or as an RSBOperation, either synchronously or asynchronously. Finally, it gives
 * access to named services and objects.
 */
using System;

namespace MelmeTro {
 public interface RSBContext {

  RSBItem GetInputItem();
  RSBItem GetOutputItem();
  RSBItem GetMetaItem();
  
  /// <summary>
  /// Attribute values can repeat, so the count tells how many indexes GetInput(attr, index) can
  /// address.
  /// </summary>
  int GetInputCount(String attr);
  
  String GetInput(String attr);
  
  String GetInput(String attr, int index);
 
  void SetOutput(String attr, String value);
  
  void SetOutput(String attr, String value, int index);
 
  void Clear(String prefix);
  
  RSBItem CreateItem();
  
  void PushItem();
   
  void PushItem(String title, String description);
     
  String MapPath(String path);
 
  void Call(String feed);
  
  void Call(String feed, RSBItem inputItem);
 
  void Call(String feed, RSBItem inputItem, RSBCallback cb);
  
  /// <summary>
  /// Each Call and CallAsync overload adds, in this order, an input item, a callback for the
  /// resulting items, an output item and a meta item.
  /// </summary>
  void Call(String feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem);
  
  void Call(String feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem, RSBItem metaItem);
 
  void CallAsync(String feed);
   
  void CallAsync(String feed, RSBItem inputItem);
  
  void CallAsync(String feed, RSBItem inputItem, RSBCallback cb);
 
  void CallAsync(String feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem);
  
  void CallAsync(String feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem, RSBItem metaItem);
  
  /// <summary>
  /// GetFeed returns the resulting items as an array, where Call hands them to a callback.
  /// </summary>
  RSBItem[] GetFeed(String url, RSBItem inputItem);
    
  RSBItem[] GetFeed(String url, RSBItem inputItem, RSBItem metaItem);
    
  Object GetService(String name);   
 
  void Call(RSBOperation feed);
  
  void Call(RSBOperation feed, RSBItem inputItem);
  
  void Call(RSBOperation feed, RSBItem inputItem, RSBCallback cb);
  
  void Call(RSBOperation feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem);
  
  RSBItem[] GetFeed(RSBOperation feed, RSBItem inputItem);
  
  RSBItem[] GetFeed(RSBOperation feed, RSBItem inputItem, RSBItem metaItem);
  
  Object GetObject(String objName);

  void SetObject(String objName, Object objVal);
    
  /// <summary>
  /// Iterate hands the items out through an RSBIterator instead of as one array.
  /// </summary>
  RSBIterator Iterate(RSBOperation feed, RSBItem inputItem);
    
  RSBIterator Iterate(String feed, RSBItem inputItem);

}
}
