namespace MelmeTro.help.mft
{ 
	/// <summary>
	/// Being internal, the class can be named only inside its assembly, and other code reaches an
	/// instance as HelpPageBase or IKeywordResolver. It declares no fields, so nothing is kept on
	/// the instance between calls. Every run works only from the context it is handed and the
	/// static factory it calls.
	/// </summary>
	internal sealed class copyright_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
	{
		/// <summary>
		/// The parameterless constructor passes three null values and "*" to HelpPageBase, the same
		/// arguments the layout page and the introduction page pass. A new page modelled on this
		/// one should keep these arguments unless it is meant to behave differently from its
		/// siblings.
		/// </summary>
		public copyright_rst() : base(null, null, null, "*") {}

		/// <summary>
		/// Exec does all the rendering. Every write receives the same ctxi, so all output goes
		/// wherever that context directs it. The steps run top to bottom with no branch in the body
		/// and no early return: the header check, the opening chunk, the heading and the
		/// paragraphs, the closing chunk, then the two markers. Nothing here catches exceptions, so
		/// if a write throws, the chunks after it are not written. A chunk that is moved before the
		/// opening chunk or after the closing chunk lands outside the content div.
		/// </summary>
		protected internal override void Exec(QuadeRix.ScriptContext ctxi)
		{
			// A new wrapper is requested on each run and is not stored. When the factory returns
			// null, the header step is skipped and the page body is still written in full.
			QuadeRix.IFileAccessor opctx_3 = QuadeRix.ContextFactory.CreateWrapper();

			// The && stops at the null test, so Depth() is not called when there is no wrapper. At
			// depth 0 or 1 the header is set. At depth 2 or more the header step is skipped and
			// only the body is written.
			if (opctx_3 != null && ctxi.Format.Validity.Depth() <= 1)
			{
				// The response writer is obtained from the wrapper above, so it is requested only
				// inside the guarded branch and never when the wrapper is null.
				QuadeRix.IDirectoryWriter http_1 = opctx_3.CreateResponse();
				// X-Frame-Options with SAMEORIGIN tells browsers to display this page in a frame
				// only when the framing page has the same origin. The call comes before the first
				// body write, in keeping with HTTP sending headers ahead of the body.
				http_1.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}

			// The four stylesheet hrefs are relative, so they resolve against this page's own URL,
			// and moving the page to a folder at another depth changes where they point. This
			// chunk opens the layout table, row, left cell with an empty sizer div, right cell and
			// the nested wrapper and content divs, and it ends after the heading. Those elements
			// stay open until the closing chunk. The following calls each write one paragraph, the
			// title line and then sections 1 to 13 in order. In these verbatim strings each
			// doubled quote yields one quote character.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"

<link rel=""stylesheet"" type=""text/css"" href=""../../ui/common/css/help.css"" />
<link rel=""stylesheet"" type=""text/css"" href=""../lib/tree.css"" />
<link rel=""stylesheet"" type=""text/css"" href=""../lib/syntaxhighlighter/styles/shCore.css"" />
<link rel=""stylesheet"" type=""text/css"" href=""../lib/syntaxhighlighter/styles/shThemeDefault.css"" />

<table border=""0"" cellpadding=""0"" cellspacing=""0"" id=""whlayout"">
  <tr id=""whcontent""> 
        <td height=""100%"" id=whleftcol width=""1%"" style=""min-width:290px;"">        
      <div id='whsizer' style='width:280px;'>
            
      </div>
    </td>
        
    <td > 
      <div id=whiframe>        
                <div id=""wrapper"">
          <div id=""content"">
            <h1>Copyright & Licensing</h1>



", false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>END USER LICENSE AGREEMENT</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>THE TERMS AND CONDITIONS OF THIS END USER LICENSE AGREEMENT (""EULA"") CONSTITUTE A LEGAL AGREEMENT BETWEEN YOU (EITHER AN INDIVIDUAL OR, IF PURCHASED OR OTHERWISE ACQUIRED BY OR FOR AN ENTITY, SUCH ENTITY) (""YOUR OR ""LICENSEE"") AND MELMETRO (""COMPANY"") WITH RESPECT TO THE ABOVE-REFERENCED SOFTWARE APPLICATION, USER'S GUIDE, ANY MEDIA, ANY PRINTED MATERIALS AND ANY ""ONLINE"" OR ELECTRONIC DOCUMENTATION (COLLECTIVELY THE ""SOFTWARE"").  BY INSTALLING, COPYING, DOWNLOADING OR OTHERWISE ACCESSING THE SOFTWARE, OR ELECTRONICALLY ACCEPTING THIS EULA, LICENSEE COMPLETELY AND UNEQUIVOCALLY AGREES TO BE BOUND BY THE TERMS OF THIS EULA WITHOUT MODIFICATION, INCLUSIVE OF ANY FUTURE UPDATES.  COMPANY MAY MODIFY THIS EULA FROM TIME-TO-TIME, AS IT DEEMS NECESSARY OR APPROPRIATE. ANY DIFFERENCES BETWEEN THIS EULA AND THE ONLINE VERSION ARE SUPERSEDED BY THE ONLINE VERSION.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>In consideration of the mutual covenants herein expressed, and other true and valuable consideration, the receipt and adequacy of which is hereby acknowledged, the parties hereby agree as follows:</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>1. LICENSE GRANT.  The Software is licensed to You, not sold. In consideration of payment of licensing fees for the Software, Company hereby grants to Licensee, along with its subsidiaries and affiliates, a perpetual, non-transferable, non-exclusive, license to use such Software. Company shall provide Licensee with one (1) copy of the Software in object code form, via download. The term of such Software license shall commence on the date of download of such Software to Licensee. The Software and documentation may be used by Licensee's contractors solely for Licensee's business operations in accordance with the terms of this EULA, and Licensee shall be responsible for the compliance of contractors with the terms of this EULA.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>2. REGISTERED COPY.  After you have purchased the license to use the Software, and subject to the terms of this EULA, you are licensed to copy the Software only into the memory of the number of computers corresponding to the number of licenses purchased.  Under no circumstances may the Software be operated at the same time on more than the number of machines for which you have paid a separate license fee. You may not duplicate the Software in whole or in part, except that you may make one copy of the Software for backup archival purposes. You may terminate this license at any time by destroying the original and all copies of the Software in whatever form. You may permanently transfer all of your rights under this EULA provided you transfer all copies of the Software (including copies of all prior versions if the Software is an upgrade) and retain none, and the recipient agrees to the terms of this EULA.   Company must be notified of any transfer in ownership at the address shown in Section 13.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>3.  RESTRICTIONS.  (i) You may not reverse engineer, de-compile, disassemble, or otherwise attempt to create the source code from the Software; (ii) THIS SOFTWARE IS LICENSED TO OPERATE ON ONE CONCURRENT INSTANCE ON A SINGLE MACHINE; (iii) You may not use more Ports than stated in the license.  ""Port"" is defined as a separate unit of functionality in the Software.  For example, a port can be configured to perform a repeatable task e.g. send/receive files from a configured partner or transform a document from one form to another; (iv) You may not have more than one concurrent instance running on a single machine under a single license.  You must purchase another license in that instance;  (v) You may not use the Software to perform any unauthorized transfer of information (e.g. transfer of files in violation of a copyright) or for any illegal purpose; (vi) You may not rent, sell, lease, lend, or otherwise transfer or distribute the Software to others; (vii) You may not remove, hide, move, or alter any trademark, logo, copyright or other proprietary notices, legends, symbols or labels in the Software; and (viii) You may not modify, or create derivative works based upon the Software, in whole or in part.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>4.  TITLE.  All title and intellectual property rights in and to the Software are owned by Company.  All rights not expressly granted under this EULA are reserved by Company.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>5.  SUPPORT SERVICES.  Company may provide you with support services related to the Software.  Use of support services is governed by Company policies and programs described in the User's Guide, online documentation, and/or other Company-provided materials, as they each may be modified from time-to-time.  Any supplemental Software code provided to you as part of the support services shall be considered part of the Software and subject to the terms and conditions of this EULA. With respect to technical information you provide to Company as part of the support services, Company may use such information for its business purposes, including for product support and development. Company reserves the right to obtain customer metrics regarding such criteria as up-time, usage, performance and others in its effort to improve product and market features. Company will not utilize such technical information in a form that personally identifies you.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>6.  TERMINATION.  This EULA shall terminate automatically if you fail to comply with the terms and conditions of this EULA.  In such event, you must destroy all copies of the Software. You may terminate this license at any time by destroying the original and all copies of the Software in whatever form they may be.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>7.  COPYRIGHT. The Software is protected by United States copyright law, as well as, other intellectual property laws and international treaty provisions. You acknowledge that no title to the intellectual property in the Software is transferred to you. You further acknowledge that title and full ownership rights to the Software will remain the exclusive property of Company and you will not acquire any rights to the Software except as expressly set forth in this license. You agree that any copies of the Software will contain the same proprietary notices which appear on and in the Software.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>8.  EXPORT RESTRICTIONS.  The Software is subject to United States export control laws and regulations and may be subject to export or import regulations in other countries.  Licensee shall comply with all domestic and international export and import laws and regulations that apply to the Licensed Software and acknowledges that Licensee has the responsibility to obtain and pay for any and all necessary licenses to export, re-export, or import the Licensed Software and covenants that it shall not, directly or indirectly, sell, export, re-export, transfer, divert, or otherwise dispose of any Licensed Software received from Company under this EULA to any other party or destination prohibited by the laws or regulations of the United States, without obtaining prior governmental authorization as required by those laws and regulations.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>9.  CONFIDENTIALITY.  Licensee acknowledges that the Software, including all source and object code, and all parts and aspects thereof, and any updates, modifications, translations, localizations, or other derivative works thereof, in whatever form, whether or not marked as confidential (collectively, the ""Confidential Information""), are the valuable proprietary and trade secret information of Company and/or its licensors and suppliers. Licensee shall (i) limit the use and disclosure of the Confidential Information to its employees and its consultants who are authorized pursuant to this Agreement to use the Licensed Software and who agree to be bound by the terms of this Agreement or are otherwise bound to a confidentiality agreement containing substantially similar terms; (ii) not provide or disclose any of the Confidential Information to another party; (iii) treat the Confidential Information with the same degree of care to avoid disclosure to any third party as is used with respect to Licensee's information of like importance which is to be kept secret, but with no less than reasonable care; and (iv) follow all of the security protocols posted by Company via its website or the documentation. The foregoing obligations shall be in addition to any obligations set forth in any separate confidentiality agreement between Company and Licensee.  Company will have no confidentiality obligations with respect to feedback given to Company by Licensee, in any format, including but not limited to, ideas for new products, technologies, promotions, product names, Beta suggestions, product feedback, and product improvements (the ""Feedback""). Licensee agrees that Company and its designees will be free to copy, modify, create derivative works, publicly display, use Licensee's personally identifying information to attribute such Feedback to Licensee in Company marketing materials, disclose, distribute, license and sublicense through multiple tiers of distribution and licensees, incorporate and otherwise use the Feedback, including derivative works thereto, for any and all purposes.  Licensee acknowledges that in the event of a breach or threat of breach of this Section 9, money damages will not be adequate. Therefore, in addition to any other legal or equitable remedies, Company shall be entitled to seek injunctive or similar equitable relief against such breach or threat of breach.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>10.  WARRANTY.    THE SOFTWARE AND DOCUMENTATION IS PROVIDED ""AS IS"" WITHOUT WARRANTY OF ANY KIND, INCLUDING BUT NOT LIMITED TO THE IMPLIED WARRANTIES OF MERCHANTABILITY AND FITNESS FOR A PARTICULAR PURPOSE. FURTHER, COMPANY SPECIFICALLY DOES NOT WARRANT, GUARANTEE, OR MAKE ANY REPRESENTATIONS REGARDING THE USE, OR THE RESULTS OF THE USE OF THE SOFTWARE OR DOCUMENTATION IN TERMS OF CORRECTNESS, ACCURACY, RELIABILITY, CURRENTNESS, OR OTHERWISE. NO ORAL OR WRITTEN INFORMATION OR ADVICE, INCLUDING BUT NOT LIMITED TO THE SECURITY PROTOCOLS, GIVEN BY COMPANY OR ITS EMPLOYEES SHALL CREATE A WARRANTY OR IN ANY WAY INCREASE THE SCOPE OF THIS WARRANTY, AND LICENSEE MAY NOT RELY ON ANY SUCH INFORMATION OR ADVICE. If a jurisdiction applicable to this EULA restricts the exclusion of certain implied warranties, limitations on how long an implied warranty may last, or the exclusion or limitation of incidental, consequential, or special damages: (a) each warranty which cannot be excluded is limited in time to 60 days from the date of first delivery of the Software; and (b) Company's total liability to Licensee for breach of all such warranties are limited to the amount stated in Section 11.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>11.  LIMITATION OF LIABILITY.  TO THE MAXIMUM EXTENT PERMITTED BY APPLICABLE LAW, IN NO EVENT WILL COMPANY'S TOTAL AGGREGATE AND CUMULATIVE LIABILITY (IF ANY) TO LICENSEE FOR ANY AND ALL CLAIMS OF ANY KIND ARISING HEREUNDER EXCEED THE AMOUNT OF LICENSE FEES ACTUALLY PAID BY LICENSEE FOR THE LICENSED SOFTWARE GIVING RISE TO THE CLAIM IN THE TWELVE MONTHS PRECEDING THE CLAIM. COMPANY'S LICENSORS AND THEIR SUPPLIERS SHALL HAVE NO LIABILITY TO LICENSEE FOR ANY DAMAGES SUFFERED BY LICENSEE OR ANY THIRD PARTY AS A RESULT OF USING THE LICENSED SOFTWARE. NOTWITHSTANDING THE FOREGOING, IN NO EVENT SHALL COMPANY, ITS LICENSORS, OR ANY OF THEIR RESPECTIVE SUPPLIERS BE LIABLE FOR ANY LOST SALES, LOST REVENUE, LOST PROFITS, LOST OR CORRUPTED DATA, OR REPROCUREMENT AMOUNT OR FOR INDIRECT, PUNITIVE, AGGRAVATED, EXEMPLARY, SPECIAL, INCIDENTAL OR CONSEQUENTIAL DAMAGES OF ANY CHARACTER, INCLUDING, WITHOUT LIMITATION, ANY COMMERCIAL DAMAGES OR LOSSES, HOWEVER CAUSED AND REGARDLESS OF THE THEORY OF LIABILITY, ARISING OUT OF THE USE OR INABILITY TO USE THE LICENSED SOFTWARE, EVEN IF COMPANY, ITS LICENSORS AND/OR ANY OF THEIR RESPECTIVE SUPPLIERS HAVE BEEN INFORMED OF THE POSSIBILITY OF SUCH DAMAGES. EACH EXCLUSION OR LIMITATION IS INTENDED TO BE A SEPARATE AND THEREFORE SEVERABLE EXCLUSION.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>12.  LICENSEE INDEMNITY.  You agree to indemnify, hold harmless, and defend Company and its Affiliates, suppliers and resellers from and against any and all claims, lawsuits and proceedings (collectively ""Claims""), and all expenses, costs (including reasonable attorney's fees), judgments, damages and other liabilities resulting from such Claims, that arise or result from Your use of the Software in violation of this EULA, Your failure to follow the security protocols set forth by Company on its website or in the documentation or Your breach of any of the terms and conditions of this EULA.</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>13.  MISCELLANEOUS PROVISIONS.  (a) The Software is provided with RESTRICTED RIGHTS. Use, duplication, or disclosure by the Government is subject to restrictions as set forth in subparagraph (c)(1)(ii) of The Rights in Technical Data and Computer Software clause of DFARS 252.227-7013 or subparagraphs (c)(i) and (2) of the Commercial Computer Software- Restricted Rights at 48 CFR 52.227-19, as applicable. Manufacturer is MELMETRO, 100 Example Road, Suite 10, Sampleton, ST 00000.  (b) Company and Licensee are independent contractors. Neither party has any authority to bind the other in any manner.  (c) This EULA, including any rights, licenses or obligations under this EULA, may not be assigned or otherwise transferred (in any way, whether by operation of law, merger, reorganization, or otherwise) by Licensee to any non-affiliate party without the prior written consent of Company and any attempt to do so in violation of the terms hereof shall be null and void.  (d) Any amendment of this EULA must be in writing and signed by both parties. Neither party will be deemed to have waived any of its rights under this EULA by lapse of time or by any statement or representation other than by a written waiver by a duly authorized representative.  No waiver of a breach of this EULA will constitute a waiver of any prior or subsequent breach of this EULA.  (e) Any Licensee document, including but not limited to purchase order terms, which purport to add to, amend or modify terms of this EULA, or which conflict with this EULA are void. (f) This EULA is governed by the laws of the State of North Carolina excluding (i) its conflicts or choice of law rules, (ii) the United Nations Convention on Contracts for the International Sale of Goods and (iii) the Uniform Computer Information Transactions Act, or any version, adopted by any state. Except for a request by Company for injunctive or other equitable relief, any dispute arising out of this EULA will be subject to the exclusive jurisdiction of the courts located in the State of North Carolina. (g) Except for payment obligations, neither party is responsible for any delay or failure in performance of this EULA to the extent due to causes beyond its reasonable control. (h) If any provision of this EULA is deemed contrary to applicable law or unenforceable by a court of competent jurisdiction, the provision will be severed from this EULA and all remaining provisions will continue in full force. (i) Company may refer to Licensee's relationship with Company and/or use the name and/or logo of Licensee in a public press release, on its website or marketing materials. (j) This EULA sets forth the entire agreement between the parties with respect to this subject matter, and supersedes all other related oral and written agreements and communications between the parties. Neither party has relied upon such other agreements or communications. (k) This EULA does not confer a benefit on, and is not enforceable by, any person or entity who is not a party to this EULA. (l) Company reserves the right at any time not to release or to discontinue release of any Software and to alter features, specifications, capabilities, functions, licensing terms, release dates, general availability or other characteristics of any future releases of the Software. (m) Both parties have had an opportunity for legal review of this EULA. The EULA will not be construed in favor of or against either party by reason of authorship.  The headings used in this EULA are for convenience only.  The parties confirm that this EULA and all related documentation is and will be in the English language. (n) Any notice under this EULA that must be given by a party in writing is deemed effective when sent either: (i) via certified or registered mail, postage prepaid, or (ii) via express mail or nationally recognized courier service to the other party's address specified in a transaction document between Parties.
</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"


              </p>
              <table style=""width:450px;""><tbody><tr><td>&nbsp;</td></tr></tbody></table>
            </div>
          </div>
                  <table style=""width:450px;""><tr><td>&nbsp;</td></tr></table>
      </div>
    </td>
  </tr></table>

<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shCore.js""></script> 
<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shBrushXml.js""></script>
<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shBrushPowerShell.js""></script>
<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shBrushCSharp.js""></script>
<script type=""text/javascript"" src=""../lib/help.js""></script>
  




", false, false), ctxi);
// Both markers are written after the closing markup and the script tags, so they sit at the very
// end of the output with nothing written between BEGIN and END. They use the same two false
// arguments as every other chunk in Exec.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
// This is the last write of Exec. It must follow the BEGIN marker, because swapping the two calls
// would put END before BEGIN in the output.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);

		}

		/// <summary>
		/// Implements IKeywordResolver by naming this page as its own root keyword. Because the
		/// class is a reference type and the method returns this, a caller gets back the very
		/// instance it called on.
		/// </summary>
		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			// The local only holds this until it is returned. The result is the same as returning
			// this directly, which is what the layout page does.
			QuadeRix.HelpPageBase rsk = this;
			return rsk;
		}

		/// <summary>
		/// Lets a caller run the page through the resolver interface by passing the page and the
		/// caller's context to HelpPageBase.ApplyContext. This method adds no steps before or after
		/// that call.
		/// </summary>
		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
			// The page itself goes in as the first argument and the caller's context as the
			// second, so the base class works with this instance and the same ctxi that Exec would
			// receive.
			QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}
	}
}
