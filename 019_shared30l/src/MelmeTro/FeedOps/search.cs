/*
 * Searches the items of one feed for query keywords and outputs the items that pass; Filter reuses
 * it to drop matching items instead. Exec sets the match scheme and attribute list, parses the
 * query into SearchElement entries, then calls the feed with this object as callback. FireItem
 * therefore runs for each feed item, tests every element against the chosen attributes and keeps
 * passing items in searchResults. After the call returns, the results are sorted on
 * feed:matchcount and pushed. scheme and actAsFilter must be set before ReadQuery, since each
 * element takes its scheme and default mode when created.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using shared30l;

namespace MelmeTro.FeedOps {
public class Search: FeedOp, RSBOperation, RSBCallback {

	/// <summary>
	/// One parsed keyword: Scheme picks how Keyword is matched, Mode how its hits decide whether an
	/// item passes; Matched and Hits are reset for each item in FireItem.
	/// </summary>
	internal sealed class SearchElement {
		public const int CaseInsensitive = 0;
		public const int CaseSensitive   = 1;
		public const int Regex           = 2;
		public const int Glob            = 3;

		public const int Require         = 0;
		public const int Exclude         = 1;
		public const int OrMatch         = 2;

		public string Keyword;

		public int Scheme = CaseSensitive;
		public int Mode   = Require;

		public bool         Matched = false;
		public FeedList     Hits    = new FeedList();
	}

	/// <summary>
	/// Built by ReadQuery and reused for every item FireItem sees.
	/// </summary>
	private FeedList searchElements   = new FeedList();
	/// <summary>
	/// Attribute names to search; when matchAllAttributes is set, FireItem replaces it with each
	/// item's own names.
	/// </summary>
	private StringList      attrs     = new StringList();
	private bool  matchAllAttributes  = false;
	private bool removeXml            = false;

	// When set, keywords without a directive exclude the items that match them.
	protected internal bool actAsFilter = false; 

	/// <summary>
	/// Collects passing items across FireItem calls until Exec sorts and outputs them.
	/// </summary>
	private FeedList searchResults = new FeedList();
	private int scheme = SearchElement.CaseInsensitive;



	public virtual string Info() {
		 return  
			  "<rsb:info desc='Searches the items in a feed for the specified search string. " +
			       "You can add directives (inclusion criteria) to a search a keyword by adding a special character as the first character " +
				   "of the keyword. The character (-) excludes the items that match the keyword and the character (+) requires the items to match the keyword " +
				   "(in this case it is not sufficient to have some other matching keyword)." +
			   "'>" +
			   Core.FEEDNS +
			   FeedOp.HTTP_INFO+FeedOp.PROXY_INFO+FeedOp.NO_LOCAL +
			  
			   "<input name=feed desc=" +
			   "'The url of the feed to be searched.' required='true'" +
			   "/>"+
				
				"<input name=attrs desc=" +
			   "'A space separated list of attributes to search, use * to search all attributes.' default='*'" +
			   "/>" +
			   
			   "<input name=query desc=" +
			   "'A space separated list of keywords. Use quotes to search for a multi-word phrase. Repeat a quote to escape it.' req='true'" +
			   "/>" +

			   "<input name=scheme desc=" +
			   "'The scheme used to match the keyword to the text.' default='CASE-INSENSITIVE' values='CASE-INSENSITIVE, CASE-SENSITIVE, GLOB, REGEX' req='true'" +
			   "/>" +

			   "<input name=removexml desc=" +
			   "'Strip the XML/HTML markup from attributes before searching.' default='false' values='false, true'" +
			   "/>" + 
			   
			   "<output name=feed:match# desc=" +
			   "'The attributes that matched the search criteria.'" +
			   "/>"+
			   "<output name=feed:matchcount desc=" +
				"'The number of matches found in the item.'" +
			   "/>"+
			   "<output name='*:*' desc="+
			   "'The attributes from the feeds specified.'"+
			   "/>"+
			"</rsb:info>";
	}	
	
	
	public virtual void Exec(RSBContext ctx) {
		// Stored so FireItem, called back during ctx.Call, can create output items.
		this.ctx = ctx;
		if (WebUtils.GetDefaultFlag()) WebUtils.RejectUnsupportedInputs(ctx, null);

		HttpProxySettings old = null;
		try {
		
			string[] feedUrls = new string[]{ ctx.GetInput("feed") };	

			string schemeKey = ctx.GetInput("scheme");
			this.removeXml = LocalAddressHelper.IsRootedPath(ctx.GetInput("removexml"), 17, 20);
			// An unrecognised scheme value leaves scheme as it was, CaseInsensitive by default.
			if("CASE-INSENSITIVE".Equals(schemeKey))
				scheme = SearchElement.CaseInsensitive;
			else if("CASE-SENSITIVE".Equals(schemeKey))
				scheme = SearchElement.CaseSensitive;				
			else if("GLOB".Equals(schemeKey))
				scheme = SearchElement.Glob;
			else if("REGEX".Equals(schemeKey))
				scheme = SearchElement.Regex;

			if("true".Equals(ctx.GetInput("nolocal")))
				FeedOp.CheckLocalAccess(feedUrls);

			ProcessFeedAuthParamInput(ctx);

			old = ProcessProxyParamInput(ctx);
		
			// The separator string holds a space and a comma; a '*' anywhere in the list switches
			// to searching every attribute, so "rss:title *" searches all.
			attrs= WebUtils.SplitKeyValues(ctx.GetInput("attrs")," ,");
			for(int i = 0; i < attrs.nU(); i++) {
				if("*".Equals((string)attrs.y(i))) {
					matchAllAttributes = true;
					break;
				}
			}

			// Must follow the scheme selection, because AddSearchelement copies the current scheme
			// into each element.
			this.ReadQuery(ctx.GetInput("query"));
		
			// search the feed
			ctx.Call( ctx.GetInput("feed"), ctx.CreateItem(), (RSBCallback)this, ctx.CreateItem());
		
			// output the results sorted by the number of matches
			searchResults.nt(new RSBItemSorter(new string[]{"feed:matchcount"}, new bool[]{false}, new int[]{4}));
			for(int i = 0; i < searchResults.nq(); i++) {
				RSBItem outputItem = ((RSBItem)searchResults.nq(i));
				// if an item has matched anything, the feed:matches and the attributes that matches will be output
				ctx.GetOutputItem().CopyFrom(outputItem);
				ctx.PushItem();
			}
		} finally {
			RestoreProxySettings( ctx, old); 
		}
	}
	
	/**
	* feedSearch support methods
	*/
	protected internal void AddSearchelement(string searchWord) {
		SearchElement element= new SearchElement();

		// '+' gives Require, '-' Exclude and '|' OrMatch, each stripped from the keyword; any
		// other first character keeps the word whole and gives OrMatch, or Exclude when
		// actAsFilter is set, so Filter's "spam" drops items containing spam.
		char firstChar= Asn1Object.GetCharAt(searchWord, 0, 402, 414);
		switch(firstChar) {
			case '+':
				element.Mode = SearchElement.Require;
				     searchWord = AttributeNameMatcher.rm(searchWord, 1);
				break;
		
			case '-':
				     element.Mode = SearchElement.Exclude;
				     searchWord = AttributeNameMatcher.rm(searchWord, 1);
				break;
		
			case '|':
				     element.Mode = SearchElement.OrMatch;
				     searchWord = AttributeNameMatcher.rm(searchWord, 1);
				break;
				
			default:
                    if (!this.actAsFilter) 
					    element.Mode = SearchElement.OrMatch;
					else
					    element.Mode = SearchElement.Exclude;
					break;
		} // switch
      // Each element keeps the scheme chosen in Exec at parse time.
      element.Scheme = scheme;
      element.Keyword = searchWord;
      searchElements.Add(element);
	} // Search.AddSearchElement()

	/// <summary>
	/// Splits on unquoted spaces; ' and " both toggle one phrase flag and are dropped, while spaces
	/// inside a phrase are kept. +rss "big news" -spam adds Require rss, OrMatch big news and
	/// Exclude spam. A closing quote does not end a word, so "a b"c yields a bc, and two adjacent
	/// quotes add nothing.
	/// </summary>
	protected internal void ReadQuery(string query) {
		string searchWord = "";
		bool insidePhrase = false;
		for(int i = 0; i < query.Length; i++) {
			char nextChar= Asn1Object.GetCharAt(query, i, 2, 14);
			switch(nextChar) {
				case ' ':
					// The length check keeps leading or repeated spaces from adding empty
					// keywords.
					if(!insidePhrase && searchWord.Length > 0) {
						AddSearchelement(searchWord);
						searchWord = "";
					} else if(insidePhrase) {
						searchWord+=nextChar;
					}
					break;
					
				case '\'':
				case '"':
				    insidePhrase = !insidePhrase;
					break;

				default:
					searchWord += nextChar;
					break;
			} // switch
		}
		// Flushes the last word, which has no trailing space; an unclosed phrase also ends here.
		if(searchWord.Length > 0)
			AddSearchelement(searchWord);
	}

	// Callback invoked for each item of the searched feed.

	public void FireItem(RSBItem outputItem) {
		// A fresh copy receives the match attributes, so the feed's own item is not changed.
		RSBItem output = ctx.CreateItem();
		XmlTextCollector collector = new XmlTextCollector();
		
		// attrs is rebuilt from this item's names, so items with different attributes are each
		// searched over their own set.
		if (matchAllAttributes) attrs = ((RssItemWrapper)outputItem).GetAttrSet().ListNames("*");
		output.CopyFrom(outputItem);
		
		// Initialize search tokens.
		for (int i = 0; i < searchElements.nq(); i++)
		{
			// The same elements serve every item, so without this reset hits from earlier items
			// would carry over.
			SearchElement element = (SearchElement)searchElements.nq(i);
			element.Matched = false;
			element.Hits = new FeedList();
		} // for i
		

		for( int i = 0; i < attrs.nU(); i++) {
			string attrName = (string)attrs.y(i);
			string attrValue = "";
			// All values of a multi-valued attribute are joined without separator into one string
			// before matching; with removexml each value first goes through ParseXmlText.
			for(int nthValue = 0; nthValue < output.GetAttrCount(attrName); nthValue++) {
				string value = output.GetAttr(attrName, nthValue);
				if(removeXml)
					value = collector.ParseXmlText(value);
				attrValue += value;
			}

			// Each element tests the joined text and records the attribute name in its Hits on a
			// match.
			for( int j = 0; j < searchElements.nq(); j++) {
				SearchElement element = (SearchElement)searchElements.nq(j);
				switch(element.Scheme) {
					// Check element against the given input
					
					case SearchElement.Regex:
						if(WebUtils.MatchesPattern(element.Keyword, attrValue)) { 
							element.Hits.Add(attrName); 
						}
						break;

					case SearchElement.CaseSensitive:
						if(IndexFinder.M(attrValue, element.Keyword, 890, 811) != -1)
							element.Hits.Add(attrName);
						break;

					case SearchElement.Glob:
						if(ErrorMatcher.MK(attrValue, element.Keyword)) 
							element.Hits.Add(attrName); 
						break;
																
					default:
						// The default branch serves CaseInsensitive: text and keyword both pass
						// through EncodedSettingsSequence.TransformText before the IndexFinder.M
						// check.
						if(IndexFinder.M(EncodedSettingsSequence.TransformText(attrValue, 875, 799), EncodedSettingsSequence.TransformText(element.Keyword, 782, 890), 874, 827) != -1) 
							element.Hits.Add(attrName); 
						break;
				} // switch
			} // for j
			
		} // for i

		// Count the hits of the elements that do not exclude.
		int matchCount = 0;
		// Sums hits of Require and OrMatch elements only: rss hitting title and description plus
		// +news hitting title gives 3.
		for( int i = 0; i < searchElements.nq(); i++) {
			SearchElement element = (SearchElement)searchElements.nq(i);
			if(element.Mode==SearchElement.Exclude)
				continue;

			matchCount+= element.Hits.nq();
		} // for i
			

		// For each element, see if it passes its test
		bool success = true;
		// An item passes when each Require element hit, each Exclude element did not, and, if
		// there are OrMatch elements, some non-Exclude element hit; an OrMatch keyword need not
		// hit itself. With only Exclude elements, as in a plain Filter query, each item without a
		// hit passes with feed:matchcount 0.
		for( int i = 0; i < searchElements.nq(); i++) {
			SearchElement element = (SearchElement)searchElements.nq(i);
			if(element.Mode==SearchElement.Require) {
				// All conditions must be met
				if(element.Hits.nq() > 0) {
					element.Matched = true;
					continue;
				}
				success = false;
			} // if Require
			if(element.Mode==SearchElement.OrMatch) {
				// Any condition must be met
				if(matchCount > 0) {
					element.Matched = true;
					continue;
				}
				success = false;
			} // if OrMatch
			if(element.Mode==SearchElement.Exclude) {
				// Everything else must be filtered out
				if( element.Hits.nq() <= 0 ) {
					element.Matched = true;
					continue;
				}
				success = false;
			} // if Exclude
		} // for i
					
		// Report if the item passes all the elements' requirements.
		if(success) {
			output.SetAttr("feed:matchcount", ""+matchCount);
			for( int i = 0; i < searchElements.nq(); i++) {
				SearchElement element = (SearchElement)searchElements.nq(i);

	            // Don't show the not used search words.
	            if(element.Mode==SearchElement.Exclude) continue;
					
				// Show matched attributes.
            for( int j = 0; j < element.Hits.nq(); j++) {
					string attr = (string)element.Hits.nq(j);
														
					// feed:match# is set once per hit of each Require or OrMatch element, so an
					// attribute hit by two keywords is set twice.
					output.SetAttr("feed:match#", attr);
					
				} // for j
					
			} // for i
				
			this.searchResults.Add(output);
		} // if success
	} // Search.FireItem();

	/// <summary>
	/// Calls Monitor.Wait on obj with the timeout; key1 and key2 are not used.
	/// </summary>
	internal static bool WaitOnMonitor(object obj, int timeout, int key1, int key2) {
		return Monitor.Wait(obj, timeout);
	}

	/// <summary>
	/// Returns encoding.GetMaxByteCount(charCount); key1 and key2 are not used.
	/// </summary>
	internal static int GetMaxByteCount(Encoding encoding, int charCount, int key1, int key2) {
		return encoding.GetMaxByteCount(charCount);
	}
} // class Search



/// <summary>
/// Search with actAsFilter on: plain keywords become Exclude elements, so items containing them are
/// dropped, while keywords starting with +, - or | keep their meaning.
/// </summary>
public class Filter: Search {
	
	public override string Info() {
		 return 
			  "<rsb:info desc=" +
			  "'Filters the items in a feed that contain the specified filter string. " +
			  "This operation is simply the opposite of feedSearch." +
			  "'>" +
			  Core.FEEDNS +
			  FeedOp.HTTP_INFO+FeedOp.PROXY_INFO+FeedOp.NO_LOCAL+
			  "<input name=feed desc='The url of the feed to be searched.' required='true'/>"+
				
			  "<input name=attrs desc=" +
			  "'A space separated list of attributes (rss:title, rss:description etc.) used to compare with the query words.' default='*'" +
			  "/>"+
	
			  "<input name=query desc=" +
			  "'A space separated list of keywords used to remove items from the feed. Use quotes to search for a multi-word phrase.' req='true'" +
			  "/>"+

			  "<input name=removexml desc=" +
			  "'A boolean to decide whether or not to strip the XML/HTML markup from attributes before searching.' default='false' values='false, true'" +
			  "/>"+

			  "<input name=scheme desc=" +
			  "'The scheme used to match the keyword to the text.' default='CASE-INSENSITIVE' values='CASE-INSENSITIVE, CASE-SENSITIVE, REGEX, GLOB' req='true'" +
		   "/>"+
			  "<output name=feed:match# desc=" +
			  "'Attributes that matched the search criteria. Only available if you include search words (+ or |).'"+
			  "/>"+
			  "<output name=feed:matchcount desc=" +
			  "'Number of matches found in the item. Only available if you include search words (+ or |).'"+
			  "/>"+
			  "<output name='*:*' desc="+
			  "'Attributes from the feeds specified.'"+
			  "/>"+
			  "</rsb:info>";
	}
								 
	/// <summary>
	/// actAsFilter must be set before base.Exec, because ReadQuery, called from there, reads it
	/// when assigning default modes.
	/// </summary>
	public override void Exec( RSBContext ctx ) {
		// Signal to any base class that we are acting as a filter
		actAsFilter = true;
		
		if (WebUtils.GetDefaultFlag()) WebUtils.RejectUnsupportedInputs(ctx, null);

		base.Exec(ctx);
	}

	/// <summary>
	/// Returns collection[name]; key1 and key2 are not used.
	/// </summary>
	internal static string GetValue(NameValueCollection collection, string name, int key1, int key2) {
		return collection[name];
	}
}

} // namespace MelmeTro.FeedOps
