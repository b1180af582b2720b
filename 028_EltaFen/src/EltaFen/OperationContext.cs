/*
 * Adapts a BusContext to the MelmeTro.RSBContext scripting interface. All items live in one shared
 * LoaderState: primaryPaths is the input item, extraPaths the output item, secondaryPaths the meta
 * item and options the responder. Scripts read inputs from primaryPaths, write outputs to
 * extraPaths and push them to the responder. They can also invoke other operations by name or by
 * operation object, synchronously or asynchronously. Synchronous calls replace missing items with
 * fresh empty ones, accept only RssBusItem instances and insist that output and meta targets are
 * writable.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;

namespace EltaFen {

  internal sealed class OperationContext : MelmeTro.RSBContext {
    private const string MissingOperationMessage = "The operation must be specified.";
    /// <summary>
    /// Every accessor dereferences a slot of this state without a null check, so a slot left null
    /// by construction makes the matching members throw NullReferenceException.
    /// </summary>
    private AssemblyTypeDiscoverer.LoaderState state;
    /// <summary>
    /// The context is popped in a fixed order: scope, item, output, responder. Scope data becomes
    /// the writable output item, item data the input item (not marked writable) and output data the
    /// writable meta item. Any pop that is not FeedData leaves its slot null.
    /// </summary>
    public OperationContext(BusContext context) {
      state = new AssemblyTypeDiscoverer.LoaderState();
      state.options = null;
      state.context = null;
      state.primaryPaths = null;
      state.secondaryPaths = null;
      state.extraPaths = null;
      state.context = context;
      FeedData data = context.PopScope() as FeedData;
      if (data != null) {
        state.extraPaths = (RssBusItem)new RssBusItem(data);
        state.extraPaths.SetWritable(true);
      }
      data = context.PopItem() as FeedData;
      if (data != null) {
        state.primaryPaths = (RssBusItem)new RssBusItem(data);
      }
      data = context.PopOutput() as FeedData;
      if (data != null) {
        state.secondaryPaths = (RssBusItem)new RssBusItem(data);
        state.secondaryPaths.SetWritable(true);
      }
      state.options = context.PopResponder() as FeedBase;
    }
    /// <summary>
    /// Output and meta are marked writable in place, so passing null for either throws
    /// NullReferenceException here, while a null input or handler is simply stored.
    /// </summary>
    public OperationContext(BusContext context, RssBusItem input, RssBusItem output, RssBusItem meta, FeedBase handler) {
      state = new AssemblyTypeDiscoverer.LoaderState();
      state.options = null;
      state.context = null;
      state.primaryPaths = null;
      state.secondaryPaths = null;
      state.extraPaths = null;
      state.context = context;
      state.extraPaths = output;
      state.extraPaths.SetWritable(true);
      state.primaryPaths = input;
      state.secondaryPaths = meta;
      state.secondaryPaths.SetWritable(true);
      state.options = handler;
    }
    public void AddAttribute(string name, string value) {
      state.extraPaths.AppendAttr(name, value);
    }
    /// <summary>
    /// The plain form passes null for input, handler, output and meta.
    /// </summary>
    public void Call(string name) {
      if (name == null) {
        throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
      }
      state.context.InvokeNamed(name, null, null, null, null);
    }
    public void Call(MelmeTro.RSBOperation operation) {
      if (operation == null) {
        throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
      }
      state.context.InvokeOperation(operation, null, null, null, null);
    }
    /// <summary>
    /// Every CallAsync overload forwards to the five-argument form and fills the arguments it lacks
    /// with null.
    /// </summary>
    public void CallAsync(string name) {
      CallAsync(name, null, null, null, null);
    }
    public void Call(MelmeTro.RSBOperation operation, MelmeTro.RSBItem input) {
      CallWithItem(null, operation, input);
    }
    public void Call(string name, MelmeTro.RSBItem input) {
      CallWithItem(name, null, input);
    }
    /// <summary>
    /// A null input becomes an empty RssBusItem, so the invoked operation always gets FeedData from
    /// GetItem; any other RSBItem implementation is rejected with an RSBException.
    /// </summary>
    public void CallWithItem(string name, MelmeTro.RSBOperation operation, MelmeTro.RSBItem input) {
      MelmeTro.RSBItem item = null;
      if (name == null && operation == null) {
        throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
      }
      if (input == null)
        input = new RssBusItem(new FeedData());
      if (input is RssBusItem)
        item = (RssBusItem)input;
      else
        throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid RSSBus item.");
      // When both a name and an operation are supplied, the name is used and the operation is
      // ignored.
      if (name != null) {
        state.context.InvokeNamed(name, ((RssBusItem)item).GetItem(), null, null, null);
      } else {
        state.context.InvokeOperation(operation, ((RssBusItem)item).GetItem(), null, null, null);
      }
    }
    public void CallAsync(string name, MelmeTro.RSBItem input) {
      CallAsync(name, input, null, null, null);
    }
    public void Call(string name, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback) {
      this.CallWithCallback(name, null, input, callback);
    }
    public void Call(MelmeTro.RSBOperation operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback) {
      this.CallWithCallback(null, operation, input, callback);
    }
    /// <summary>
    /// Applies the same input rules as CallWithItem, then wraps the callback, even a null one, in a
    /// FeedItemHandler that is passed as the handler argument.
    /// </summary>
    public void CallWithCallback(string name, MelmeTro.RSBOperation operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback) {
      MelmeTro.RSBItem item = null;
      object handler = null;
      if (name == null && operation == null) {
        throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
      }
      if (input == null)
        input = new RssBusItem(new FeedData());
      if (input is RssBusItem)
        item = (RssBusItem)input;
      else
        throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid RSSBus item.");
      handler = new FeedItemHandler(callback);
      if (name != null) {
        state.context.InvokeNamed(name, ((RssBusItem)item).GetItem(), (FeedBase) handler, null, null);
      } else {
        state.context.InvokeOperation(operation, ((RssBusItem)item).GetItem(), (FeedBase) handler, null, null);
      }
    }
    public void CallAsync(string name, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback) {
      CallAsync(name, input, callback, null, null);
    }
    public void Call(string name, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output) {
      CallWithOutput(name, null, input, callback, output);
    }
    public void Call(MelmeTro.RSBOperation operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output) {
      CallWithOutput(null, operation, input, callback, output);
    }
    /// <summary>
    /// A null output is replaced by a fresh writable item. A supplied output must already be
    /// writable, so the input item built by the first constructor, which is never marked writable
    /// there, is refused as an output target.
    /// </summary>
    public void CallWithOutput(string name, MelmeTro.RSBOperation operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output) {
      object inputItem = null;
      MelmeTro.RSBItem outputItem = null;
      object handler;
      if (name == null && operation == null) {
        throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
      }
      if (input == null)
        input = new RssBusItem(new FeedData());
      if (output == null) {
        output = new RssBusItem(new FeedData());
        ((RssBusItem)output).SetWritable(true);
      }
      if (input is RssBusItem)
        inputItem = (RssBusItem)input;
      else
        throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid RSSBus item.");
      if (output is RssBusItem)
        outputItem = (RssBusItem)output;
      else
        throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid RSSBus item.");
      if (!((RssBusItem)outputItem).IsWritable())
        throw new MelmeTro.RSBException("rsb:call", "Input item cannot be used as an output item for another operation.");
      handler = null;
      handler = new FeedItemHandler(callback);
      if (name != null) {
        state.context.InvokeNamed(name, ((RssBusItem)inputItem).GetItem(), (FeedBase) handler, ((RssBusItem)outputItem).GetItem(), null);
      } else {
        state.context.InvokeOperation(operation, ((RssBusItem)inputItem).GetItem(), (FeedBase) handler, ((RssBusItem)outputItem).GetItem(), null);
      }
    }
    public void CallAsync(string name, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output) {
      CallAsync(name, input, callback, output, null);
    }
    public void Call(string name, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output, MelmeTro.RSBItem meta) {
      this.CallWithTwoOutputs(name, null, input, callback, output, meta);
    }
    public void CallOperationWithOutputs(MelmeTro.RSBOperation operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output, MelmeTro.RSBItem meta) {
      this.CallWithTwoOutputs(null, operation, input, callback, output, meta);
    }
    /// <summary>
    /// The meta item follows the output rules: created writable when null, required to be an
    /// RssBusItem and required to be writable. Every check runs before invocation, so one rejected
    /// item means the operation is never started.
    /// </summary>
    public void CallWithTwoOutputs(string name, MelmeTro.RSBOperation operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output, MelmeTro.RSBItem meta) {
      MelmeTro.RSBItem inputItem = null;
      MelmeTro.RSBItem outputItem = null;
      MelmeTro.RSBItem metaItem = null;
      object handler;
      if (name == null && operation == null) {
        throw new MelmeTro.RSBException("rsb:call", "The operation must be specified.");
      }
      if (input == null)
        input = new RssBusItem(new FeedData());
      if (output == null) {
        output = new RssBusItem(new FeedData());
        ((RssBusItem)output).SetWritable(true);
      }
      if (meta == null) {
        meta = new RssBusItem(new FeedData());
        ((RssBusItem)meta).SetWritable(true);
      }
      if (input is RssBusItem)
        inputItem = (RssBusItem)input;
      else
        throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid RSSBus item.");
      if (output is RssBusItem)
        outputItem = (RssBusItem)output;
      else
        throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid RSSBus item.");
      if (meta is RssBusItem)
        metaItem = (RssBusItem)meta;
      else
        throw new MelmeTro.RSBException("rsb:call", "The input item used with the call is not a valid RSSBus item.");
      if (!((RssBusItem)outputItem).IsWritable())
        throw new MelmeTro.RSBException("rsb:call", "Input item cannot be used as an output item for another operation.");
      if (!((RssBusItem)metaItem).IsWritable())
        throw new MelmeTro.RSBException("rsb:call", "Input item cannot be used as an output item for another operation.");
      handler = null;
      handler = new FeedItemHandler(callback);
      if (name != null) {
        state.context.InvokeNamed(name, ((RssBusItem)inputItem).GetItem(), (FeedBase) handler, ((RssBusItem)outputItem).GetItem(), ((RssBusItem)metaItem).GetItem());
      } else {
        state.context.InvokeOperation(operation, ((RssBusItem)inputItem).GetItem(), (FeedBase) handler, ((RssBusItem)outputItem).GetItem(), ((RssBusItem)metaItem).GetItem());
      }
    }
    /// <summary>
    /// Unlike the synchronous forms, this one accepts only a name, passes null items through as
    /// null instead of replacing them and hands the callback to InvokeCallback unwrapped. Arguments
    /// that are not RssBusItem fail at the cast with InvalidCastException rather than an
    /// RSBException.
    /// </summary>
    public void CallAsync(string name, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output, MelmeTro.RSBItem meta) {
      object inputData, outputData, metaData;
      if (name == null) {
        throw new MelmeTro.RSBException("rsb:callasync", "The operation must be specified.");
      }
      inputData = null;
      outputData = null;
      metaData = null;
      if (input != null) {
        inputData = ((RssBusItem)input).GetItem();
      }
      if (output != null) {
        outputData = ((RssBusItem)output).GetItem();
      }
      if (meta != null) {
        metaData = ((RssBusItem)meta).GetItem();
      }
      // Writability is checked only for items actually supplied; a null output or meta is not
      // checked.
      if (output != null && !((RssBusItem)output).IsWritable())
        throw new MelmeTro.RSBException("rsb:call", "Input item cannot be used as an output item for another operation.");
      if (meta != null && !((RssBusItem)meta).IsWritable())
        throw new MelmeTro.RSBException("rsb:call", "Input item cannot be used as an output item for another operation.");
      state.context.InvokeCallback(name, (FeedData) inputData, callback, (FeedData) outputData, (FeedData) metaData);
    }
    /// <summary>
    /// Operates on the output item; PushItem calls this with "*" after each push.
    /// </summary>
    public void Clear(string name) {
      state.extraPaths.ClearAttrs(name);
    }
    /// <summary>
    /// Items made here are writable, so they qualify as output or meta targets for the Call
    /// overloads and CallAsync.
    /// </summary>
    public MelmeTro.RSBItem CreateItem() {
      FeedData data = new FeedData();
      RssBusItem item = new RssBusItem(data);
      item.SetWritable(true);
      RssBusItem result = item;
      return result;
    }
    public MelmeTro.RSBItem MergeItems(MelmeTro.RSBItem[] items) {
      FeedData data = new FeedData();
      ArrayList list;
      if (items != null) {
        list = new ObjectList();
        for (int index = 0; index < items.Length; index++) {
          if (items[index] != null)
            list.Add(items[index]);
        }
      }
      RssBusItem item = new RssBusItem(data);
      item.SetWritable(true);
      RssBusItem result = (RssBusItem) item;
      return result;
    }
    public BusContext GetSession() {
      return state.context;
    }
    /// <summary>
    /// The FeedCache is built from the context, the string PathStack.m() returns and the operation
    /// name. With no meta argument, GetFeedItems copies the feed's leading entry into this
    /// context's meta item.
    /// </summary>
    public MelmeTro.RSBItem[] GetFeed(string name, MelmeTro.RSBItem input) {
      FeedCache feed = new FeedCache(state.context, (string) state.context.PathStack.m(), name);
      MelmeTro.RSBItem[] items = GetFeedItems(feed, input, null);
      return items;
    }
    public MelmeTro.RSBItem[] GetFeed(string name, MelmeTro.RSBItem input, MelmeTro.RSBItem meta) {
      FeedBase feed = new FeedCache(state.context, (string) state.context.PathStack.m(), name);
      MelmeTro.RSBItem[] items = GetFeedItems((FeedCache) feed, input, meta);
      return items;
    }
    /// <summary>
    /// Returns null both when GetAttr yields null and when the value is not a string.
    /// </summary>
    public string GetInput(string name) {
      object value = state.primaryPaths.GetAttr(name);
      return value as string;
    }
    public string GetInput(string name, int index) {
      object value = state.primaryPaths.GetAttr(name, index);
      return value as string;
    }
    /// <summary>
    /// Reads from the input item only; outputs written with SetOutput are not counted here.
    /// </summary>
    public int GetInputCount(string name) {
      int count = state.primaryPaths.GetAttrCount(name);
      return count;
    }
    public MelmeTro.RSBItem GetInputItem() {
      RssBusItem item = state.primaryPaths;
      return item;
    }
    public MelmeTro.RSBItem GetMetaItem() {
      RssBusItem item = state.secondaryPaths;
      return item;
    }
    public MelmeTro.RSBItem GetOutputItem() {
      RssBusItem item = state.extraPaths;
      return item as MelmeTro.RSBItem;
    }
    /// <summary>
    /// A null path short-circuits to null; otherwise the result of ValueConverter.dV for the
    /// context and path is returned, with non-string results turned into null.
    /// </summary>
    public string MapPath(string path) {
      object mapped;
      if (path == null) {
        mapped = null;
      } else {
        mapped = ValueConverter.dV(state.context, path);
      }
      return mapped as string;
    }
    /// <summary>
    /// Passes the output item's FeedData to the responder through options.yD. When the context
    /// option bnz is set, the data first goes through FeedData.i. The finally block runs Clear("*")
    /// whether or not the push throws. The responder slot must be non-null, which the first
    /// constructor does not guarantee.
    /// </summary>
    public void PushItem() {
      try {
        FeedData data = state.extraPaths.GetItem();
        if (state.context.Options.bnz)
            data = (FeedData) FeedData.i(data, true);
        state.options.yD(state.context, data);
      } finally {
        Clear("*");
      }
    }
    /// <summary>
    /// Title and description are written through SetAttr on the output item before the push, so
    /// PushItem's clear removes them afterward.
    /// </summary>
    public void PushItem(string title, string description) {
      state.extraPaths.SetAttr("rss:title", title);
      state.extraPaths.SetAttr("rss:description", description);
      PushItem();
    }
    /// <summary>
    /// Uses SetAttr, whereas AddAttribute goes through AppendAttr on the same output item.
    /// </summary>
    public void SetOutput(string name, string value) {
      state.extraPaths.SetAttr(name, value);
    }
    public void SetOutput(string name, string value, int index) {
      state.extraPaths.SetAttr(name, value, index);
    }
    public object GetService(string name) {
      object service = state.context.CreateServiceByName(name);
      return service;
    }
    public object GetObject(string name) {
      object value = state.context.GetObject(name);
      return value;
    }
    public void SetObject(string name, object value) {
      state.context.SetObject(name, value);
    }
    public MelmeTro.RSBItem[] GetFeed(MelmeTro.RSBOperation operation, MelmeTro.RSBItem input) {
      FeedBase feed = new FeedCache(state.context, (string) state.context.PathStack.m(), operation);
      MelmeTro.RSBItem[] items = GetFeedItems((FeedCache) feed, input, null);
      return items;
    }
    public MelmeTro.RSBItem[] GetFeed(MelmeTro.RSBOperation operation, MelmeTro.RSBItem input, MelmeTro.RSBItem meta) {
      FeedCache feed = new FeedCache(state.context, (string) state.context.PathStack.m(), operation);
      MelmeTro.RSBItem[] items = GetFeedItems(feed, input, meta);
      return items;
    }
    /// <summary>
    /// Runs the feed in append mode. A supplied input marks the feed dynamic and is pushed onto the
    /// context for the merge, then popped in finally even if the merge throws. When t() on the
    /// resulting list exceeds 1, the array holds t()-1 items wrapping v(1) through v(t()-1); for
    /// example, t() of 3 yields two items from v(1) and v(2). Otherwise an empty array is returned.
    /// </summary>
    private MelmeTro.RSBItem[] GetFeedItems(FeedCache feed, MelmeTro.RSBItem input, MelmeTro.RSBItem meta) {
      MelmeTro.RSBItem[] items = new MelmeTro.RSBItem[0];
      MelmeTro.RSBItem[] result;
      feed.feedMode = FeedCache.ModeAppend;
      try {
        if (input != null) {
          feed.isDynamic = true;
          // This push is paired with the TryPopItem in the finally block; both depend on the same
          // input-null test, so they stay balanced.
          state.context.PushItem(((RssBusItem)input).GetItem());
        } else {
          feed.isDynamic = false;
        }
        if (meta == null) {
          feed.Merge(state.context);
        } else {
          feed.Merge(state.context, ((RssBusItem)meta).GetItem());
        }
        ObjectList list = (ObjectList) feed.GetItems();
        if (list != null && list.t() > 1) {
          // Only when the caller gave no meta item is the item built from G(0) copied into this
          // context's meta item; a caller-supplied meta item leaves it untouched.
          if (meta == null) {
            state.secondaryPaths.CopyFrom(new RssBusItem((FeedData) list.G(0)));
          }
          items = new MelmeTro.RSBItem[list.t() - 1];
          for (int index = 1; index < list.t(); index++) {
            items[index - 1] = new RssBusItem((FeedData) list.v(index));
          }
        }
      } finally {
        if (input != null) {
          state.context.TryPopItem();
        }
      }
      result = items;
      return result;
    }
    public MelmeTro.RSBIterator Iterate(MelmeTro.RSBOperation operation, MelmeTro.RSBItem input) {
      ItemIterator iterator = new ItemIterator(this, operation, input);
      return iterator;
    }
    public MelmeTro.RSBIterator Iterate(string name, MelmeTro.RSBItem input) {
      ItemIterator iterator = new ItemIterator(this, name, input);
      return iterator as MelmeTro.RSBIterator;
    }
    internal static void ImportKey<T0>(T0 rsa, RSAParameters parameters, int check1, int check2) where T0 : RSA {
      rsa.ImportParameters(parameters);
    }
    internal static long ParseLong<T0>(T0 text, NumberStyles styles, char check1, int check2) where T0 : class {
      // The text argument must be a string or the cast throws InvalidCastException; no format
      // provider is passed, so parsing follows the current culture.
      return long.Parse((string)(object)text, styles);
    }
    internal static void DeleteCertificates(IntPtr store, short check1, char check2) {
      nsoftware.Sys.Internal.Public.CertLib.DeleteCertificatesFromStore(store);
    }
  }
}
