/*
 * Joins two feeds, master and detail, as a relational join combines two tables. Exec builds the
 * JoinCondition list in ValidateParameter and fetches both feeds through AuthenticatedFeedCall,
 * the detail feed optionally on another thread. ReportJoin then compares every master item with
 * every detail item, and MergedItem builds one output item per matching pair. Outer join types
 * also emit the unmatched items of one or both sides, and each result item is copied to the output
 * and pushed.
 */
using System;
using System.Xml.XPath;
using System.Configuration;
using shared30l;

namespace MelmeTro.FeedOps {
public class Join: FeedOp, RSBOperation {

	/// <summary>
	/// These lowercase constants are compared with the jointype input after
	/// EncodedSettingsSequence.TransformText; any type other than cross join is filtered by the
	/// conditions like an inner join, and only the outer types add unmatched items.
	/// </summary>
	static protected readonly  string CROSS_JOIN = "cross join";
	static protected readonly  string IJOIN = "inner join";
	static protected readonly  string LEFT_OUTER_JOIN = "left outer join";
	static protected readonly  string RIGHT_OUTER_JOIN = "right outer join";
	static protected readonly  string FULL_OUTER_JOIN  = "full outer join";

	// Authentication inputs of the master and the detail feed.
	private static string AUTH_INFO =
		"<input name='master:user' desc='The user requesting authentication to use for get the master feed.'/>" +
		"<input name='master:password' desc='The password to use for authentication.'/>" +
		"<input name='master:auth' desc='The authentication scheme to use.' values='basic,digest'/>" +
		"<input name='master:http_headers' desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>" +
		"<input name='detail:user' desc='The user requesting authentication to use for get the detail feed.'/>" +
		"<input name='detail:password' desc='The password to use for authentication.'/>" +
		"<input name='detail:auth' desc='The authentication scheme to use.' values='basic,digest'/>" +
		"<input name='detail:http_headers' desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";

	// Setting of the join.
	private StringList join_ons = new StringList();
	
	/// <summary>
	/// Set by Exec; ReportJoin, IsMatched and ValidateParameter receive it as an argument instead
	/// of reading this field.
	/// </summary>
	private string joinType = CROSS_JOIN;

	public string Info() {
		 return 
		       "<rsb:info desc="+
 		       "'Joins the items of the feeds.'" +
			   ">" +
			   Core.FEEDNS +
			   AUTH_INFO+FeedOp.PROXY_INFO+FeedOp.NO_LOCAL+FeedOp.PARALLEL_SWITCH +

			   "<input name='master' desc=" +
			   "'The url of the master feed to use for join.' required='true'" +
				"/>"+
				"<input name='detail' desc=" +
			   "'The url of the detail feed to use for join.' required='true'" +
				"/>"+
				"<input name='jointype' desc=" +
			   "'The join type to use for join.' values='Cross Join, Inner Join, Left Outer Join, Right Outer Join, Full Outer Join' default='Cross Join' required='true' "+
			   "/>"+ 
			   "<input name='master:attr#' desc=" +
			   "'The attribute name of the master feed used in the join condition.'" +
				"/>"+
				"<input name='conditionop#' desc=" +
			   "'The operator to use for the join condition.' values='=,<>,>,<,>=,<=' default='=' "+
			   "/>" +
			   "<input name='detail:attr#' desc=" +
			   "'The attribute name of the detail feed used in the join condition.' " +
				"/>"+
				"<output name='*:*' desc="+
			   "'Attributes from the feeds specified. If an attribute exists in both the master and the detail feed, the attribue from the detail feed will use appear with _detail suffix appended to the attribute name.'"+
			   "/>"+
			   "</rsb:info>";
	}

	#region Exec
	public void Exec(RSBContext ctx) {
      if (WebUtils.GetDefaultFlag()) WebUtils.RejectUnsupportedInputs(ctx, null);
		// Decides whether the detail feed is fetched on a separate thread while the master feed is
		// fetched on this one.
		bool parallel = LocalAddressHelper.IsRootedPath( ctx.GetInput("parallel"), 728, 733 );
		
		string masterTable = ctx.GetInput("master");
		string detailTable = ctx.GetInput("detail");

	   // Each call reads its credentials from inputs carrying its own prefix, matching the master:
	   // and detail: entries of AUTH_INFO.
	   AuthenticatedFeedCall master = new AuthenticatedFeedCall(ctx, masterTable, "master:");
	   AuthenticatedFeedCall detail = new AuthenticatedFeedCall(ctx, detailTable, "detail:");


		this.joinType = EncodedSettingsSequence.TransformText(ctx.GetInput("jointype"), 825, 845);
		// Runs before either feed is fetched, so unequal attribute counts, a missing condition or
		// a bad operator fail the operation without fetching.
		ValidateParameter(this.joinType, join_ons, ctx);
		
		if( LocalAddressHelper.IsRootedPath(ctx.GetInput("nolocal"), 390, 387) ) {
		   FeedOp.CheckLocalAccess(new string[]{ masterTable, detailTable });
		}

		// Open detail.
		if(parallel) {
		   // The detail call is started before master.Invoke so both fetches overlap; in the
		   // sequential case both run one after the other on this thread.
		   FeedOp.StartAsync(detail);
		} else {
		   detail.Invoke();
		}
		
		// Open master.
		master.Invoke();
		
		// Wait for the detail callback to complete.
		if(parallel) {
		   // Blocks until the background detail call signals DoneEvent; an exception on that
		   // thread surfaces only here, through LastException, and is rethrown wrapped, while
		   // detail.Invoke in the sequential case throws directly.
		   RSBDataItem.WaitForHandle(detail.DoneEvent, 966, 1004);
		   if(detail.LastException != null)
				throw FeedJoinHelper.WrapJoinException(detail.LastException);
		} 
			

		// Both item buffers must be complete here, which is why the wait above comes first.
		StringList result = ReportJoin(master.itemBuffer, detail.itemBuffer, joinType, join_ons, ctx);

		for(int i = 0; i < result.nU(); i++) {
		   // Output order follows ReportJoin: matched pairs in master-then-detail order, then
		   // unmatched master items, then unmatched detail items.
		   ctx.GetOutputItem().CopyFrom((RSBItem)result.N(i));
		   ctx.PushItem();
		}
	}

	/**
	* Return join result based on the join type.
	*/
	static private StringList ReportJoin(StringList master, StringList detail, string joinType, StringList join_ons, RSBContext ctx) {
		StringList result = new StringList();

		// This is used if the left or right outer join is specfied.
		StringList filteredMaster = new StringList();
		// filteredMaster and filteredDetail record each item that matched at least once, so the
		// outer-join passes can find the items never reported.
		StringList filteredDetail = new StringList();
		
		// compared goes to every JoinCondition.Matches call through IsMatched; merged is the
		// attribute-name map shared by all MergedItem calls of this join, so a renamed detail
		// attribute can keep one name across rows.
		AttributeMap compared = new AttributeMap();
		AttributeMap merged = new AttributeMap();
		
      // Every master item is tested against every detail item: 100 by 50 items make 5000 IsMatched
      // calls, and a master item matching three detail items yields three result items.
      for(int masterCount = 0; masterCount < master.nU(); masterCount++) {
			RSBItem masterItem = (RSBItem)master.N(masterCount);
			
			for(int detailCount = 0; detailCount < detail.nU(); detailCount++) {

				RSBItem detailItem = (RSBItem)detail.N(detailCount);
				
				if( !IsMatched( masterItem, detailItem, joinType, join_ons, compared) ) 
				   continue;

				result.Add( MergedItem( masterItem, detailItem, ctx, merged ) );
				// The Contains checks keep each item once in the filtered lists even when it
				// matches several partners.
				if(!filteredMaster.Contains(masterItem)) filteredMaster.Add(masterItem);
				if(!filteredDetail.Contains(detailItem)) filteredDetail.Add(detailItem);
			} // for detail
		} // for master
			
		// Report unmatched items when OUTER_JOIN is required.
		bool checkRightOuterJoin = (filteredMaster.nU() < master.nU()) && (LEFT_OUTER_JOIN.Equals(joinType) || FULL_OUTER_JOIN.Equals(joinType));

		// checkRightOuterJoin is true when some master item never matched and the type is left or
		// full outer; checkLeftOuterJoin likewise for unmatched detail items with right or full
		// outer.
		bool checkLeftOuterJoin  = (filteredDetail.nU() < detail.nU()) && (RIGHT_OUTER_JOIN.Equals(joinType) || FULL_OUTER_JOIN.Equals(joinType));

		// Append all the master items that have not been reported.
		if(checkRightOuterJoin) {
		   for(int masterCount = 0; masterCount < master.nU(); masterCount++) {
				RSBItem masterItem = (RSBItem)master.N(masterCount);
				
				if( filteredMaster.Contains( masterItem ) )
				   continue;
				// A null detail gives an item carrying only the master attributes.
				result.Add( MergedItem( masterItem, null, ctx, merged ) );
			}
		} // if checkRightOuterJoin
			
		// Append all the detail items that have not been reported.
		if(checkLeftOuterJoin) {
		   for(int detailCount = 0; detailCount < detail.nU(); detailCount++) {
				RSBItem detailItem = (RSBItem)detail.N(detailCount);
				if( filteredDetail.Contains( detailItem ) ) continue;
				// A null master gives an item with only detail attributes, under names from
				// merged: a detail title renamed title_detail in an earlier row appears as
				// title_detail here too.
				result.Add( MergedItem(null, detailItem, ctx, merged ) );
			}
		} // if checkLeftOuterJoin

		return result;
	} // ReportJoin()

	/**
	* Returns the merged element of the elements.
	*/
    static private RSBItem MergedItem(RSBItem master, RSBItem detail, RSBContext ctx, AttributeMap attrMapping) {
		// ret is a new item from ctx, so neither input item is changed.
		RSBItem ret = ctx.CreateItem();
		
		// Copy from master.
		if(master != null)
		   ret.CopyFrom(master);
		// Attach the detail items.
		if(detail != null) {
		   string[] detailAttrs = detail.ListAttrs();
			for(int nthAttr = 0; nthAttr < detailAttrs.Length; nthAttr++) {
				string attr = detailAttrs[nthAttr];
				// When the HasKey check finds a mapped name for this detail attribute and ret has
				// no value under that name, the mapped name is reused.
				if(MelmeTro.TimerOps.Start.HasKey(attrMapping, attr, 609, 603) && ret.GetAttrCount((string)attrMapping.nq(attr)) == 0)
				   attr = (string)attrMapping.nq(attr);
				else {
					// Otherwise "_detail" is appended until the name is free in ret: with master
					// attributes title and title_detail, detail title becomes title_detail_detail.
					// Only the first rename of each detail attribute is stored in the map.
					while(ret.GetAttrCount(attr) > 0)
				       attr += "_detail";
					if(!MelmeTro.TimerOps.Start.HasKey(attrMapping, detailAttrs[nthAttr], 609, 603))
					   attrMapping.MK(detailAttrs[nthAttr], attr);
				}
				// Every value of a multi-valued detail attribute is copied at its own index under
				// the chosen name.
				for(int i = 0, cnt = detail.GetAttrCount(detailAttrs[nthAttr]); i < cnt; i++)
				   ret.SetAttr(attr, detail.GetAttr(detailAttrs[nthAttr], i), i);
			}
		} // if detail != null

		return ret;
	}
	
	static private bool IsMatched( RSBItem masterItem, RSBItem detailItem,
	                               string joinType, StringList join_ons, AttributeMap c )
	{
       // CROSS JOIN is sepcial.
       if(CROSS_JOIN.Equals(joinType))
	       return true;
       // Conditions are combined with AND, and the first failing one rejects the pair; a cross
       // join never reaches here, so conditions given with it are ignored.
       for(int joinCount = 0; joinCount < join_ons.nU(); joinCount++) {
		   if( !((JoinCondition)join_ons.N(joinCount)).Matches( masterItem, detailItem, c ) )
		       return false;
	   } // for
	   return true;
	}

	private static void ValidateParameter(string joinType, StringList join_ons, RSBContext ctx) {
		// The nth master:attr is paired with the nth detail:attr, so the two counts must be equal.
		int masterAttrCount = ctx.GetInputCount("master:attr");
		int detailAttrCount = ctx.GetInputCount("detail:attr");
		
		if(masterAttrCount!=detailAttrCount)
		   throw FeedJoinHelper.CreateJoinError("The numbers of master:attr and detail:attr are not match.");

		// Every type except cross join needs at least one condition; an inner join with no
		// attributes fails here.
		if(!( CROSS_JOIN.Equals(joinType) || masterAttrCount > 0))
		   throw FeedJoinHelper.CreateJoinError("The "+joinType+" needs one valid join condition at least.");

		int opCount = ctx.GetInputCount("conditionop");
		
		for(int nthMasterAttr = 0; nthMasterAttr < masterAttrCount; nthMasterAttr++) {
		   string op = null;
		   // Operators are optional and positional: with two attribute pairs and one conditionop
		   // '<', the first condition uses '<' and the second falls back to JoinCondition.Equal,
		   // as does a blank op.
		   if(opCount > nthMasterAttr)
		       op = ctx.GetInput("conditionop", nthMasterAttr);

		   // The JoinCondition constructor throws on blank attribute names or an unknown operator;
		   // conditions are added to the list Exec passes in.
		   join_ons.Add(new JoinCondition(ctx.GetInput("master:attr", nthMasterAttr),
								   ctx.GetInput("detail:attr", nthMasterAttr),
								   FeedJoinHelper.IsBlankInput(op) ? JoinCondition.Equal : op));
		} // for i
	} // ValidateParameter()
#endregion
}

} // namespace MelmeTro.FeedOps
