/*
 * Renders a static help page that lists IDoc message types beside EDIFACT and X12 counterparts,
 * writing HTML through PrintElement.WriteOutput into the caller's ScriptContext. Exec may first
 * set an X-Frame-Options header on a response from ContextFactory. It then writes the layout head,
 * an intro paragraph, an inbound table of 47 rows, an outbound table of 38 rows, and the closing
 * layout and scripts. Each table is built from many small strings whose tag boundaries fall
 * mid-row, so they only form valid rows in the order written. GetRootKeyWord and ExecRSB work as
 * on the logon help page.
 */
using System;
using QuadeRix;
namespace MelmeTro.help.mft
{
	sealed class pg_idocmessage_rst : HelpPageBase, IKeywordResolver
	{
		/// <summary>
		/// Same base arguments as pg_idoclogon_rst: three nulls and "*".
		/// </summary>
		public pg_idocmessage_rst() : base((String)null, (String)null, (String)null, "*"){}
		/// <summary>
		/// After the header step there is no branching, so the strings written are the same on
		/// every call; only whether a header gets set varies.
		/// </summary>
		protected internal override void Exec(ScriptContext ctxi)
		{
			IFileAccessor accessor;
			// A null result is allowed and only means that no header is set.
			accessor = ContextFactory.CreateWrapper();
			IDirectoryWriter response;
			bool skipHeaders;
			// Headers are skipped when no accessor is available or when ctxi.Format.Validity.Depth() is
			// above 1. The page markup is written either way, and response stays null.
			skipHeaders = (accessor == null || ctxi.Format.Validity.Depth() > 1);
			response = null;
			if (!skipHeaders)
			{
				response = accessor.CreateResponse();
				// Set on the response before any markup is written; SAMEORIGIN limits framing to
				// pages of the same origin.
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// Opens the layout table, the right-hand cell and the whiframe, wrapper and content
			// divs. All of them stay open until the closing write after the outbound table, so
			// content written after that call would fall outside the layout.
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Common IDoc Messages</h1>\r\n\r\n\r\n\r\n", false, false), ctxi);
			// The rows below are display text only; no message mapping happens in code.
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>Below is a list of commonly used IDoc messages listed with their EDIFACT and X12 counterparts.  This list is only a guide and there is no official mapping of IDocs to EDIFACT or X12 message formats.\r\n</p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\r\n<h2>Inbound Messages</h2>\r\r\n</p>\r\r\n", false, false), ctxi);
			// This paragraph is closed by the write that follows the inbound table, so the table
			// markup sits inside it.
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\n", false, false), ctxi);
			// Writes a hidden row of two empty cells, the six-cell header row with an empty sixth
			// cell, and then the first data row: ACLPAY, ACLPAY01, Freight invoice, INVOIC, 210
			// and an empty cell. It ends with an open <tr>, which the next string relies on by
			// starting with <td>.
			PrintElement.WriteOutput(new PrintElement("<p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=\"white-space:nowrap\"><b>MsgType</b> </td><td><b>BasicType</b> </td><td><b>Description</b> </td><td><b>EDIFACT</b> </td><td><b>X12</b> </td><td></td></tr><tr><td style=\"white-space:nowrap\">ACLPAY\t</td><td>ACLPAY01\t</td><td>Freight invoice\t            </td><td>INVOIC\t</td><td>210 </td><td></td></tr><tr>", false, false), ctxi);
				// Each row string holds six cells, the last empty, to match the header, and ends
				// by opening the next <tr>. Tabs and padding spaces inside cells only align the
				// source; HTML collapses them to single spaces, including in the nowrap first
				// column, where nowrap only stops wrapping.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">CREADV\t</td><td>PEXR2002\t</td><td>Credit advice\t              </td><td>CREADV\t</td><td>812 </td><td></td></tr><tr>", false, false), ctxi);
					// Rows indented one tab deeper repeat the previous MsgType with another
					// description or EDIFACT message; the indentation does not change the output.
					// The three CREADV rows differ in EDIFACT (CREADV, CREEXT, CREMUL) but share
					// X12 812.
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">CREADV\t</td><td>PEXR2002\t</td><td>Extended credit advice\t    </td><td>CREEXT\t</td><td>812 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">CREADV\t</td><td>PEXR2002\t</td><td>Multiple credit advice\t    </td><td>CREMUL\t</td><td>812 </td><td></td></tr><tr>", false, false), ctxi);
				// CREMAS and DEBMAS both map to PARTIN and 816, and they appear with the same
				// values in the outbound table.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">CREMAS\t</td><td>CREMAS04\t</td><td>Vendor/org. info\t            </td><td>PARTIN\t</td><td>816 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DEBADV\t</td><td>PEXR2002\t</td><td>Debit advice  \t            </td><td>DEBADV\t</td><td>812 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DEBADV\t</td><td>PEXR2002\t</td><td>Multiple debit advice\t      </td><td>DEBMUL\t</td><td>812 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DEBMAS\t</td><td>DEBMAS06\t</td><td>Customer/org. info\t          </td><td>PARTIN\t</td><td>816 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DELFOR\t</td><td>DELFOR01\t</td><td>Delivery schedule   \t      </td><td>DELFOR\t</td><td>830 </td><td></td></tr><tr>", false, false), ctxi);
				// An X12 cell can hold several comma-separated numbers as one text value, such as
				// "830, 862" here; nothing splits it.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DELINS\t</td><td>DELFOR02\t</td><td>Delivery schedule\t          </td><td>DELFOR\t</td><td>830, 862 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DELJIT\t</td><td>DELFOR01\t</td><td>Just in time delivery   \t  </td><td>DELJIT\t</td><td>830, 862 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DELORD\t</td><td>ORDERS05\t</td><td>Delivery request\t          </td><td>ORDERS\t</td><td>830, 850 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DESADV\t</td><td>DELVRY03\t</td><td>Delivery (dispatch advice)\t</td><td>DESADV\t</td><td>856, 940 </td><td></td></tr><tr>", false, false), ctxi);
				// PEXR2002 is the basic type of 11 inbound rows: CREADV 3, DEBADV 2, DIRDEB 1,
				// PAYEXT 3 and REMADV 2.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DIRDEB\t</td><td>PEXR2002\t</td><td>Direct debit\t              </td><td>DIRDEB\t</td><td>828 </td><td></td></tr><tr>", false, false), ctxi);
					// This second DIRDEB row differs from the one before it only in basic type,
					// PEXFI03, which has two extra spaces after its tab.
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DIRDEB\t</td><td>PEXFI03\t  </td><td>Direct debit\t              </td><td>DIRDEB\t</td><td>828 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">FINSTA\t</td><td>FINSTA01\t</td><td>Financial statement\t        </td><td>FINSTA\t</td><td>821, 822 </td><td></td></tr><tr>", false, false), ctxi);
				// GSVERF pairs EDIFACT ORDERS with X12 861, so each column is set per row rather
				// than derived from the other.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">GSVERF\t</td><td>GSVERF03\t</td><td>Credit memo procedure\t      </td><td>ORDERS\t</td><td>861 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">IFTMIN\t</td><td>SHPMNT04\t</td><td>Forwarding order\t          </td><td>IFTMIN\t</td><td>204, 304 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">INVOIC\t</td><td>INVOIC02\t</td><td>Vendor invoice\t            </td><td>INVOIC\t</td><td>810, 880 </td><td></td></tr><tr>", false, false), ctxi);
				// LOCKBX shares the FINSTA01 basic type with FINSTA but maps to PAYORD and 823.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">LOCKBX\t</td><td>FINSTA01\t</td><td>Lockbox\t                    </td><td>PAYORD\t</td><td>823 </td><td></td></tr><tr>", false, false), ctxi);
				// A bare "&" followed by a space displays as is. Text of letters and a semicolon
				// after it would be read as an entity, so such text needs "&amp;".
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">MBGMCR\t</td><td>MBGMCR03\t</td><td>Post goods mvmt. & PGI Del\t  </td><td>RECADV\t</td><td>856, 867, 945 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">MBGMCR\t</td><td>MBGMCR03\t</td><td>Goods mvmt. & goods receipt PO\t </td><td>RECADV\t</td><td>867, 944 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">ORDCHG\t</td><td>ORDERS05\t</td><td>PO change request\t          </td><td>ORDCHG\t</td><td>860, 876 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">ORDERS\t</td><td>ORDERS05\t</td><td>Customer PO\t                </td><td>ORDERS\t</td><td>850, 875 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">ORDRSP\t</td><td>ORDERS05\t</td><td>PO confirm\t                </td><td>ORDRSP\t</td><td>855, 865 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PAYEXT\t</td><td>PEXR2002\t</td><td>Extended payment order\t    </td><td>PAYEXT\t</td><td>820 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PAYEXT\t</td><td>PEXR2002\t</td><td>Multiple payment order\t    </td><td>PAYMUL\t</td><td>820 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PAYEXT\t</td><td>PEXR2002\t</td><td>Payment order\t              </td><td>PAYORD\t</td><td>820 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PROACT\t</td><td>PROACT01\t</td><td>Inventory report\t          </td><td>INVRPT\t</td><td>846, 852 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PROACT\t</td><td>PROACT01\t</td><td>Sales forecast\t            </td><td>SLSFCT\t</td><td>852 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PROACT\t</td><td>PROACT01\t</td><td>Sales report\t              </td><td>SLSRPT\t</td><td>852 </td><td></td></tr><tr>", false, false), ctxi);
				// This REMADV row uses EDIFACT CREADV like the CREADV rows above, but with X12 820
				// instead of 812.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">REMADV\t</td><td>PEXR2002\t</td><td>Credit advice\t              </td><td>CREADV\t</td><td>820 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">REMADV\t</td><td>PEXR2002\t</td><td>Payment advice\t            </td><td>REMADV\t</td><td>820 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">REQOTE\t</td><td>ORDERS05\t</td><td>Response to request for quotation\t</td><td>REQOTE\t</td><td>840 </td><td></td></tr><tr>", false, false), ctxi);
				// Another bare "& " like the MBGMCR rows; it shows as a plain ampersand.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SDPICK\t</td><td>SDPIID01\t</td><td>Pick/ship confirm & PGI\t    </td><td>RECADV\t</td><td>856, 867, 945 </td><td></td></tr><tr>", false, false), ctxi);
				// The SHPADV and SHPMNT rows carry the same basic type, description, EDIFACT and
				// X12 values; only the MsgType differs.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SHPADV\t</td><td>SHPMNT05\t</td><td>Advanced ship notification\t</td><td>SHPMNT\t</td><td>856 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SHPCON\t</td><td>DELVRY03\t</td><td>Ship confirm/PGI\t          </td><td>RECADV\t</td><td>856, 867, 945 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SHPMNT\t</td><td>SHPMNT05\t</td><td>Advanced ship notification\t</td><td>SHPMNT\t</td><td>856 </td><td></td></tr><tr>", false, false), ctxi);
				// SHPORD lists four X12 numbers, the most of any inbound row.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SHPORD\t</td><td>DELVRY03\t</td><td>Delivery dispatch order\t    </td><td>DESADV\t</td><td>830, 850, 856, 940 </td><td></td></tr><tr>", false, false), ctxi);
				// Both STATUS rows give X12 997; they differ in description and in EDIFACT, CONTRL
				// then FUNACK.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">STATUS\t</td><td>SYSTAT01\t</td><td>Acknowledgement\t            </td><td>CONTRL\t</td><td>997 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">STATUS\t</td><td>SYSTAT01\t</td><td>Functional acknowledgement\t</td><td>FUNACK\t</td><td>997 </td><td></td></tr><tr>", false, false), ctxi);
				// The two TXTRAW rows are identical apart from the EDIFACT cell, APERAK then
				// GENRAL.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">TXTRAW\t</td><td>TXTRAW02\t</td><td>Error report (text msg.)\t    </td><td>APERAK\t</td><td>824, 864 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">TXTRAW\t</td><td>TXTRAW02\t</td><td>Error report (text msg.)\t    </td><td>GENRAL\t</td><td>824, 864 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">WHSCON\t</td><td>DELVRY03\t</td><td>Stock confirmation & PGI\t  </td><td>RECADV\t</td><td>856, 867, 945 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">WHSORD\t</td><td>DELVRY03\t</td><td>Delivery stock order\t      </td><td>DESADV\t</td><td>940 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">WMTORD\t</td><td>WMTOID02\t</td><td>Transport request (goods mvmt.)\t</td><td>RECADV\t</td><td>856, 867, 945 </td><td></td></tr><tr>", false, false), ctxi);
				// Only the last row string closes the table and the center element instead of
				// opening a new <tr>, so that ending has to stay on whichever string comes last.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">WMMBXY\t</td><td>WMMBID02\t</td><td>Post goods receipt (goods mvmt.)\t</td><td>RECADV\t</td><td>867, 940, 945 </td><td></td></tr></table></center><p />\r\n", false, false), ctxi);
			// Closes the paragraph opened before the inbound table.
			PrintElement.WriteOutput(new PrintElement("</p>\r\r\n", false, false), ctxi);
			// The outbound section repeats the inbound pattern: a heading, an open paragraph, then
			// a table whose first string carries the hidden and header rows.
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\r\n<h2>Outbound Messages</h2>\r\r\n</p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\n", false, false), ctxi);
			// Unlike the inbound table's first string, this one stops after the header row's open
			// <tr>, so the first data row starts in the next write.
			PrintElement.WriteOutput(new PrintElement("<p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=\"white-space:nowrap\"><b>MsgType</b> </td><td><b>BasicType</b> </td><td><b>Description</b> </td><td><b>EDIFACT</b> </td><td><b>X12</b> </td><td></td></tr><tr>", false, false), ctxi);
				// N/A is plain text in the EDIFACT cell; the tab and four spaces after it collapse
				// in the output.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">BENREP\t</td><td>BENEFIT3\t</td><td>Benefit enrollment\t          </td><td>N/A\t    </td><td>834 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">CREMAS\t</td><td>CREMAS04\t</td><td>Vendor/org. info\t              </td><td>PARTIN\t</td><td>816 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DEBMAS\t</td><td>DEBMAS06\t</td><td>Customer/org. info\t            </td><td>PARTIN\t</td><td>816 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DELFOR\t</td><td>DELFOR01\t</td><td>Delivery schedule\t            </td><td>DELFOR\t</td><td>830 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DELINS\t</td><td>DELFOR02\t</td><td>Delivery schedule\t            </td><td>DELFOR\t</td><td>830, 862 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DELJIT\t</td><td>DELFOR01\t</td><td>Just in time delivery \t      </td><td>DELJIT\t</td><td>830, 862 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DESADV\t</td><td>DELVRY03\t</td><td>Delivery (dispatch advice)\t  </td><td>DESADV\t</td><td>830, 856, 940 </td><td></td></tr><tr>", false, false), ctxi);
					// The second DESADV row changes only the EDIFACT cell, IFTMIN instead of
					// DESADV. Outbound DESADV lists X12 830, 856, 940, where the inbound row lists
					// 856, 940.
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">DESADV\t</td><td>DELVRY03\t</td><td>Delivery (dispatch advice)  \t</td><td>IFTMIN\t</td><td>830, 856, 940 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">EXPINV\t</td><td>EXPINV04\t</td><td>Export invoice\t              </td><td>INVOIC\t</td><td>810, 880 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">IFTMIN\t</td><td>SHPMNT04\t</td><td>Forwarding order\t            </td><td>IFTMIN\t</td><td>204, 304 </td><td></td></tr><tr>", false, false), ctxi);
				// IMPINV has no X12 counterpart and shows N/A in that column.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">IMPINV\t</td><td>IMPINV01\t</td><td>Import declaration  \t        </td><td>CUSDEC\t</td><td>N/A </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">INVOIC\t</td><td>INVOIC02\t</td><td>Customer invoice  \t          </td><td>INVOIC\t</td><td>810, 880 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">MATMAS\t</td><td>MATMAS05\t</td><td>Material master/product data\t</td><td>PRODAT\t</td><td>832 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">ORDCHG\t</td><td>ORDERS05\t</td><td>PO change request\t            </td><td>ORDCHG\t</td><td>860, 876 </td><td></td></tr><tr>", false, false), ctxi);
				// Inbound ORDERS is described as a customer PO and outbound as a vendor PO, with
				// the same basic type and codes.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">ORDERS\t</td><td>ORDERS05\t</td><td>Vendor PO\t                    </td><td>ORDERS\t</td><td>850, 875 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">ORDRSP\t</td><td>ORDERS05\t</td><td>PO response\t                  </td><td>ORDRSP\t</td><td>855, 865 </td><td></td></tr><tr>", false, false), ctxi);
				// PEXR2002 is the basic type of 6 outbound rows: PAYEXT 3 and REMADV 3.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PAYEXT\t</td><td>PEXR2002\t</td><td>Extended payment order\t      </td><td>PAYEXT\t</td><td>820 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PAYEXT\t</td><td>PEXR2002\t</td><td>Multiple payment order\t      </td><td>PAYMUL\t</td><td>820 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PAYEXT\t</td><td>PEXR2002\t</td><td>Payment order\t                </td><td>PAYORD\t</td><td>820 </td><td></td></tr><tr>", false, false), ctxi);
				// Both PRICAT rows list the same four X12 numbers, 832, 879, 888 and 889, and
				// differ in description and EDIFACT.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PRICAT\t</td><td>PRICAT02\t</td><td>Price/sales catalog\t          </td><td>PRICAT\t</td><td>832, 879, 888, 889 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PRICAT\t</td><td>PRICAT02\t</td><td>Product data\t                </td><td>PRODAT\t</td><td>832, 879, 888, 889 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PROACT\t</td><td>PROACT01\t</td><td>Inventory report\t            </td><td>INVRPT\t</td><td>846, 852 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PROACT\t</td><td>PROACT01\t</td><td>Sales forecast\t              </td><td>SLSFCT\t</td><td>852 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">PROACT\t</td><td>PROACT01\t</td><td>Sales report\t                </td><td>SLSRPT\t</td><td>852 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">QUOTES\t</td><td>ORDERS05\t</td><td>Quotation\t                    </td><td>QUOTES\t</td><td>843 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">REMADV\t</td><td>PEXR2002\t</td><td>Credit advice\t                </td><td>CREADV\t</td><td>820 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">REMADV\t</td><td>PEXR2002\t</td><td>Debit advice\t                </td><td>DEBADV\t</td><td>820 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">REMADV\t</td><td>PEXR2002\t</td><td>Payment advice\t              </td><td>REMADV\t</td><td>820 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">REQOTE\t</td><td>ORDERS05\t</td><td>Request for quotation\t        </td><td>REQOTE\t</td><td>840 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SHPADV\t</td><td>SHPMNT05\t</td><td>Advanced ship notification\t  </td><td>SHPMNT\t</td><td>856 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SHPCON\t</td><td>DELVRY03\t</td><td>Ship confirmation\t            </td><td>RECADV\t</td><td>856, 867, 945 </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SHPMNT\t</td><td>SHPMNT05\t</td><td>Advanced ship notification\t  </td><td>SHPMNT\t</td><td>856 </td><td></td></tr><tr>", false, false), ctxi);
				// Outbound SHPORD has two rows: EDIFACT SHPORD with four X12 numbers, then DESADV
				// with 940 only. The inbound SHPORD row pairs DESADV with all four.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SHPORD\t</td><td>DELVRY03\t</td><td>Delivery dispatch order\t      </td><td>SHPORD\t</td><td>830, 850, 856, 940 </td><td></td></tr><tr>", false, false), ctxi);
					PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SHPORD\t</td><td>DELVRY03\t</td><td>Delivery dispatch order\t      </td><td>DESADV\t</td><td>940 </td><td></td></tr><tr>", false, false), ctxi);
				// SYIDOC and SYRECD share the description, EDIFACT IMPDEF and X12 N/A; they differ
				// in MsgType and basic type.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SYIDOC\t</td><td>SYIDOC01\t</td><td>EDI/IDoc guidelines definition\t</td><td>IMPDEF\t</td><td>N/A </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">SYRECD\t</td><td>SYRECD02\t</td><td>EDI/IDoc guidelines definition\t</td><td>IMPDEF\t</td><td>N/A </td><td></td></tr><tr>", false, false), ctxi);
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">WHSCON\t</td><td>DELVRY03\t</td><td>Stock confirmation\t          </td><td>RECADV\t</td><td>856, 867, 945 </td><td></td></tr><tr>", false, false), ctxi);
				// The last outbound row closes the table and the center element, as the WMMBXY row
				// does in the inbound table.
				PrintElement.WriteOutput(new PrintElement("<td style=\"white-space:nowrap\">WHSORD\t</td><td>DELVRY03\t</td><td>Delivery stock order\t        </td><td>DESADV\t</td><td>940 </td><td></td></tr></table></center><p />\r\n", false, false), ctxi);
			// Closes the paragraph opened before the outbound table; the extra line breaks only
			// shape the source.
			PrintElement.WriteOutput(new PrintElement("</p>\r\r\n\r\n\r\n", false, false), ctxi);
			// Ends the divs and the layout cell, row and table opened by the first write, then
			// adds the script tags.
			PrintElement.WriteOutput(new PrintElement("\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
			// The two content markers come after all other output, with nothing written between
			// them.
			PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
		}
        public HelpPageBase GetRootKeyWord()
        {
            // The page is its own root keyword, so this same instance is returned.
            return this;
        }
        public void ExecRSB(ScriptContext ctxi)
        {
            // Passes this page and the caller's context on to HelpPageBase.ApplyContext with no
            // work of its own.
            HelpPageBase.ApplyContext(this,ctxi);
        }
	}
}
