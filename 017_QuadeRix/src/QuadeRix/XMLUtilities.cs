using System;
using System.Xml;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
	namespace QuadeRix
	{
		/// <summary>
		/// This object represents an XmlNode, and does not store
		/// information about its parent.
		/// </summary>
		internal class XmlNode2{
		private string name;
		private UntypedList children;
		private FileTransfer.TransferPair data;
		/// <summary>
		/// Construct the XmlNode object.
		/// </summary>
		public XmlNode2(string pstrName) : this(pstrName,  null,  null,  null) { }

		/// <summary>
		/// Construct the XmlNode object.
		/// </summary>
		public XmlNode2(string pstrName,  string pstrValue) : this(pstrName, pstrValue,  null,  null) { }
		/// <summary>
		/// Construct the XmlNode object.
		/// </summary>
		public XmlNode2(string pstrName,  string pstrValue, UntypedList pChildren) : this(pstrName,  null, pstrValue, pChildren) { }
		/// <summary>
		/// Construct the XmlNode object.
		/// </summary>
		public XmlNode2(string pstrName,  string pstrValues,  string pstrAttrs, UntypedList pChildren){
			SetName(pstrName);
			// The attribute lists start out null, so they are created here before anything is
			// added.
			if(data.Left== null){
				data.Left = new UntypedList();
				data.Right = new UntypedList();
			}
			// When attributes are given, the value argument is treated as the attribute values,
			// paired with the names, and the element text is left empty.
			if(!FileUtils.IsNullOrEmpty(pstrAttrs)){
				SessionHandler.CollectState<System.Collections.ArrayList,object>(data.Left, pstrAttrs, 17, 116);
				SessionHandler.CollectState<System.Collections.ArrayList,object>(data.Right, pstrValues, 514, 615);
				SetValue("");
			}else{
				SetValue(pstrValues);
			}
			if(pChildren== null){
				children = new UntypedList();
			}else{
				children = pChildren;
			}
		}
		/// <summary>
		/// Return the name of the element.
		/// </summary>
		public string GetName(){
			return (string)name;
		}
		/// <summary>
		/// Set the element name.
		/// </summary>
		public void SetName(string pstrName){
			if(FileUtils.IsNullOrEmpty(pstrName)){
				throw new MelmeTro.RSBException("XmlNode Error", "You must specify an element name.");
			}
			name = pstrName;
		}
		/// <summary>
		/// Return the value of the element, as it was originally set.
		/// </summary>
		public string GetRawValue(){
			return (string)data.Key;
		}
		/// <summary>
		/// Return the value of the element, converted to an XML compliant value.
		/// </summary>
		public string GetValue(){
			object NV;
			if(FileUtils.IsNullOrEmpty(data.Key)){
				NV=data.Key;
			}else{
				NV=FileUtils.XmlEscape(data.Key);
			}
			return (string)NV;
		}
		/// <summary>
		/// Set the value of the element.
		/// </summary>
		public void SetValue(string pstrValue){
			if(FileUtils.IsNullOrEmpty(pstrValue)){
				data.Key="";
			}else{
				data.Key = pstrValue;
			}
		}
		/// <summary>
		/// Retrieve the list of XML content attribute names.
		/// </summary>
		public UntypedList GetAttributeNames(){
			return (UntypedList)data.Left;
		}
		/// <summary>
		/// Retrieve the list of XML content attribute values.
		/// </summary>
		public UntypedList GetAttributeValues(){
			return (UntypedList)data.Right;
		}
		/// <summary>
		/// Retrieve the list of child XmlNode objects for this node.
		/// </summary>
		public UntypedList GetChildren(){
			return (UntypedList)children;
		}
		/// <summary>
		/// Retrieve an XmlNode child object from the list by specifying the index.
		/// </summary>
		public XmlNode2 GetChild(int index){
			return (XmlNode2)children.PeekAt(index);
		}
		/// <summary>
		/// Add a child XmlNode object to an existing list of child nodes.
		/// </summary>
		public void AddChild(XmlNode2 pXmlNode){
			SessionHandler.CollectState<System.Collections.ArrayList,object>((UntypedList)GetChildren(), pXmlNode, 772, 865);
		}
		/// <summary>
		/// Add an XML content attribute name and value to an existing node.
		/// </summary>
		public void AddAttribute(string pstrName, string pstrValue){
			if(!FileUtils.IsNullOrEmpty(pstrName)){
				SessionHandler.CollectState<System.Collections.ArrayList,object>(data.Left, pstrName, 660, 753);
				SessionHandler.CollectState<System.Collections.ArrayList,object>(data.Right, pstrValue, 545, 580);
			}
		}
		/// <summary>
		/// Generate an XML string from the current node, optionally indenting the output.
		/// </summary>
		public void WriteTo(string pstrIndent, TextBuilder pSB){
			// A newline goes before each element except the first, so the output never starts with
			// a blank line.
			if(pSB.Length>0){
				pSB.Append("\r\n");
			}
			pSB.Append(pstrIndent+"<");
			// "~empty~" produces a tag with no name, as in "<>" and "</>".
			if(!TextHelper2.Matches<string,string>((string)GetName(), "~empty~", 613, 594)){
				pSB.Append((string)GetName());
			}
			// Names and values are read by the same position, so both lists must stay the same
			// length; AddAttribute adds to both together.
			for (int marker = 0; marker < GetAttributeNames().CountItems() ; marker++){
				object name=(string)data.Left.PeekAt(marker);
				string value=(string)data.Right.PeekAt(marker);
				if(!FileUtils.IsNullOrEmpty(value)){
					value=FileUtils.XmlEscape(value);
				}
				pSB.Append(" ").Append(name as string).Append("=");
				pSB.Append("\"").Append(value as string).Append("\"");
			}
			pSB.Append(">");
			if( GetChildren().CountItems()>0){
				foreach (XmlNode2 child in  GetChildren()){
					child.WriteTo(PathAndCryptoSupport.JoinPaths<string,string>(pstrIndent, "  ", 954, 925), pSB);
				}
				pSB.Append("\r\n");
				pSB.Append(pstrIndent+"</");
				if(!TextHelper2.Matches<string,string>((string)GetName(), "~empty~", 402, 421)){
					pSB.Append((string)GetName());
				}
				pSB.Append(">");
			}else{
				pSB.Append((string)GetValue());
				pSB.Append("</");
				if(!TextHelper2.Matches<string,string>((string)GetName(), "~empty~", 177, 134)){
					pSB.Append((string)GetName());
				}
				pSB.Append(">");
			}
		}
		}
	/// <summary>
	/// This internal class represents an XmlWriter object.
	/// </summary>
	internal class XmlTree {
		private XmlNode2 current;
		private DsaPrivateKeySpec2.KeyMetadata settings;
		/// <summary>
		/// Constructor
		/// </summary>
		public XmlTree(){
			settings.IsReady = (bool)true;
			settings.IsClosed = (bool)false;
			settings.Info = (UntypedList)new UntypedList() ;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public XmlTree(UntypedList pXpaths, UntypedList pValues){
			settings.IsReady = (bool)true;
			settings.IsClosed = (bool)false;
			settings.Info = (UntypedList)new UntypedList() ;
			// Paths and values are paired by position; mismatched counts leave the tree empty. A
			// path that fails to parse is skipped and the rest are still added.
			if(pXpaths.CountItems() != pValues.CountItems()){
				return;
			}
			for (int index = 0; index < pXpaths.CountItems() ; index++){
				try {
					AddXPath((string)FileUtils.DefaultIfEmpty((string)pXpaths.PeekAt(index),  ""), (string)FileUtils.DefaultIfEmpty((string)pValues.PeekAt(index),  ""));
				} catch (System.Exception){}
			}
		}
		/// <summary>
		/// Add an element to the tree
		/// </summary>
		public void AddXPathElement(string pXpath){
			AddXPath(pXpath, "");
		}
		/// <summary>
		/// Parse and add a given XPath to the current XmlWriter
		/// </summary>
		public void AddXPath(string pXpath,  string pvalue){
			try{
				object parts=(object)FileUtils.SplitByChar(pXpath , false, '/') ;
				for (int marker = 0; marker < ((string[])parts).Length ; marker++){
					string currentXpath=((string[])parts) [marker] ;
					if(TextHelper2.Matches<string,string>((string)currentXpath, "", 839, 880)){
						continue;
					}
					string curNodeName=GetElementName(currentXpath);
					int curNodeIndex=(int)0;
					// With no "[n]" the index stays 0, the first occurrence.
					if(SocketSupport.IndexOfChar<string>(currentXpath , '[' ,  246 ,  176)>-1){
						curNodeIndex=(int)GetIndex(currentXpath);
					}
					string curNodeAttr=GetAttributeName(currentXpath);
					//If this is the root of the tree,
					if(current==null){
						int rootIndex = 0;
						for (; rootIndex < ( settings.Info.CountItems() ) ; ++rootIndex ) {
							XmlNode2 node=(XmlNode2)settings.Info.PeekAt(rootIndex);
							// An existing root is reused when its name matches and its position
							// equals the path index; in row mode any root whose first child is
							// "Row" is reused regardless of name, so every later path lands under
							// that root.
							if(TextHelper2.Matches<string,string>((string)node.GetName(), (string)curNodeName, 971, 1020) && curNodeIndex == rootIndex || (settings.IsClosed && node.GetChildren().CountItems() > 0 && TextHelper2.Matches<string, string>(node.GetChild((int)(0)).GetName(), "Row", 529, 550))){
								current = node;
								break;
							}
						}
						// Pads the root list with empty same-named roots so that index N becomes
						// position N; for "/a[2]" on an empty tree, two empty "a" roots are added
						// and the new one lands at position 2. Skipped in row mode, where repeated
						// roots become rows instead.
						for (;settings.IsClosed==false && settings.Info.CountItems()<curNodeIndex;) {
							SessionHandler.CollectState<System.Collections.ArrayList,object>( settings.Info, (object)new XmlNode2 (curNodeName , "" , "" , null), 121, 28);
						}
						if(current == null){
							current=new XmlNode2( curNodeName,  pvalue, curNodeAttr, null);
							SessionHandler.CollectState<System.Collections.ArrayList,object>( settings.Info, current, 638, 539);
						}else{
							if(!FileUtils.IsNullOrEmpty(curNodeAttr)){
								current.AddAttribute(curNodeAttr, pvalue);
							}else if(settings.IsClosed && curNodeIndex>0 && TextHelper2.Matches<string,string>(current.GetChild((int)(0)).GetName(), "Row", 304, 263)){
								XmlNode2 rowNode = new XmlNode2("Row", pvalue, curNodeAttr, null);
								current.AddChild(rowNode);
								current = rowNode;
							}
						}
					}else{
						//If the current element has already been created.
						bool isFound = false;
						int matchCount=-1;
						int matchIndex=-1;
						for (int childIndex = 0; childIndex < current.GetChildren().CountItems() ; childIndex++){
							XmlNode2 child=current.GetChild((int)(childIndex));
							if(TextHelper2.Matches<string,string>(child.GetName(), (string)curNodeName, 563, 516)){
								isFound = true;
								matchCount++;
								matchIndex=childIndex;
							}
							// Stops at the first match whose zero-based occurrence count reaches
							// the requested index, so matchIndex points at that occurrence rather
							// than the last one.
							if(matchCount>=curNodeIndex ||childIndex>=current.GetChildren().CountItems()){
								break;
							}
						}
						XmlNode2 newNode;
						if(!isFound){
							if(settings.IsClosed){
								// When the first "Row" step arrives and the root count equals its
								// index, every root named like the current one is folded into a
								// "Row" child of the first root, carrying its raw value, and then
								// all roots after the first are dropped. This turns repeated roots
								// created before row mode took effect into rows.
								if (settings.Info.CountItems() == curNodeIndex && TextHelper2.Matches<string,string>((string)curNodeName, "Row", 771, 820)){
									int rootIndex = 0;
									for (;rootIndex<settings.Info.CountItems();) {
										XmlNode2 root=(XmlNode2)settings.Info.PeekAt(rootIndex);
										if(!TextHelper2.Matches<string,string>(root.GetName(), current.GetName(), 89, 110)){
											rootIndex++;
											continue;
										}
										XmlNode2 rowNode=new XmlNode2 ("Row", root.GetRawValue());
										((XmlNode2)settings.Info.PeekAt((int)(0))).AddChild(rowNode);
										matchCount++;
										rootIndex++;
									}
									settings.Info.TruncateAt (1);
								}
							}
							// Adds empty siblings so the new element ends up at the requested
							// occurrence; with no match (count -1) and index 2, two fillers are
							// added and the new node becomes the third.
							for (;matchCount<curNodeIndex-1;) {
								XmlNode2 filler=new XmlNode2 (curNodeName , "" , "" , null);
								current.AddChild(filler);
								matchCount++;
							}
							// A path ending in "@attr" creates an element with no text and puts
							// the value on the attribute; otherwise the value becomes the element
							// text. An empty attribute name is ignored by AddAttribute.
							XmlNode2 created=new XmlNode2 (curNodeName , FileUtils.IsNullOrEmpty(curNodeAttr)? pvalue : "", null, null);
							created.AddAttribute(curNodeAttr, !FileUtils.IsNullOrEmpty(curNodeAttr)? pvalue : "");
							current.AddChild(created);
							current = created;
						}else{
							if(matchCount == curNodeIndex){
								// Only the last step of the path assigns the value; earlier steps
								// just descend into the existing element.
								if(marker == ((string[])parts).Length -1){
									current=current.GetChild((int)(matchIndex));
									if(!FileUtils.IsNullOrEmpty(curNodeAttr)){
										current.AddAttribute((string)curNodeAttr, pvalue);
									}else{
										current.SetValue(pvalue);
									}
								}else{
									current=current.GetChild((int)(matchIndex));
								}
							}else if(matchCount<curNodeIndex){
								if(settings.IsClosed && TextHelper2.Matches<string,string>((string)curNodeName, "Row", 507, 460)){
									newNode=new XmlNode2 ((string)curNodeName , pvalue, curNodeAttr, null);
									current.AddChild(newNode);
									// The descent stops at a "Row" only while more steps follow,
									// so a path ending in "Row" leaves the cursor on the parent.
									if(marker!= ((string[])parts).Length -1){
										current = newNode;
									}
								}else if(settings.IsClosed && curNodeIndex>0 && current.GetChild((int)(0)).GetChildren().CountItems()>0 && TextHelper2.Matches<string,string>(current.GetChild((int)(0)).GetChild((int)(0)).GetName(), "Row", 779, 828)){
									current=current.GetChild((int)(matchIndex));
									newNode=new XmlNode2 ("Row", pvalue, curNodeAttr, null);
									current.AddChild(newNode);
									current = newNode;
								}else{
									for (;matchCount<curNodeIndex-1;) {
										newNode=new XmlNode2 (curNodeName , "" , "" , null);
										current.AddChild(newNode);
										matchCount++;
									}
									newNode=new XmlNode2 ((string)curNodeName , pvalue, curNodeAttr, null);
									current.AddChild(newNode);
									current = newNode;
								}
							}else{
								// An index more than one past the existing occurrences is reached
								// only when fillers cannot be used, so it is rejected.
								throw new MelmeTro.RSBException ("Invalid Xpath", "XPath index is invalid.  You have skipped a repeated element.");
							}
						}
					}
				}
			}catch(MelmeTro.RSBException ex){
				throw new BusException("Error adding XPath: "+ex.GetDetails());
			}finally{
				// Clears the cursor so the next path starts again from the roots.
				current=null ;
			}
		}
		/// <summary>
		/// Get attribute names from the provided path.
		/// </summary>
		private string GetAttributeName(string pstrPath){
			int atIndex = (int)SocketSupport.IndexOfChar<string>( pstrPath , '@', 654 ,  712);
			object attrName;
			if (-1==atIndex){
				attrName="";
			}else{
				attrName=TextCodec.TailOfString( pstrPath , (int)(atIndex+1) );
			}
			return (object)attrName as string;
		}
		/// <summary>
		/// Retrieve an index from the provided path.
		/// </summary>
		private int GetIndex(string pstrPath){
			int openIndex=(int)SocketSupport.IndexOfChar<string>( pstrPath , '[', 166 ,  224);
			int closeIndex=(int) SocketSupport.IndexOfChar<string>( pstrPath , ']', 719 ,  649);
			object indexText="0";
			if(openIndex>=0 && closeIndex>=0){
				// The text between the brackets has to parse as an integer; anything else, such as
				// "[@a='x']", throws.
				indexText=TextCodec.Substring( pstrPath ,  (int)(openIndex+1) ,  (int)closeIndex );
			}
			int result;
			try {
				result=(int)FileUtils.ParseIntOrThrow((object) indexText as string);
			}catch(System.Exception){
				throw new MelmeTro.RSBException ("RSBXmlWriter Error", "Illegal XPath, predicate" +
					" only supports indicies. XPath=" + pstrPath);
			}
			return result;
		}
		/// <summary>
		/// Retrieve an element name from an XPath
		/// </summary>
		private string GetElementName(string pstrPath){
			int bracketIndex=(int) SocketSupport.IndexOfChar<string>( pstrPath , '[', 1023 ,  953);
			object elementName;
			if(bracketIndex>=0){
				// Any "@" after a "[" is left out of the name, because the bracket is checked
				// first.
				elementName=TextCodec.Substring( pstrPath ,  (int)(0) ,  (int)bracketIndex );
			}else if(SocketSupport.IndexOfChar<string>( pstrPath , '@', 478 ,  408)>=0){
				int atIndex=(int) SocketSupport.IndexOfChar<string>( pstrPath , '@', 812 ,  874);
				elementName=TextCodec.Substring( pstrPath ,  (int)(0) ,  (int)atIndex );
			}else{
				elementName=pstrPath;
			}
			return (object)elementName as string;
		}
		/// <summary>
		/// Set the flag determining whether or not the opening tag is included.
		/// </summary>
		public void SetDeclaration(bool pblnOpenTag){
			settings.IsReady = pblnOpenTag;
		}
		/// <summary>
		/// Set the flag determining whether or not results will be single-dimensional or multi-dimensional.
		/// When multidimensional is set, repeated root element remainders will be created as siblings of the root element.
		/// </summary>
		public void SetRowMode(bool pblnMulti){
			settings.IsClosed = pblnMulti;
		}
		/// <summary>
		/// Return an XML string.
		/// </summary>
		public override string ToString(){
			TextBuilder builder=new TextBuilder();
			if(settings.IsReady){
				builder.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			}
			for (int rootIndex = 0; rootIndex < settings.Info.CountItems() ; rootIndex++){
				((XmlNode2)settings.Info.PeekAt(rootIndex)).WriteTo((string)"",  builder);
			}
			return (string) EdiHelpers.FormatAsString<object>((TextBuilder)builder , 'Ɨ', 465) ;
		}

			internal static System.Uri u<T0>(T0 request, int key1, int key2) where T0 : class
			{
				return (request as System.Web.HttpRequest).Url;
			}
		}
	internal class XmlWriterBase :IConfigSink{
		protected internal ClientWrapper writer;
		public void AddLabel(string pstrLabel){
			SessionHandler.CollectState<System.Collections.ArrayList,object>( labels, pstrLabel, 765, 664);
		}
		public bool TryInitialize(string pstrXml){
			writer= new ClientWrapper(this) ;
			writer.SetSecure((bool)false);
			writer.SetVerbose((bool)false);
			writer.ResolveItem("CacheContent=false");
			writer.ResolveItem("CheckPendingException=false");
			writer.SetItemName(pstrXml);
			return output.Length==0;
		}
		public string GetOutput(){
			return (string)EdiHelpers.FormatAsString<object>( output, 'w', 49) ;
		}
		public string GetFirstValue(string pstrPath){
			return (object)GetValueAt(pstrPath, 0) as string;
		}
		public int GetCount(string pstrPath){
			int count=0;
			object list=GetList(pstrPath);
			if((TypedList<string> )list != null){
				count = (list as TypedList<string>).CountItems();
			}
			return count;
		}
		public string GetValueAt(string pstrPath, int index){
			object list=GetList(pstrPath);
			object result;
			if(list is TypedList<string> && index>=0 && index<(list as TypedList<string>).CountItems()){
				result=((TypedList<string>)list).PeekAt((int)index);
			}else{
				result=null;
			}
			return (string)result;
		}
		public TypedList<string> GetList(string pstrPath){
			object found;
			object result;
			if(SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable,object>( values, (string)pstrPath , 528, 'ɋ')){
				found=values.Get( pstrPath );
				result=(object)(TypedList<string>)found;
			}else{
				result=null;
			}
			return result as TypedList<string>;
		}
		public virtual void FindOpenElement(string  pstrNamespace, string pstrTag,  string pstrAttrs, bool pblnOpenTag){
			pstrTag=StripPrefix(pstrTag);
			// pathBuffer holds the slash-joined path of the open elements, without prefixes;
			// CloseElement trims it back by the tag length plus one.
			pathBuffer.Append("/").Append(pstrTag);
			object path=(string)EdiHelpers.FormatAsString<object>(pathBuffer, 'Ύ', 968);
			object enumerator=(object)MySqlKeys.GetItemEnumerator< System.Collections.ArrayList >(labels, 810, 890);
			 try {
				for (;(enumerator as System.Collections.IEnumerator).MoveNext();) {
					object label=(object)(string)(enumerator as System.Collections.IEnumerator).Current;
					// Labels are matched to the full path without regard to case; a match starts
					// collecting text until this element closes.
					if(TextCodec.EqualsIgnoreCase((string)label, (string)path)) {
						isSkipping = true;
						break;
					}
				}
			}finally{
				if(enumerator as System.IDisposable != null){
					(enumerator as System.IDisposable).Dispose();
				}
			}
		}
		public virtual void CloseElement(string pstrNamespace, string pstrTag, string pstrAttrs, bool pblnOpenTag){
			pstrTag=StripPrefix(pstrTag);
			if(isSkipping){
				try{
					string path=(string)EdiHelpers.FormatAsString<object>(pathBuffer, 'ɔ', 530);
					if(SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable,object>( values, path, 639, 'Ȥ')){
						// Each closing of a matching element adds one entry, so repeated elements
						// give one value each in document order.
						SessionHandler.CollectState<System.Collections.ArrayList,object>(values.Get(path) , (string)EdiHelpers.FormatAsString<object>(valueBuffer, 'Ƥ', 482), 875, 782);
					}else{
						object list=(object)new TypedList<string>();
						SessionHandler.CollectState<System.Collections.ArrayList,object>(((TypedList<string>)list) , (string)EdiHelpers.FormatAsString<object>(valueBuffer, '̶', 880), 471, 434);
						values.Put((string)path , ((TypedList<string>)list));
					}
				}finally{
					// Collection stops and the buffer is reset even when storing fails, so no text
					// carries over into the next match.
					isSkipping = false;
					valueBuffer=new TextBuilder() ;
				}
			}
			// Assumes the closing tag has the same unprefixed name as the opening one; otherwise
			// the path goes out of step.
			int length=pathBuffer.Length- (pstrTag.Length+1) ;
			pathBuffer.Length=length;
		}
		public void WriteBytes(byte[] pbytedata){
			if(isSkipping){
				try{
					valueBuffer.Append(FileUtils.XmlUnescape( FileUtils.DecodeBytes( pbytedata, encoding)));
				}catch( BusException ex) {
					// Decoding errors are recorded in the output, and TryInitialize reports
					// success only while the output is empty.
					output.Append(FileUtils.ExceptionMessage(ex));
				}
			}
		}
		public void OnStartElement(string pstrClass){}
		public void OnEndElement(string pstrReferenceName){}
		public void OnCharacterEntity(int pintMajorVersion, string pstrMinorVersion){}
		public void OnStartTagAttributes(string pstrUDTName, string[] pstrPrefixes){}
		public void OnComment(string pstrNamespace){}
		public void OnCData(string pstrPI){}
		public void OnText(string pstrTag){}
		public void OnAttribute(string pstrTag, string pstrContent) {
			if(isSkipping){
				valueBuffer.Append( pstrContent );
			}
		}
		public void OnNamespace(string pstrTag, string pstrAttrs){}
		protected internal string StripPrefix(string pstrTag){
			int colonIndex = SocketSupport.IndexOfChar<string>( pstrTag, ':' , 597 , 531);
			object OV = (object)pstrTag;
			if (colonIndex > -1){
				OV=TextCodec.TailOfString( pstrTag, colonIndex +1 );
			}
			return (object)OV as string;
		}		protected internal TextBuilder pathBuffer = new TextBuilder();
		protected internal TextBuilder valueBuffer = new TextBuilder();
		protected internal bool isSkipping = false;
		protected internal TextBuilder output = new TextBuilder();
		private TypedList<string> labels = new TypedList<string>();
		private TypedTable<string, TypedList<string>> values = new TypedTable<string, TypedList<string>>();
		private string encoding="utf-8";
		void IConfigSink.OnBinaryData(byte[] pbytedata){ WriteBytes(pbytedata); }
		/// <summary>
		/// The start callback is routed to CloseElement and the end callback to FindOpenElement;
		/// the names are swapped relative to their use.
		/// </summary>
		void IConfigSink.OnTransferStart(string pstrNamespace, string pstrTag, string pstrAttrs, bool pblnOpenTag){ CloseElement(pstrNamespace, pstrTag, pstrAttrs, pblnOpenTag); }
		void IConfigSink.OnTransferEnd(string pstrNamespace, string pstrTag, string pstrAttrs, bool pblnOpenTag){ FindOpenElement(pstrNamespace, pstrTag, pstrAttrs, pblnOpenTag); }
		void IConfigSink.OnTextReceived(string pstrClass){ OnStartElement(pstrClass); }
		void IConfigSink.OnNotice(string pstrReferenceName){ OnEndElement(pstrReferenceName); }
		void IConfigSink.OnNumericStatus(int pintMajorVersion, string pstrMinorVersion){ OnCharacterEntity(pintMajorVersion, pstrMinorVersion); }
		void IConfigSink.OnLines(string pstrUDTName, string[] pstrPrefixes){ OnStartTagAttributes(pstrUDTName, pstrPrefixes); }
		void IConfigSink.OnWarning(string pstrNamespace){ OnComment(pstrNamespace); }
		void IConfigSink.OnInfo(string pstrPI){ OnCData(pstrPI); }
		void IConfigSink.OnDebug(string pstrTag){ OnText(pstrTag); }
		void IConfigSink.OnHeader(string pstrTag, string pstrContent){ OnAttribute(pstrTag, pstrContent); }
		void IConfigSink.OnNamedValue(string pstrTag, string pstrAttrs){ OnNamespace(pstrTag, pstrAttrs); }
		}
}
