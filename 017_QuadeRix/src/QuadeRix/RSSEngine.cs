/*
 * Implements feed-script keywords on top of ScriptContext. ForwardingItem stands in for whatever
 * item the context currently reports as primary. FeedFormatterWriter passes feed start, items and
 * end through a GalveMexFormatter and streams each piece as soon as it is produced. PrintElement
 * and PushElement are syntax visitors that are built either from an XPathNode's attributes or from
 * constructor arguments. Each can run directly against a context through WriteTo, or emit
 * equivalent source text through Compile.
 */
using System;
using System.IO;

using MelmeTro;

namespace QuadeRix {
	/// <summary>
	/// A proxy item named "_" that holds no data of its own. Each overridden member below looks up
	/// the target again through Current(), so consecutive calls can reach different items if the
	/// context's primary item changes between them.
	/// </summary>
	internal sealed class ForwardingItem : ChannelInfo {
		private ScriptContext context;

		public ForwardingItem(ScriptContext context){
			this.context = null;
			Name = "_";
			this.context = context;
		}

		/// <summary>
		/// The cast throws InvalidCastException if the peeked object is not a ChannelInfo. A null
		/// result makes the forwarding member throw NullReferenceException.
		/// </summary>
		private ChannelInfo Current(){
			return (ChannelInfo)context.PeekPrimaryItem();
		}

		public override void SetAttribute(string name, string value){
			Current().SetAttribute(name, value);
		}

		public override void RemoveChild(ChannelInfo child){
			Current().RemoveChild(child);
		}

		public override void AddAttribute(string name, string value){
			Current().AddAttribute(name, value);
		}

		public override void RemoveAttribute(string name){
			Current().RemoveAttribute(name);
		}

		public override void SortChildren(){
			Current().SortChildren();
		}

		public override ChannelInfo CopyAttributes(string name, bool flag){
			return Current().CopyAttributes(name, flag);
		}

		public override void CopyFrom(ChannelInfo child, bool flag){
			Current().CopyFrom(child, flag);
		}

		public override string GetFirstValue(string name, bool flag){
			return Current().GetFirstValue(name, flag);
		}

		public override string ResolveIndexedValue(string name, bool flag, int index){
			return Current().ResolveIndexedValue(name, flag, index);
		}

		public override int CountAttributeValues(string name, bool flag){
			return Current().CountAttributeValues(name, flag);
		}

		public override UntypedList FindValues(string name, bool flag){
			return Current().FindValues(name, flag);
		}

		public override string ResolveAttribute(string name, bool flag){
			return Current().ResolveAttribute(name, flag);
		}

		public override UntypedList GetChildren(){
			return Current().GetChildren();
		}

		public override string GetCustomAttribute(string name){
			return Current().GetCustomAttribute(name);
		}

		public override ObjectTable GetCustomAttributes(){
			return Current().GetCustomAttributes();
		}

		public override UntypedList FindChildren(string name, bool flag){
			return Current().FindChildren(name, flag);
		}

		public override void UpdateAttribute(string name, string value){
			Current().UpdateAttribute(name, value);
		}

		public override bool TrySetAttribute(string name, string value){
			return Current().TrySetAttribute(name, value);
		}

		public override void SetCustomAttribute(string name, string value){
			Current().SetCustomAttribute(name, value);
		}

		public override void SetAttributeValue(string name, string value){
			Current().SetAttributeValue(name, value);
		}

		public override void ReplaceAttributeValues(string name, UntypedList values){
			Current().ReplaceAttributeValues(name, values);
		}

		public override void ReplaceChildren(UntypedList nodes){
			Current().ReplaceChildren(nodes);
		}
	}
}

namespace QuadeRix {

	/// <summary>
	/// Collects formatter output in buffer and writes it out after every non-empty piece, so the
	/// feed streams incrementally instead of being built in full first.
	/// </summary>
	internal sealed class FeedFormatterWriter : IProgressHandler, IItemReporter {
		private TextBuilder buffer;
		private GalveMexFormatter formatter;

		public FeedFormatterWriter(GalveMexFormatter formatter){
			this.buffer = new TextBuilder();
			this.formatter = formatter;
		}

		/// <summary>
		/// The item is wrapped with case-insensitive lookup before formatting. Text is appended and
		/// written only when the formatter returns non-null and the Matches check fails, so each
		/// accepted item causes its own write and flush.
		/// </summary>
		public void AddItem(ScriptContext context, ChannelInfo item){
			ItemWrapper wrapper = new ItemWrapper(item);
			wrapper.SetCaseSensitive(false);
			string str = formatter.FormatItem((RSBItem)wrapper);
			if(str != null && !TextHelper2.Matches<string, string>(str, "", 44, 27)){
				buffer.Append(str);
				WriteResponse(context);
			}
		}

		/// <summary>
		/// Same append-then-write pattern as AddItem, applied to the formatter's closing text.
		/// </summary>
		public void WriteEnd(ScriptContext context){
			string str = formatter.FeedEnd();
			if(str != null && !TextHelper2.Matches<string, string>(str, "", 487, 464)){
				buffer.Append(str);
				WriteResponse(context);
			}
		}

		/// <summary>
		/// Converts the whole buffer to a string, encodes it with EncodeDefaultAlt, then writes and
		/// flushes it to configSource when one is set. The buffer is replaced whether or not a
		/// stream existed, so text is never sent twice. Any failure is rethrown as an RSBException
		/// carrying the original message.
		/// </summary>
		private void WriteResponse(ScriptContext context){
			try{
				object content = DataCodec.EncodeDefaultAlt(EdiHelpers.FormatAsString<object>(this.buffer, 'ƒ', 468));
				if(context.configSource != null){
					context.configSource.Write(content as byte[]);
					context.configSource.Flush();
				}
				this.buffer = new TextBuilder();
			}catch(Exception e){
				throw new RSBException("rsb:repsonse", "Unable to write to the response." +
							"The write failed because of the following error." + ProtocolException.GetMessage(e));
			}
		}

		/// <summary>
		/// Errors are not written into the feed; the given exception propagates to the caller.
		/// </summary>
		public void WriteError(ScriptContext context, RSBException ex){
			throw ex;
		}

		/// <summary>
		/// Builds the feed header from the context's top item, wrapped the same way as in AddItem,
		/// and writes it immediately.
		/// </summary>
		public void ReadExNonRssFlag(ScriptContext context){
			string str = formatter.FeedStart((RSBItem)new ItemWrapper(context.PeekTopItem()), null);
			if(str != null && !TextHelper2.Matches<string, string>(str, "", 482, 469)){
				buffer.Append(str);
				WriteResponse(context);
			}
		}
	}
}

namespace QuadeRix {
	

	/// <summary>
	/// Print keyword. Its text comes from the node's text buffer, and its output goes to the
	/// context's config source and, optionally, to the feed stream.
	/// </summary>
	internal sealed class PrintElement : ISyntaxVisitor{
		/// <summary>
		/// Compile splits text longer than this many characters into pieces of this size.
		/// </summary>
		private const int ChunkSize = 32768;
		/// <summary>
		/// Created on the first non-literal ResolveText call and reused afterwards.
		/// </summary>
		private FormatParser parser = null;
		
		private XPathNode node;
		
		private TextBuilder content = new TextBuilder();
		internal bool Literal = false;
		internal bool PrintToFeed = false;

		/// <summary>
		/// Only the printtofeed and literal attributes are accepted; any other name throws at
		/// construction. Each flag becomes true only when its converted value passes the Matches
		/// check against "true", and otherwise stays false.
		/// </summary>
		public PrintElement(XPathNode tN) {
			this.node = tN;
			content.Append(node.textBuffer);
			ListCursor cursor = (ListCursor)node.Namespaces.GetIterator();
			while(cursor.HasNext()){
				ServerEntry xTag = (ServerEntry)cursor.Next();
				string attrName = xTag.GetKey();
				string attrValue = xTag.GetExtra();
				if (TextCodec.EqualsIgnoreCase(attrName, "printtofeed") && TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(attrValue, 'Ś', 321), "true", 43, 28)) {
					this.PrintToFeed = true;
				} else if (TextCodec.EqualsIgnoreCase(attrName, "literal") && TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(attrValue, 'ʡ', 698), "true", 459, 508)) {
					this.Literal = true;
				} else {
					throw new RsbScriptException("rsb:print", "Unknown attribute \"" + attrName + "\".", node);
				}
			
			}
		}
		internal void Append(string str){
			content.Append(str);
		}
		/// <summary>
		/// Depends on node, so it only works for instances built from an XPathNode; the string
		/// constructor leaves node null.
		/// </summary>
		public void WriteTo(ScriptContext _c){
			_c.Finish();
			_c.SetLevel(node.Position);
			WriteOutput(this, _c);
		}
		
		/// <summary>
		/// The bytes are resolved once and then reused for both destinations. Any exception,
		/// including one raised while evaluating the text, becomes an RsbScriptException tied to
		/// the node.
		/// </summary>
		public static void WriteOutput(PrintElement _this, ScriptContext _c){
			
			try{
				object content = GetOutputBytes(_this, _c, RSBEngine.outputPlatformEncodedStrings);
				
				//Write to the HTML response.
				object opOS = _c.GetConfigSource();
				// The response is written only when the config source is an InputStream. Otherwise
				// nothing goes to the response, but the feed write below still happens.
				if(opOS is InputStream)
					((InputStream)opOS).Write((byte[])content);
				
				if(_this.PrintToFeed){
					//write to the feed.
					if(_c.configSource != null)
						_c.configSource.Write((byte[])content);
				}
				
			}catch(Exception e){
				throw new RsbScriptException("rsb:print", ProtocolException.GetMessage(e), _this.node);
			}
		}
		
		/// <summary>
		/// The platformEncoded flag picks the encoder: true uses EncodeDefault, false uses
		/// EncodeDefaultAlt.
		/// </summary>
		internal static byte[] GetOutputBytes(PrintElement _this, ScriptContext _c, bool platformEncoded){
			byte[] content = null;
			if(platformEncoded){
				content = DataCodec.EncodeDefault(ResolveText(_this, _c));
			}else{
				content = DataCodec.EncodeDefaultAlt(ResolveText(_this, _c));
			}
			return (byte[])content;
		}
		
		public string GetText(){
			return EdiHelpers.FormatAsString<object>(content, 'ˍ', 651);
		}
				
		/// <summary>
		/// Literal text is returned as stored. Otherwise the text is parsed once and evaluated
		/// against the given context on every call, so one element can print different values on
		/// each run. Because the parser is cached, text added through Append after the first
		/// evaluation has no effect.
		/// </summary>
		internal static string ResolveText(PrintElement _this, ScriptContext _c){
			string content = "";
			if(_this.Literal){
			    content = EdiHelpers.FormatAsString<object>(_this.content, '§', 225);
			}else{
				if(_this.parser == null)
					_this.parser = new FormatParser(EdiHelpers.FormatAsString<object>(_this.content, 'ɑ', 535), _this.node, false);
				content = _this.parser.EvaluateRequired(_c);
			}
			object text = (string)content;
			return text as string;
		}
		
		/// <summary>
		/// Used by generated code. No node is set and no attribute validation takes place.
		/// </summary>
		public PrintElement(string str, bool pf, bool lt){
			content.Append(str);
			PrintToFeed = pf;
			Literal = lt;
		}
		
		/// <summary>
		/// Writes the content on its own line, then emits an RSBPrintKeyWord.Exec call passing the
		/// text, PrintToFeed, Literal and the context name.
		/// </summary>
		public void Compile(CodeWriter _c){
			_c.WriteLine(EdiHelpers.FormatAsString<object>(content, 'ǭ', 427)).NewLine();
			// Long text is built up in a generated String variable, one piece per statement. For
			// 70000 characters, pos takes the values 0, 32768 and 65536, giving three +=
			// statements. Each end index comes from MathHelper.ComputeMinimum applied to
			// content.Length and pos + ChunkSize.
			if(content.Length > ChunkSize){
				ParseBuffer strVar = new ParseBuffer();
				strVar.Text = _c.NextUniqueName("buffer");
				_c.Write("String ").Write(strVar.Text).Write(" = \"\"").EndStatement();
				for(int pos = 0; pos < content.Length; pos += ChunkSize){
					_c.Write(strVar.Text).Write(" += ").WriteQuoted(TextCodec.SubstringOf(content, pos, MathHelper.ComputeMinimum(content.Length, pos + ChunkSize, 706, 708))).EndStatement();
				}
				_c.Write("RSBPrintKeyWord.Exec(").WriteConstructor("RSBPrintKeyWord", new object[] { strVar, PrintToFeed, Literal }).Write(", ").WriteContextName().Write(")").EndStatement();
			}else
				_c.Write("RSBPrintKeyWord.Exec(").WriteConstructor("RSBPrintKeyWord", new object[] { EdiHelpers.FormatAsString<object>(content, '^', 24), PrintToFeed, Literal }).Write(", ").WriteContextName().Write(")").EndStatement();
		}
	}
}


namespace QuadeRix {
	

	/// <summary>
	/// Push keyword. It hands an item to the context's base service, optionally overriding its
	/// title and description for the duration of that call only.
	/// </summary>
	internal sealed class PushElement : ISyntaxVisitor {
		/// <summary>
		/// Each parser stays null when its attribute or argument is absent, and a null parser
		/// causes PushItem to skip that step.
		/// </summary>
		private FormatParser itemParser = null; //item
		private FormatParser titleParser = null; //title
		private FormatParser encodingParser = null; //encoding
		private FormatParser metaParser = null; //meta
		private FormatParser descParser = null; //desc
		private XPathNode node;
		/// <summary>
		/// When set, this callback replaces the walk over child nodes in ExecuteChildren.
		/// </summary>
		private ItemCallback performer;
		/// <summary>
		/// Reassigned on every PushItem run and left pointing at the last pushed item afterwards.
		/// </summary>
		private ChannelInfo currentItem;
		
		/// <summary>
		/// item and title are matched with EqualsIgnoreCase, while desc, meta and encod go through
		/// the Matches check on the converted name. Any other attribute throws.
		/// </summary>
		public PushElement(XPathNode tN) {
			this.performer = null;
			this.node = tN;
			ListCursor cursor = (ListCursor)node.Namespaces.GetIterator();
			while(cursor.HasNext()){
				ServerEntry xTag = (ServerEntry)cursor.Next();
				string attrName = xTag.GetKey();
				string attrValue = xTag.GetExtra();
				if (TextCodec.EqualsIgnoreCase(attrName, "item")) {
					this.itemParser = new FormatParser(attrValue, this.node);
				} else if (TextCodec.EqualsIgnoreCase(attrName, "title")) {
					this.titleParser = new FormatParser(attrValue, this.node);
				} else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(attrName, 'ˤ', 767), "desc", 389, 445)) {
					this.descParser = new FormatParser(attrValue, this.node);
				} else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(attrName, 'Ĕ', 271), "meta", 580, 636)) {
					this.metaParser = new FormatParser(attrValue, this.node);
				} else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(attrName, 'Ǻ', 481), "encod", 850, 874)) {
					this.encodingParser = new FormatParser(attrValue, this.node);
				} else {
					throw new RsbScriptException("rsb:push", "Unknown attribute " + attrName + ".", this.node);
				}
			}
		}
		
		public void WriteTo(ScriptContext _c){
			_c.Finish();
			_c.SetLevel(node.Position);
			PushItem(this, _c);
		}
		
		public static void PushItem(PushElement _this, ScriptContext _c){
			
			bool cdata = false;
			// CDATA mode is on only when an encoding expression exists and its converted result
			// passes the Matches check against "cdata".
			if(_this.encodingParser != null && TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(_this.encodingParser.EvaluateRequired(_c), 'ō', 342), "cdata", 326, 369))
				cdata = true;
			
			string description = null;
			object fullText = null;
			
			if(_this.itemParser != null){
				// The item expression is evaluated a second time to build the error message.
				// Without an item attribute, the as-cast yields null if the extra item is not a
				// ChannelInfo.
				object link = _c.FindItem(_this.itemParser.EvaluateRequired(_c));
				_this.currentItem = (ChannelInfo)link;
				if(_this.currentItem == null)
					throw new RsbScriptException("rsb:push", "No such item " + _this.itemParser.EvaluateRequired(_c), _this.node);
			}
			else
				_this.currentItem = _c.PeekExtraItem() as ChannelInfo;
			
	
			if(_this.titleParser != null){
				fullText = _this.titleParser.EvaluateRequired(_c);
			}
			
			UntypedList remember_orig_desc = null;
			UntypedList remember_orig_title = null;
			
			// Without a desc attribute, the description is whatever the child elements print. The
			// config field is redirected to a StreamBuffer while they run, and the captured bytes
			// are also copied to the previous stream if it is an InputStream.
			if(_this.descParser == null){
				object remembered = null;
				
				try{
					StreamBuffer so = new StreamBuffer();
					remembered = _c.GetConfigField();
					_c.SetConfigField(so);
					
					_this.ExecuteChildren(_c);
	
					object buffer = so.ToArray();
	
					if( (buffer as byte[]).Length > 0){
						if(remembered is InputStream){
							((InputStream)remembered).Write((byte[])buffer);
						}
						
						description = DataCodec.DecodeDefault(buffer as byte[]);
					}
				}catch(IOException){
					throw new RsbScriptException("rsb:push", "Unable to write to the template stream.", _this.node);
				}finally{
					// Runs even when a child throws, so the original output target is always
					// restored. A description that passes the Matches check is dropped here, which
					// means no override is applied.
					_c.SetConfigField(remembered as InputStream);
					if( description != null && TextHelper2.Matches<string, string>(description, "", 473, 494))
						description = null;
				}
			}else{
				description = _this.descParser.EvaluateRequired(_c);
			}
			
			if(description != null){
				// The original values are saved before overwriting so that the finally block below
				// can put them back after notification.
				remember_orig_desc = _this.currentItem.FindValues("rss:description", false);
				_this.currentItem.SetField("rss:description", description);
			}
			if(fullText != null){
				remember_orig_title = _this.currentItem.FindValues("rss:title", false);
				_this.currentItem.SetField("rss:title", fullText as string);
			}

			// Unlike title and description, this field is not reset in the finally block.
			if(cdata){
				_this.currentItem.SetField("_cdata_description", "true");
			}

			object metaItem = null;
			// The meta item is pushed onto the context only for the notification call. The pop
			// below checks whether it was pushed, so the push and pop stay balanced.
			if(_this.metaParser != null)
				metaItem = _c.FindItem(_this.metaParser.EvaluateRequired(_c));
			
			if(metaItem != null)
				_c.PushItem((ChannelInfo)metaItem);

			try{
				_c.NotifyBaseService(_this.currentItem);
			}finally{
				//reset back to the previous value.
				if(description != null)
					_this.currentItem.SetFieldNodes("rss:description", remember_orig_desc);
				if(fullText != null)
					_this.currentItem.SetFieldNodes("rss:title", remember_orig_title);

				if(metaItem is ChannelInfo)
					_c.PopItem();
			}
		}
		
		/// <summary>
		/// The performer takes precedence over child nodes. Without either a performer or a node,
		/// this does nothing. Children whose pendingValue is not an ISyntaxVisitor are skipped.
		/// </summary>
		protected internal void ExecuteChildren(ScriptContext _c){
		
			if(this.performer != null){
				this.performer.Invoke(_c);
				return;
			}
			
			if(this.node == null)
				return;

			ListCursor cursor = (ListCursor)this.node.CollectNodes().GetIterator();
			while(cursor.HasNext()){
				XPathNode item_N = (XPathNode)cursor.Next();
				ISyntaxVisitor item_n = item_N.pendingValue as ISyntaxVisitor;
				if(item_n != null)
					item_n.WriteTo(_c);
			}
		}
		
		/// <summary>
		/// Used by generated code. Each null argument leaves its parser null, and the parsers are
		/// built with no node, so errors raised through them carry no node.
		/// </summary>
		public PushElement(string item, string title, string desce, string meta, string encod, ItemCallback thePerformer){
			this.performer = thePerformer;
		
			if(item != null){
				this.itemParser = new FormatParser(item, (XPathNode)null);
			}
			if(title != null){
				this.titleParser = new FormatParser(title, (XPathNode)null);
			}
			if(desce != null){
				this.descParser = new FormatParser(desce, (XPathNode)null);
			}
			if(meta != null){
				this.metaParser = new FormatParser(meta, (XPathNode)null);
			}
			if(encod != null){
				this.encodingParser = new FormatParser(encod, (XPathNode)null);
			}
		}
		
		/// <summary>
		/// Emits an RSBPushKeyWord.Exec call whose constructor receives the five parsers.
		/// </summary>
		public void Compile(CodeWriter _c){
			if(this.node != null)
				_c.WriteFieldReference(this.node).NewLine();
			
			_c.Write("RSBPushKeyWord.Exec(").WriteConstructor("RSBPushKeyWord", new object[] {
							itemParser, titleParser, descParser, metaParser, encodingParser
			});

			
			UntypedList key = this.node != null ? this.node.CollectNodes() : null;
			// When the node has children, the tail of the constructor call is trimmed and replaced
			// with a body declaring execChildren, into which each child visitor compiles itself.
			// Otherwise the call is closed with the alternate ending text. In both cases the
			// context name is appended last.
			if(key != null && key.CountItems() > 0){
				_c.RemoveLast(1).Write("/*@*/) {/*@*/").NewLine().Indent();
				
				_c.Write("/*@*/protected void execChildren/*@*//*#, delegate#*/(RSBIntContext ").Write(_c.NextTempName()).Write(") throws RSBException {").NewLine().Indent();
				
				ListCursor cursor = (ListCursor)key.GetIterator();
				while(cursor.HasNext()){
					XPathNode key_N = (XPathNode)cursor.Next();
					ISyntaxVisitor key_n = key_N.pendingValue as ISyntaxVisitor;
					if(key_n != null)
						key_n.Compile(_c);
				}
				_c.Outdent().Write("}").NewLine();
				_c.PopScope();
				
				_c.Outdent().Write("/*@*/}/*@*//*#)#*/");
			}else
				_c.RemoveLast(1).Write("/*#, null#*/)");
			_c.Write(", ").WriteContextName().Write(")").EndStatement();	
		}
	}
}
