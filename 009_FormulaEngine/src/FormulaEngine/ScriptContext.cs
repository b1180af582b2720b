/*
 * Gives scripts an RSBContext view of a FeedContext by wrapping its input, output and meta
 * AttributeItems in FeedItem2, with output and meta marked writable. The Call overloads check
 * their arguments, unwrap the items and pass everything to FeedContext.Execute, with an optional
 * callback writer. PushItem hands the current output to the feed handler and then clears it, so a
 * script fills output, pushes, and repeats. GetFeed runs a named feed through a cached writer and
 * splits its result into meta data and items.
 */
using MelmeTro;
namespace FormulaEngine
{
	internal sealed class ScriptContext: MelmeTro.RSBContext
	{
		/// <summary>
		/// Each wrapper is created only when the context has that item; otherwise its field stays
		/// null.
		/// </summary>
		public ScriptContext (FeedContext context)
		{
			 this.context = context;
			AttributeItem item = context.CurrentOutput ();
			 bool missing = item == null;
			if (!missing) {
				this.output = new FeedItem2 (item);
				this.output.SetWritable (true);
			}
			 item = context.GetInputItem ();
			 missing = item == null;
			if (!missing) {
				this.input = new FeedItem2 (item);
			}
			 item = context.CurrentItem ();
			 missing = item == null;
			if (!missing) {
				this.meta = new FeedItem2 (item);
				this.meta.SetWritable (true);
			}
			 this.handler = context.GetHandler();
		}
		/// <summary>
		/// Output and meta are marked writable here, so both must be non-null; input is stored as
		/// given.
		/// </summary>
		public ScriptContext (FeedContext context, FeedItem2 input, FeedItem2 output, FeedItem2 meta, IFeedHost handler)
		{
			 this.context = context;
			 this.output = output;
			 this.output.SetWritable (true);
			 this.input = input;
			 this.meta = meta;
			 this.meta.SetWritable (true);
			 this.handler = handler;
		}
		public void Call (string operation)
		{
			bool valid = !(operation == null);
			if (!valid) {
				throw new MelmeTro.RSBException ("rsb:call", "The operation name cannot be null.");
			}
			this.context.Execute(operation, null, null, null, null);
		}
		/// <summary>
		/// A null input becomes a new empty item. Only FeedItem2 is accepted, because Execute needs
		/// the wrapped AttributeItem that GetItemData returns.
		/// </summary>
		public void Call (string operation, MelmeTro.RSBItem input)
		{
			FeedItem2 inputItem = null;
			bool valid = !(operation == null);
			if (!valid) {
				throw new MelmeTro.RSBException ("rsb:call", "The operation name cannot be null.");
			}
			valid = !(input == null);
			if (!valid) {
				input = new FeedItem2 (new AttributeItem ());
			}
			valid = !(input is FeedItem2);
			if (!valid) {
				inputItem = (FeedItem2)input;
			} else {
				throw new MelmeTro.RSBException ("rsb:call", "The input item used with the call is not a valid RSSBus item.");
			}
			this.context.Execute(operation, inputItem.GetItemData (), null, null, null);
		}
		/// <summary>
		/// Same checks as the two-argument form; the callback is wrapped in a CallbackItemWriter,
		/// which is passed to Execute as the writer.
		/// </summary>
		public void Call (string operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback)
		{
			FeedItem2 inputItem = null;
			CallbackItemWriter writer = null;
			bool valid = !(operation == null);
			if (!valid) {
				throw new MelmeTro.RSBException ("rsb:call", "The operation name cannot be null.");
			}
			valid = !(input == null);
			if (!valid) {
				input = new FeedItem2 (new AttributeItem ());
			}
			valid = !(input is FeedItem2);
			if (!valid) {
				inputItem = (FeedItem2)input;
			} else {
				throw new MelmeTro.RSBException ("rsb:call", "The input item used with the call is not a valid RSSBus item.");
			}
			writer = new CallbackItemWriter (callback);
			this.context.Execute(operation, inputItem.GetItemData (), writer, null, null);
		}
		/// <summary>
		/// Output must be writable, so an item that was never marked writable is refused; a null
		/// output is replaced by a fresh writable item and always passes.
		/// </summary>
		public void Call (string operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output)
		{
			FeedItem2 inputItem = null;
			FeedItem2 outputItem = null;
			bool valid = !(operation == null);
			if (!valid) {
				throw new MelmeTro.RSBException ("rsb:call", "The operation name cannot be null.");
			}
			valid = !(input == null);
			if (!valid) {
				input = new FeedItem2 (new AttributeItem ());
			}
			valid = !(output == null);
			if (!valid) {
				output = new FeedItem2 (new AttributeItem ());
				((FeedItem2)output).SetWritable (true);
			}
			valid = !(input is FeedItem2);
			if (!valid) {
				inputItem = (FeedItem2)input;
			} else {
				throw new MelmeTro.RSBException ("rsb:call", "The input item used with the call is not a valid RSSBus item.");
			}
			valid = !(output is FeedItem2);
			if (!valid) {
				outputItem = (FeedItem2)output;
			} else {
				throw new MelmeTro.RSBException ("rsb:call", "The input item used with the call is not a valid RSSBus item.");
			}
			valid = outputItem.IsItemWritable ();
			if (!valid) {
				throw new MelmeTro.RSBException ("rsb:call", "Input item cannot be used as an output item for another operation.");
			}
			CallbackItemWriter writer = null;
			writer = new CallbackItemWriter (callback);
			this.context.Execute(operation, inputItem.GetItemData (), writer, outputItem.GetItemData (), null);
		}
		/// <summary>
		/// Input, output and meta are each checked in turn; null ones become fresh empty items, and
		/// output and meta must both be writable.
		/// </summary>
		public void Call (string operation, MelmeTro.RSBItem input, MelmeTro.RSBCallback callback, MelmeTro.RSBItem output, MelmeTro.RSBItem meta)
		{
			FeedItem2 inputItem = null;
			FeedItem2 outputItem = null;
			FeedItem2 metaItem = null;
			bool valid = !(operation == null);
			if (!valid) {
				throw new MelmeTro.RSBException ("rsb:call", "The operation name cannot be null.");
			}
			valid = !(input == null);
			if (!valid) {
				input = new FeedItem2 (new AttributeItem ());
			}
			valid = !(output == null);
			if (!valid) {
				output = new FeedItem2 (new AttributeItem ());
				((FeedItem2)output).SetWritable (true);
			}
			valid = !(meta == null);
			if (!valid) {
				meta = new FeedItem2 (new AttributeItem ());
				((FeedItem2)meta).SetWritable (true);
			}
			valid = !(input is FeedItem2);
			if (!valid) {
				inputItem = (FeedItem2)input;
			} else {
				throw new MelmeTro.RSBException ("rsb:call", "The input item used with the call is not a valid RSSBus item.");
			}
			valid = !(output is FeedItem2);
			if (!valid) {
				outputItem = (FeedItem2)output;
			} else {
				throw new MelmeTro.RSBException ("rsb:call", "The input item used with the call is not a valid RSSBus item.");
			}
			valid = !(meta is FeedItem2);
			if (!valid) {
				metaItem = (FeedItem2)meta;
			} else {
				throw new MelmeTro.RSBException ("rsb:call", "The input item used with the call is not a valid RSSBus item.");
			}
			valid = outputItem.IsItemWritable ();
			if (!valid) {
				throw new MelmeTro.RSBException ("rsb:call", "Input item cannot be used as an output item for another operation.");
			}
			valid = metaItem.IsItemWritable ();
			if (!valid) {
				throw new MelmeTro.RSBException ("rsb:call", "Input item cannot be used as an output item for another operation.");
			}
			CallbackItemWriter writer = null;
			writer = new CallbackItemWriter (callback);
			this.context.Execute(operation, inputItem.GetItemData (), writer, outputItem.GetItemData (), metaItem.GetItemData ());
		}
		/// <summary>
		/// Acts on output only; PushItem calls this with "*" to empty the item after each push.
		/// </summary>
		public void Clear (string name)
		{
			this.output.ClearAttrs (name);
		}
		/// <summary>
		/// New items start writable, so they can be filled and then passed as output or meta to
		/// Call.
		/// </summary>
		public MelmeTro.RSBItem CreateItem ()
		{
			AttributeItem data = new AttributeItem ();
			FeedItem2 item = new FeedItem2 (data);
			item.SetWritable (true);
			MelmeTro.RSBItem result = item;
			return result;
		}
		public FeedContext GetHost ()
		{
			FeedContext result = this.context;
			return result;
		}
		/// <summary>
		/// The writer is built from the value Mz returns on the context's rootStack together with
		/// the feed name, and works in append mode. Item 0 of the result is copied into meta, and
		/// the rest are returned: with 4 items, meta gets item 0 and the array holds 3. With 0 or 1
		/// items, the result is an empty array and meta is left unchanged.
		/// </summary>
		public MelmeTro.RSBItem[] GetFeed (string name, MelmeTro.RSBItem input)
		{
			MelmeTro.RSBItem[] result = new MelmeTro.RSBItem[0];
			CachedFeedWriter writer = new CachedFeedWriter ((string)this.context.rootStack.Mz (), name);
			writer.UpdateMode = CachedFeedWriter.ModeAppend;
			ObjectList3 items;
			MelmeTro.RSBItem[] feed;
			bool flag;
			// When an input is given, it is pushed as the context's input for the feed run, and
			// the finally block pops it even if the run throws. No input means nothing is pushed
			// and nothing is popped.
			try {
				flag = (object)input == null;
				if (!flag) {
					writer.UseQueryString = true;
					this.context.PushInput (((FeedItem2)input).GetItemData ());
				} else {
					writer.UseQueryString = false;
				}
				writer.ProcessFeed (this.context);
				items = writer.GetItems ();
				flag = items == null || !(items.CountItems () > 1);
				if (!flag) {
					this.meta.CopyFrom (new FeedItem2 ((AttributeItem)items.GetItem (0)));
					result = new MelmeTro.RSBItem[items.CountItems () - 1];
					for (int index = 1; index < items.CountItems (); ++index) {
						result [index - 1] = new FeedItem2 ((AttributeItem)items.GetObject (index));
					}
				}
			} finally {
				flag = (object)input == null;
				if (!flag) {
					this.context.TryPopInput ();
				}
			}
			feed = result;
			return feed;
		}
		public string GetInput (string name)
		{
			string result = this.input.GetAttr (name);
			return result;
		}
		public string GetInput (string name, int index)
		{
			string result = this.input.GetAttr (name, index);
			return result;
		}
		public int GetInputCount (string name)
		{
			int result = this.input.GetAttrCount (name);
			return result;
		}
		public MelmeTro.RSBItem GetInputItem ()
		{
			MelmeTro.RSBItem result = this.input;
			return result;
		}
		public MelmeTro.RSBItem GetMetaItem ()
		{
			MelmeTro.RSBItem result = this.meta;
			return result;
		}
		public MelmeTro.RSBItem GetOutputItem ()
		{
			MelmeTro.RSBItem result = this.output;
			return result;
		}
		/// <summary>
		/// A null path returns null without asking RequestHelpers.
		/// </summary>
		public string MapPath (string path)
		{
			string result;
			bool valid = !(path == null);
			if (!valid) {
				result = null;
			} else {
				result = RequestHelpers.ResolvePath (this.context, path);
			}
			return result;
		}
		/// <summary>
		/// When the akv output option is set, the handler receives a new AttributeItem with the
		/// output's name, prefixes, attributes and children instead of the live output item. The
		/// finally block clears all output attributes even if Write throws, so each pushed item
		/// starts empty.
		/// </summary>
		public void PushItem ()
		{
			try {
				AttributeItem item = this.output.GetItemData ();
				AttributeItem copy;
				bool keep = !this.context.OutputOptions.akv;
				if (!keep) {
					copy = new AttributeItem (item.ItemName);
					copy.SetDefaultPrefixes (item.GetPrefixes ());
					copy.SetAttributes (item.GetAttributes ());
					copy.ReplaceChildren (item.GetChildItems ());
					item = copy;
				}
				this.handler.Write (this.context, item);
			} finally {
				this.Clear ("*");
			}
		}
		/// <summary>
		/// Overwrites rss:title and rss:description on the output, then pushes and clears it as the
		/// plain PushItem does.
		/// </summary>
		public void PushItem (string title, string description)
		{
			this.output.SetAttr ("rss:title", title);
			this.output.SetAttr ("rss:description", description);
			this.PushItem ();
		}
		public void SetOutput (string name, string value)
		{
			this.output.SetAttr (name, value);
		}
		public void SetOutput (string name, string value, int index)
		{
			this.output.SetAttr (name, value, index);
		}
		/// <summary>
		/// Returns whatever CreateHandler makes for the name; no type check is done here.
		/// </summary>
		public object GetService (string name)
		{
			object result = this.context.CreateHandler (name);
			return result;
		}
		FeedContext context = null;
		FeedItem2 input = null;
		FeedItem2 output = null;
		FeedItem2 meta = null;
		IFeedHost handler = null;
	}
}
