/*
 * Renders an HTML settings form for one EDIFACT port, covering UNB interchange, UNG group,
 * acknowledgement and automation fields, which submits by PUT to api/ports.rsd. Exec may first set
 * a frame header, then writes the markup in three PrintElement chunks against ctxi. The middle
 * chunk holds the options of the Route ACKs to Port select, produced by portGetPorts calls through
 * RSBCallKeyWord. The stored route target is looked up first, and on a failed lookup
 * HandleRouteLookupError clears port.routeackstoport, which steers the next test to the 'Do not
 * route' default. The item callbacks WritePortOption and WriteSelectablePortOption each write one
 * option, leave out the port being edited, and are cached in static fields the first time they are
 * needed.
 */
namespace MelmeTro.includes {
	using global::QuadeRix;


	/// <summary>
	/// Page class with no instance fields. Everything Exec writes comes from ctxi, and the only
	/// fields are the static delegate caches below, so one instance can render whichever port's
	/// values ctxi holds.
	/// </summary>
	internal sealed class edifactPortSettingsForm_rst : HelpPageBase, IKeywordResolver {
		/// <summary>
		/// Error callback for the route-target lookup, built from HandleRouteLookupError on first
		/// use inside Exec and reused on later renders. It stays null until a port with a non-empty
		/// routeackstoport has been rendered.
		/// </summary>
		static ErrorCallback routeLookupErrorHandler;
		/// <summary>
		/// Item callback built from WritePortOption the first time a port with no route target is
		/// rendered; it reads the output named out1.
		/// </summary>
		static ItemCallback portOptionWriter;
		/// <summary>
		/// Item callback built from WriteSelectablePortOption the first time a port with a stored
		/// route target is rendered; it reads out2, the output name set in Exec's else branch.
		/// </summary>
		static ItemCallback selectablePortOptionWriter;

		/// <summary>
		/// Passes three nulls and "*" to HelpPageBase and sets nothing itself, since the class
		/// keeps no per-instance state.
		/// </summary>
		public edifactPortSettingsForm_rst() : base((string)null, (string)null, (string)null, "*") {
		}

		/// <summary>
		/// Writes the page into ctxi in a fixed order: the form up to the opening tag of the
		/// routeackstoport select, then that select's options, then the closing tags and the page
		/// script. The option step must sit between the two literal chunks, because the select is
		/// opened in the first and closed in the last; moving either chunk leaves unbalanced
		/// markup. The route-target lookup must also run before the equals/else choice, because it
		/// can clear the value that choice reads.
		/// </summary>
		protected internal override void Exec(ScriptContext ctxi){
			// The frame header is set only when an accessor exists and ctxi.Format.Validity.Depth() returns
			// at most 1. In every other case the header step is skipped and the page still
			// renders.
			IFileAccessor accessor = ContextFactory.CreateWrapper();  bool skipHeaders;
			// With ||, Depth() is not called when no accessor was created. The true branch is an
			// empty statement, so all header work sits in the else block.
			if ((skipHeaders = ((accessor == null) || (ctxi.Format.Validity.Depth() > 1)))) ;
			else  {
				{ IDirectoryWriter writer = accessor.CreateResponse();
					// SAMEORIGIN in X-Frame-Options lets browsers show this page inside a frame
					// only when the framing page has the same origin.
					writer.SetHeader("X-Frame-Options", "SAMEORIGIN"); }
				}

			// First chunk, from the form opening to the opening select tag for routeackstoport. As
			// these expressions are used here, equals and notequals give their second argument on
			// a match and their third otherwise. So a port with unbsyntaxversion "4" gets no
			// hidden class on the syntaxversion4settings groups and 'hidden' on the
			// syntaxversionlt4settings groups, while version "3" gets the reverse. The script in
			// the last chunk repeats these toggles in the browser, so the two must change
			// together.
			PrintElement.WriteOutput(new PrintElement(@"<form class=""form-horizontal form-settings sync-changes"" id=""edifactPortSettings"" name=""edifactPortSettings"" role=""form"" action=""api/ports.rsd"" method=""PUT"" autocomplete=""off"" data-success-message=""Port profile was saved."">
  
  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""portid"" id=""settingsPortId"" value=""[page.currentportid]""/>

  <h4 class=""page-header"">Translation Configuration</h4>

  [SaveChanges()]

  <div class=""form-group"">
    <label for=""portid"" class=""col-sm-3 control-label"">Port Id:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" id=""portid"" placeholder=""Port ID"" value=""[port.portid | htmlencode]"" readonly/>
    </div>
  </div>

  <div class=""form-group"">    
    <label for=""translationtype"" class=""col-sm-3 control-label"">Translation Type:</label>
    <div class=""col-sm-8"">
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""translationtype"" id=""translationtypeeditoxml"" value=""EDIToXML"" [port.translationtype | tolower | equals('editoxml', 'checked')]/>
        EDI to XML
      </label>
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""translationtype"" id=""translationtypexmltoedi"" value=""XMLToEDI"" [port.translationtype | tolower | equals('xmltoedi', 'checked')]/>
        XML to EDI
      </label>
    </div>
  </div>

  <h4 class=""page-header"">Interchange Settings</h4>

  <div class=""form-group"">
    <div class=""col-sm-4"">
    <label for=""unbsyntaxidentifier""> Syntax Identifier (UNB1.1):</label>
      <select class=""form-control"" name=""unbsyntaxidentifier"" id=""unbsyntaxidentifier"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content="""">
        <option value=""""   [port.unbsyntaxidentifier | equals('', 'selected')]>Not Specified</option>

        <option value=""KECA""   [port.unbsyntaxidentifier | toupper | equals('KECA', 'selected')]>KECA</option>
        <option value=""UNOA""   [port.unbsyntaxidentifier | toupper | equals('UNOA', 'selected')]>UNOA</option>
        <option value=""UNOB""   [port.unbsyntaxidentifier | toupper | equals('UNOB', 'selected')]>UNOB</option>
        <option value=""UNOC""   [port.unbsyntaxidentifier | toupper | equals('UNOC', 'selected')]>UNOC</option>
        <option value=""UNOD""   [port.unbsyntaxidentifier | toupper | equals('UNOD', 'selected')]>UNOD</option>
        <option value=""UNOE""   [port.unbsyntaxidentifier | toupper | equals('UNOE', 'selected')]>UNOE</option>
        <option value=""UNOF""   [port.unbsyntaxidentifier | toupper | equals('UNOF', 'selected')]>UNOF</option>
        <option value=""UNOG""   [port.unbsyntaxidentifier | toupper | equals('UNOG', 'selected')]>UNOG</option>
        <option value=""UNOH""   [port.unbsyntaxidentifier | toupper | equals('UNOH', 'selected')]>UNOH</option>
        <option value=""UNOI""   [port.unbsyntaxidentifier | toupper | equals('UNOI', 'selected')]>UNOI</option>
        <option value=""UNOJ""   [port.unbsyntaxidentifier | toupper | equals('UNOJ', 'selected')]>UNOJ</option>
        <option value=""UNOK""   [port.unbsyntaxidentifier | toupper | equals('UNOK', 'selected')]>UNOK</option>
        <option value=""UNOX""   [port.unbsyntaxidentifier | toupper | equals('UNOX', 'selected')]>UNOX</option>
        <option value=""UNOY""   [port.unbsyntaxidentifier | toupper | equals('UNOY', 'selected')]>UNOY</option>
      </select>
    </div>

    <div class=""col-sm-4"">
    <label for=""unbsyntaxversion""> Syntax Version (UNB1.2):</label>
      <select class=""form-control"" name=""unbsyntaxversion"" id=""unbsyntaxversion"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content="""">
        <option value=""""   [port.unbsyntaxversion | equals('', 'selected')]>Not Specified</option>
        <option value=""1""   [port.unbsyntaxversion | equals('1', 'selected')]>1</option>
        <option value=""2""   [port.unbsyntaxversion | equals('2', 'selected')]>2</option>
        <option value=""3""   [port.unbsyntaxversion | equals('3', 'selected')]>3</option>
        <option value=""4""   [port.unbsyntaxversion | equals('4', 'selected')]>4</option>
      </select>
    </div>
  </div>

  <div class=""form-group syntaxversion4settings [port.unbsyntaxversion | notequals('4', 'hidden', '')]"">
    <div class=""col-sm-4"">
    <label for=""unbserviceversionnumber""> Service Code List Directory Version Number (UNB1.3):</label>
      <input type=""text"" class=""form-control"" name=""unbserviceversionnumber"" id=""unbserviceversionnumber"" placeholder=""Service Code List Directory Version Number"" maxLength=""6"" value=""[port.unbserviceversionnumber | htmlencode]""/>
    </div>
    
    <div class=""col-sm-4"">
    <label for=""unbcharacterencoding""> Character Encoding (UNB1.4):</label>
      <select class=""form-control"" name=""unbcharacterencoding"" id=""unbcharacterencoding"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content="""">
        <option value=""""    [port.unbcharacterencoding | equals('', 'selected')]>Not Specified</option>
        <option value=""1""   [port.unbcharacterencoding | equals('1', 'selected')]>1-ASCII 7 bit</option>
        <option value=""2""   [port.unbcharacterencoding | equals('2', 'selected')]>2-ASCII 8 bit</option>
        <option value=""3""   [port.unbcharacterencoding | equals('3', 'selected')]>3-Code page 500 (EBCDIC Multinational No. 5)</option>
        <option value=""4""   [port.unbcharacterencoding | equals('4', 'selected')]>4-Code page 850 (IBM PC Multinational)</option>
        <option value=""5""   [port.unbcharacterencoding | equals('5', 'selected')]>5-UCS-2</option>
        <option value=""6""   [port.unbcharacterencoding | equals('6', 'selected')]>6-UCS-4</option>
        <option value=""7""   [port.unbcharacterencoding | equals('7', 'selected')]>7-UTF-8</option>
        <option value=""8""   [port.unbcharacterencoding | equals('8', 'selected')]>8-UTF-16</option>
        <option value=""ZZ""  [port.unbcharacterencoding | equals('ZZ', 'selected')]>ZZ-Mutually agreed</option>
        <option value=""ZZZ"" [port.unbcharacterencoding | equals('ZZZ', 'selected')]>ZZZ-Mutually agreed</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <div class=""col-sm-4"">
    <label for=""unbsenderidentifier""> Sender Identifier (UNB2.1):</label>
      <input type=""text"" class=""form-control"" name=""unbsenderidentifier"" id=""unbsenderidentifier"" placeholder=""Sender Identifier"" maxLength=""35"" value=""[port.unbsenderidentifier | htmlencode]""/>
    </div>
    
    <div class=""col-sm-4"">
    <label for=""unbsendercodequalifier""> Sender Code Qualifier (UNB2.2):</label>
      <select class=""form-control"" name=""unbsendercodequalifier"" id=""unbsendercodequalifier"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content="""">
        <option value=""""    [port.unbsendercodequalifier | equals('', 'selected')]>Not Specified</option>
        <option value=""1""   [port.unbsendercodequalifier | equals('1', 'selected')]>1-D-U-N-S (Dun & Bradstreet)</option>
        <option value=""4""   [port.unbsendercodequalifier | equals('4', 'selected')]>4-IATA (lntemational Air Transport Association)</option>
        <option value=""5""   [port.unbsendercodequalifier | equals('5', 'selected')]>5-INSEE (Institut National de la Statistique et des Etudes Economiques)</option>
        <option value=""8""   [port.unbsendercodequalifier | equals('8', 'selected')]>8-UCC Communications ID (Uniform Code Council Communications)</option>
        <option value=""9""   [port.unbsendercodequalifier | equals('9', 'selected')]>9-D-U-N-S (Dun & Bradstreet) with 4 digit suffix</option>
        <option value=""12""  [port.unbsendercodequalifier | equals('12', 'selected')]>12-Telephone Number</option>
        <option value=""14""  [port.unbsendercodequalifier | equals('14', 'selected')]>14-EAN (European Article Numbering Association)</option>
        <option value=""18""  [port.unbsendercodequalifier | equals('18', 'selected')]>18-AIAG (Automotive Industry Action Group)</option>
        <option value=""22""  [port.unbsendercodequalifier | equals('22', 'selected')]>22-INSEE (Institut National de la Statistique et des Etudes Economiques) - SIREN</option>
        <option value=""30""  [port.unbsendercodequalifier | equals('30', 'selected')]>30-ISO 6523: Organization Identification</option>
        <option value=""31""  [port.unbsendercodequalifier | equals('31', 'selected')]>31-DIN (Deutsches Institut fuer Normung)</option>
        <option value=""33""  [port.unbsendercodequalifier | equals('33', 'selected')]>33-BfA (Bundesversicherungsanstalt fuer Angestellte)</option>
        <option value=""34""  [port.unbsendercodequalifier | equals('34', 'selected')]>34-National Statistical Agency</option>
        <option value=""51""  [port.unbsendercodequalifier | equals('51', 'selected')]>51-GElS (General Electric Information Services)</option>
        <option value=""52""  [port.unbsendercodequalifier | equals('52', 'selected')]>52-INS (IBM Network Services)</option>
        <option value=""53""  [port.unbsendercodequalifier | equals('53', 'selected')]>53-Datenzentrale des Einzelhandels</option>
        <option value=""54""  [port.unbsendercodequalifier | equals('54', 'selected')]>54-Bundesverband der Deutschen Baustoffhaendler</option>
        <option value=""55""  [port.unbsendercodequalifier | equals('55', 'selected')]>55-Bank Identification Code</option>
        <option value=""57""  [port.unbsendercodequalifier | equals('57', 'selected')]>57-KTNet iKorea Trade Network Services</option>
        <option value=""58""  [port.unbsendercodequalifier | equals('58', 'selected')]>58-UPU Universal Postal Union</option>
        <option value=""59""  [port.unbsendercodequalifier | equals('59', 'selected')]>59-ODETTE (Organization for Data Exchange through Tele-Transmission in Europe)</option>
        <option value=""61""  [port.unbsendercodequalifier | equals('61', 'selected')]>61-SCAC (Standard Camer Alpha Code)</option>
        <option value=""63""  [port.unbsendercodequalifier | equals('63', 'selected')]>63-ECA (Electronic Commerce Australia)</option>
        <option value=""65""  [port.unbsendercodequalifier | equals('65', 'selected')]>65-TELEBOX 400 (Deutsche Telekom)</option>
        <option value=""80""  [port.unbsendercodequalifier | equals('80', 'selected')]>80-NHS (National Health Service)</option>
        <option value=""82""  [port.unbsendercodequalifier | equals('82', 'selected')]>82-Statens Teleforvaltning</option>
        <option value=""84""  [port.unbsendercodequalifier | equals('84', 'selected')]>84-Athens Chamber of Commerce</option>
        <option value=""85""  [port.unbsendercodequalifier | equals('85', 'selected')]>85-Swiss Chamber of Commerce</option>
        <option value=""86""  [port.unbsendercodequalifier | equals('86', 'selected')]>86-US Council for lntemational Business</option>
        <option value=""87""  [port.unbsendercodequalifier | equals('87', 'selected')]>87-National Federation of Chambers of Commerce and Industry</option>
        <option value=""89""  [port.unbsendercodequalifier | equals('89', 'selected')]>89-Association of British Chambers of Commerce</option>
        <option value=""90""  [port.unbsendercodequalifier | equals('90', 'selected')]>90-SITA (Societe lntemationale de Telecommunications)</option>
        <option value=""91""  [port.unbsendercodequalifier | equals('91', 'selected')]>91-Assigned by seller or seller's agent</option>
        <option value=""92""  [port.unbsendercodequalifier | equals('92', 'selected')]>92-Assigned by buyer or buyer's agent</option>
        <option value=""103"" [port.unbsendercodequalifier | equals('103', 'selected')]>103-TW. Trade-van</option>
        <option value=""128"" [port.unbsendercodequalifier | equals('128', 'selected')]>128-CH. BCNR (Swiss Gearing Bank Number)</option>
        <option value=""129"" [port.unbsendercodequalifier | equals('129', 'selected')]>129-CH. BPI (Swiss Business Partner Identification)</option>
        <option value=""144"" [port.unbsendercodequalifier | equals('144', 'selected')]>144-US. DoDAAC (Department of Defense Activity Address Code)</option>
        <option value=""145"" [port.unbsendercodequalifier | equals('145', 'selected')]>145-FR. DGCP (Direction Generale de la Comptabilite Publique)</option>
        <option value=""146"" [port.unbsendercodequalifier | equals('146', 'selected')]>146-FR. DGI (Direction Generale des lmpots)</option>
        <option value=""147"" [port.unbsendercodequalifier | equals('147', 'selected')]>147-JP. JIPDEC/ECPC (Japan Information Processing Development Corporation / Electronic Commerce Promotion Center)</option>
        <option value=""148"" [port.unbsendercodequalifier | equals('148', 'selected')]>148-ITU (lntemational Telecommunications Union) Data Network Identification Code (DNIC)</option>
        <option value=""BT""  [port.unbsendercodequalifier | equals('BT',  'selected')]>BT-BizTalk EDI Identity (Deprecated)</option>
        <option value=""Z01"" [port.unbsendercodequalifier | equals('Z01', 'selected')]>Z01-Vehicle registration number</option>
        <option value=""ZZ"" [port.unbsendercodequalifier | equals('ZZ', 'selected')]>ZZ-Mutually Defined</option>
        <option value=""ZZZ"" [port.unbsendercodequalifier | equals('ZZZ', 'selected')]>ZZZ-Mutually Defined</option>
      </select>
    </div>
  </div>

  <div class=""form-group syntaxversionlt4settings [port.unbsyntaxversion | equals('4', 'hidden', '')]"">
    <div class=""col-sm-4"">
      <label for=""unbreverseroutingaddress""> Address for Reverse Routing (UNB2.3):</label>
      <input type=""text"" class=""form-control"" name=""unbreverseroutingaddress"" id=""unbreverseroutingaddress"" placeholder=""Address for Reverse Routing"" maxLength=""14"" value=""[port.unbreverseroutingaddress | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group syntaxversion4settings [port.unbsyntaxversion | notequals('4', 'hidden', '')]"">
    <div class=""col-sm-4"">
      <label for=""unbsenderinternalidentifier""> Sender Internal Identification (UNB2.3):</label>
      <input type=""text"" class=""form-control"" name=""unbsenderinternalidentifier"" id=""unbsenderinternalidentifier"" placeholder=""Sender Internal Identification"" maxLength=""35"" value=""[port.unbsenderinternalidentifier | htmlencode]""/>
    </div>

    <div class=""col-sm-4"">
      <label for=""unbsenderinternalsubidentifier""> Sender Internal Sub-Identification (UNB2.4):</label>
      <input type=""text"" class=""form-control"" name=""unbsenderinternalsubidentifier"" id=""unbsenderinternalsubidentifier"" placeholder=""Sender Internal Sub-Identification"" maxLength=""35"" value=""[port.unbsenderinternalsubidentifier | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <div class=""col-sm-4"">
    <label for=""unbrecipientidentifier""> Recipient Identifier (UNB3.1):</label>
      <input type=""text"" class=""form-control"" name=""unbrecipientidentifier"" id=""unbrecipientidentifier"" placeholder=""Recipient Identifier"" maxLength=""35"" value=""[port.unbrecipientidentifier | htmlencode]""/>
    </div>
    
    <div class=""col-sm-4"">
    <label for=""unbrecipientcodequalifier""> Recipient Code Qualifier (UNB3.2):</label>
      <select class=""form-control"" name=""unbrecipientcodequalifier"" id=""unbrecipientcodequalifier"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content="""">
        <option value=""""    [port.unbrecipientcodequalifier | equals('',   'selected')]>Not Specified</option>
        <option value=""1""   [port.unbrecipientcodequalifier | equals('1',  'selected')]>1-D-U-N-S (Dun & Bradstreet)</option>
        <option value=""4""   [port.unbrecipientcodequalifier | equals('4',  'selected')]>4-IATA (lntemational Air Transport Association)</option>
        <option value=""5""   [port.unbrecipientcodequalifier | equals('5',  'selected')]>5-INSEE (Institut National de la Statistique et des Etudes Economiques)</option>
        <option value=""8""   [port.unbrecipientcodequalifier | equals('8',  'selected')]>8-UCC Communications ID (Uniform Code Council Communications)</option>
        <option value=""9""   [port.unbrecipientcodequalifier | equals('9',  'selected')]>9-D-U-N-S (Dun & Bradstreet) with 4 digit suffix</option>
        <option value=""12""  [port.unbrecipientcodequalifier | equals('12', 'selected')]>12-Telephone Number</option>
        <option value=""14""  [port.unbrecipientcodequalifier | equals('14', 'selected')]>14-EAN (European Article Numbering Association)</option>
        <option value=""18""  [port.unbrecipientcodequalifier | equals('18', 'selected')]>18-AIAG (Automotive Industry Action Group)</option>
        <option value=""22""  [port.unbrecipientcodequalifier | equals('22', 'selected')]>22-INSEE (Institut National de la Statistique et des Etudes Economiques) - SIREN</option>
        <option value=""30""  [port.unbrecipientcodequalifier | equals('30', 'selected')]>30-ISO 6523: Organization Identification</option>
        <option value=""31""  [port.unbrecipientcodequalifier | equals('31', 'selected')]>31-DIN (Deutsches Institut fuer Normung)</option>
        <option value=""33""  [port.unbrecipientcodequalifier | equals('33', 'selected')]>33-BfA (Bundesversicherungsanstalt fuer Angestellte)</option>
        <option value=""34""  [port.unbrecipientcodequalifier | equals('34', 'selected')]>34-National Statistical Agency</option>
        <option value=""51""  [port.unbrecipientcodequalifier | equals('51', 'selected')]>51-GElS (General Electric Information Services)</option>
        <option value=""52""  [port.unbrecipientcodequalifier | equals('52', 'selected')]>52-INS (IBM Network Services)</option>
        <option value=""53""  [port.unbrecipientcodequalifier | equals('53', 'selected')]>53-Datenzentrale des Einzelhandels</option>
        <option value=""54""  [port.unbrecipientcodequalifier | equals('54', 'selected')]>54-Bundesverband der Deutschen Baustoffhaendler</option>
        <option value=""55""  [port.unbrecipientcodequalifier | equals('55', 'selected')]>55-Bank Identification Code</option>
        <option value=""57""  [port.unbrecipientcodequalifier | equals('57', 'selected')]>57-KTNet iKorea Trade Network Services</option>
        <option value=""58""  [port.unbrecipientcodequalifier | equals('58', 'selected')]>58-UPU Universal Postal Union</option>
        <option value=""59""  [port.unbrecipientcodequalifier | equals('59', 'selected')]>59-ODETTE (Organization for Data Exchange through Tele-Transmission in Europe)</option>
        <option value=""61""  [port.unbrecipientcodequalifier | equals('61', 'selected')]>61-SCAC (Standard Camer Alpha Code)</option>
        <option value=""63""  [port.unbrecipientcodequalifier | equals('63', 'selected')]>63-ECA (Electronic Commerce Australia)</option>
        <option value=""65""  [port.unbrecipientcodequalifier | equals('65', 'selected')]>65-TELEBOX 400 (Deutsche Telekom)</option>
        <option value=""80""  [port.unbrecipientcodequalifier | equals('80', 'selected')]>80-NHS (National Health Service)</option>
        <option value=""82""  [port.unbrecipientcodequalifier | equals('82', 'selected')]>82-Statens Teleforvaltning</option>
        <option value=""84""  [port.unbrecipientcodequalifier | equals('84', 'selected')]>84-Athens Chamber of Commerce</option>
        <option value=""85""  [port.unbrecipientcodequalifier | equals('85', 'selected')]>85-Swiss Chamber of Commerce</option>
        <option value=""86""  [port.unbrecipientcodequalifier | equals('86', 'selected')]>86-US Council for lntemational Business</option>
        <option value=""87""  [port.unbrecipientcodequalifier | equals('87', 'selected')]>87-National Federation of Chambers of Commerce and Industry</option>
        <option value=""89""  [port.unbrecipientcodequalifier | equals('89', 'selected')]>89-Association of British Chambers of Commerce</option>
        <option value=""90""  [port.unbrecipientcodequalifier | equals('90', 'selected')]>90-SITA (Societe lntemationale de Telecommunications)</option>
        <option value=""91""  [port.unbrecipientcodequalifier | equals('91', 'selected')]>91-Assigned by seller or seller's agent</option>
        <option value=""92""  [port.unbrecipientcodequalifier | equals('92', 'selected')]>92-Assigned by buyer or buyer's agent</option>
        <option value=""103"" [port.unbrecipientcodequalifier | equals('103', 'selected')]>103-TW. Trade-van</option>
        <option value=""128"" [port.unbrecipientcodequalifier | equals('128', 'selected')]>128-CH. BCNR (Swiss Gearing Bank Number)</option>
        <option value=""129"" [port.unbrecipientcodequalifier | equals('129', 'selected')]>129-CH. BPI (Swiss Business Partner Identification)</option>
        <option value=""144"" [port.unbrecipientcodequalifier | equals('144', 'selected')]>144-US. DoDAAC (Department of Defense Activity Address Code)</option>
        <option value=""145"" [port.unbrecipientcodequalifier | equals('145', 'selected')]>145-FR. DGCP (Direction Generale de la Comptabilite Publique)</option>
        <option value=""146"" [port.unbrecipientcodequalifier | equals('146', 'selected')]>146-FR. DGI (Direction Generale des lmpots)</option>
        <option value=""147"" [port.unbrecipientcodequalifier | equals('147', 'selected')]>147-JP. JIPDEC/ECPC (Japan Information Processing Development Corporation / Electronic Commerce Promotion Center)</option>
        <option value=""148"" [port.unbrecipientcodequalifier | equals('148', 'selected')]>148-ITU (lntemational Telecommunications Union) Data Network Identification Code (DNIC)</option>
        <option value=""BT""  [port.unbrecipientcodequalifier | equals('BT', 'selected')]>BT-BizTalk EDI Identity (Deprecated)</option>
        <option value=""Z01"" [port.unbrecipientcodequalifier | equals('Z01', 'selected')]>Z01-Vehicle registration number</option>
        <option value=""ZZ"" [port.unbrecipientcodequalifier | equals('ZZ', 'selected')]>ZZ-Mutually Defined</option>
        <option value=""ZZZ"" [port.unbrecipientcodequalifier | equals('ZZZ', 'selected')]>ZZZ-Mutually Defined</option>
      </select>
    </div>
  </div>

  <div class=""form-group syntaxversionlt4settings [port.unbsyntaxversion | equals('4', 'hidden', '')]"">
    <div class=""col-sm-4"">
      <label for=""unbroutingaddress""> Routing Address (UNB3.3):</label>
      <input type=""text"" class=""form-control"" name=""unbroutingaddress"" id=""unbroutingaddress"" placeholder=""Routing Address"" maxLength=""14"" value=""[port.unbroutingaddress | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group syntaxversion4settings [port.unbsyntaxversion | notequals('4', 'hidden', '')]"">
    <div class=""col-sm-4"">
      <label for=""unbrecipientinternalidentifier""> Recipient Internal Identification (UNB3.3):</label>
      <input type=""text"" class=""form-control"" name=""unbrecipientinternalidentifier"" id=""unbrecipientinternalidentifier"" placeholder=""Recipient Internal Identification"" maxLength=""35"" value=""[port.unbrecipientinternalidentifier | htmlencode]""/>
    </div>

    <div class=""col-sm-4"">
      <label for=""unbrecipientinternalsubidentifier""> Recipient Internal Sub-Identification (UNB3.4):</label>
      <input type=""text"" class=""form-control"" name=""unbrecipientinternalsubidentifier"" id=""unbrecipientinternalsubidentifier"" placeholder=""Recipient Internal Sub-Identification"" maxLength=""35"" value=""[port.unbrecipientinternalsubidentifier | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <div class=""col-sm-4"">
      <label for=""unbrecipientpassword""> Recipient Password (UNB6.1):</label>
      <input type=""text"" class=""form-control"" name=""unbrecipientpassword"" id=""unbrecipientpassword"" placeholder=""Recipient Password"" maxLength=""14"" value=""[port.unbrecipientpassword | htmlencode]""/>
    </div>
    
    <div class=""col-sm-4"">
      <label for=""unbrecipientpasswordqualifier""> Recipient Password Qualifier (UNB6.2):</label>
      <input type=""text"" class=""form-control"" name=""unbrecipientpasswordqualifier"" id=""unbrecipientpasswordqualifier"" placeholder=""Recipient Password Qualifier"" maxLength=""2"" value=""[port.unbrecipientpasswordqualifier | htmlencode]"" [port.unbrecipientpassword | equals("""", ""disabled"")]/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""unbapplicationreferenceid"" class=""col-sm-3 control-label""> Application Reference ID (UNB7):</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""unbapplicationreferenceid"" id=""unbapplicationreferenceid"" placeholder=""Application Reference ID""  maxLength=""14"" value=""[port.unbapplicationreferenceid | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""unbprocessingprioritycode"" class=""col-sm-3 control-label""> Processing Priority Code (UNB8):</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""unbprocessingprioritycode"" id=""unbprocessingprioritycode"" placeholder=""Processing Priority Code""  maxLength=""1"" value=""[port.unbprocessingprioritycode | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""unbcommunicationagreement"" class=""col-sm-3 control-label""> Communication Agreement (UNB10):</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""unbcommunicationagreement"" id=""unbcommunicationagreement"" placeholder=""Communication Agreement""  maxLength=""35"" value=""[port.unbcommunicationagreement | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <div class=""col-sm-12"">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""unbtestindicator"" id=""unbtestindicator"" value=""1"" data-uncheckvalue=""0"" [port.unbtestindicator | equals('1', 'checked')]/>
          <strong> Test Indicator (UNB11)</strong>
        </label>
      </div>
    </div>
  </div>

  <h4 class=""page-header"">Functional Group Settings</h4>

  <div class=""form-group"">
    <label for=""ungsenderidentifier"" class=""col-sm-3 control-label"">Application Sender Identifier (UNG2.1):</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""ungsenderidentifier"" id=""ungsenderidentifier"" placeholder=""Application Sender Identifier"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content="""" maxLength=""35"" value=""[port.ungsenderidentifier | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""ungrecipientidentifier"" class=""col-sm-3 control-label"">Application Recipient Identifier (UNG3.1):</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""ungrecipientidentifier"" id=""ungrecipientidentifier"" placeholder=""Application Recipient Identifier"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content="""" maxLength=""35"" value=""[port.ungrecipientidentifier | htmlencode]""/>
    </div>
  </div>

  <h4 class=""page-header"">Acknowledgements</h4>

  <div class=""form-group"">
    <div class=""col-sm-12"">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""technicalacknowledgmentrequest"" id=""technicalacknowledgmentrequest"" value=""true"" data-uncheckvalue=""false"" [port.technicalacknowledgmentrequest | tolower | equals('true', 'checked')]/> Technical acknowledgement (CONTRL) expected
        </label>
      </div>
    </div>
  </div>

  <div class=""form-group"">
    <div class=""col-sm-12"">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""unbacknowledgmentrequest"" id=""unbacknowledgmentrequest"" value=""true"" data-uncheckvalue=""false"" [port.unbacknowledgmentrequest | tolower | equals('true', 'checked')]/> Functional acknowledgement (CONTRL) expected
        </label>
      </div>
    </div>
  </div>

  <div class=""form-group [port.translationtype | tolower | equals('xmltoedi', 'hidden')]"" id=""routeackstoportdiv"">
    <label for=""routeackstoport"" class=""col-sm-3 control-label""> Route ACKs to Port:</label>
    <div class=""col-sm-2"">
    <select class=""form-control"" name=""routeackstoport""  id=""routeackstoport"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content="""">", false, false), ctxi);

			// Runs only when a route target is stored. This call has no item callback, so nothing
			// from its result is printed. What matters here is its error callback, which empties
			// port.routeackstoport when the call fails.
			if (IfStatement.Evaluate(new IfStatement((string)null, "port.routeackstoport", "notequals", "", (string)null, (string)null), ctxi)) {
				// The stored target is put into the query as the portid parameter, using the same
				// bracket expression syntax as the markup.
				string feedQuery = "portGetPorts?portid=[port.routeackstoport]";
				string outputName = "out1";
				string metaName = "_meta";
				// columnQuery and columns come from I() and b(), the same pair used by all three
				// portGetPorts calls in Exec.
				string columnQuery = I();
				string columns = b();
				bool closeConnection = false;
				// The delegate is built on the first render that reaches this branch and read from
				// the static field afterwards.
				if (routeLookupErrorHandler == null) routeLookupErrorHandler = new ErrorCallback(HandleRouteLookupError);
				// Arguments are positional: query, output name, meta name, columnQuery, columns,
				// closeConnection false, four ItemCallback slots all null, and the error handler
				// last.
				RSBCallKeyWord.Execute(new RSBCallKeyWord(feedQuery, (string)null, outputName, metaName, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, columnQuery, columns, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, closeConnection, (ItemCallback)null, (ItemCallback)null, (ItemCallback)null, (ItemCallback)null, routeLookupErrorHandler), ctxi);
			}
			// Evaluated after the lookup above, so it also sees a value that
			// HandleRouteLookupError has just cleared. Example: a port stores routeackstoport
			// "P2", the lookup for P2 fails, the handler sets it to empty, and this branch then
			// writes 'Do not route' as the selected option.
			if (IfStatement.Evaluate(new IfStatement((string)null, "port.routeackstoport", "equals", "", (string)null, (string)null), ctxi)) {
				// The empty-value option is written as selected before any port rows, so with no
				// target it comes first and stays the submitted value unless the user picks a
				// port.
				PrintElement.WriteOutput(new PrintElement(@"
      <option value="""" selected> Do not route</option>", false, false), ctxi);

				// Lists every port with no parameter. Each row goes to portOptionWriter, which
				// reads the output under the name out1 set just below.
				string feedQuery = "portGetPorts";
				string outputName = "out1";
				string metaName = "_meta";
				string columnQuery = I();
				string columns = b();
				bool closeConnection = false;
				// Cached in the same way as routeLookupErrorHandler and built once from
				// WritePortOption.
				if (portOptionWriter == null) portOptionWriter = new ItemCallback(WritePortOption);
				// Here portOptionWriter fills the second ItemCallback slot and the error handler
				// is null, unlike the lookup call, so a failure of this listing reaches no handler
				// defined in this class.
				RSBCallKeyWord.Execute(new RSBCallKeyWord(feedQuery, (string)null, outputName, metaName, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, columnQuery, columns, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, closeConnection, (ItemCallback)null, portOptionWriter, (ItemCallback)null, (ItemCallback)null, (ErrorCallback)null), ctxi);
			} else {
				// A target is still stored, so 'Do not route' is written without selected, leaving
				// the selected mark to whichever listed port matches that target.
				PrintElement.WriteOutput(new PrintElement(@"
        <option value=""""> Do not route</option>", false, false), ctxi);

				string feedQuery = "portGetPorts";
				// This must be out2, not out1, because WriteSelectablePortOption reads
				// [out2.portid]; this name and that callback's expressions must stay the same.
				string outputName = "out2";
				string metaName = "_meta";
				string columnQuery = I();
				string columns = b();
				bool closeConnection = false;
				// Built once from WriteSelectablePortOption and reused from the static field
				// afterwards.
				if (selectablePortOptionWriter == null) selectablePortOptionWriter = new ItemCallback(WriteSelectablePortOption);
				// Same call shape as the no-target listing, differing only in output name and item
				// callback.
				RSBCallKeyWord.Execute(new RSBCallKeyWord(feedQuery, (string)null, outputName, metaName, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, columnQuery, columns, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, closeConnection, (ItemCallback)null, selectablePortOptionWriter, (ItemCallback)null, (ItemCallback)null, (ErrorCallback)null), ctxi);
			}
			// Last chunk: closes the select, adds the automation checkbox and ends the form, then
			// adds a script run on document ready. Typing in unbrecipientpassword enables the
			// qualifier when the text is non-empty and disables it when empty, matching the
			// disabled attribute from the first chunk. The translation-type radios show or hide
			// routeackstoportdiv, and the syntax version select swaps the hidden class between the
			// two groups. Before submit, it shows the XML or EDI suffix groups under
			// #edifactportAdvanced, outside this form, based on the EDI to XML radio.
			PrintElement.WriteOutput(new PrintElement(@"
    </select>
    </div>
  </div>

  <h4 class=""page-header""><span data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Automation settings control the behavior of the application when translating is not initiated through the admin console. The application will automatically attempt to translate files that are dropped in the send folder for this connection."">Automation Settings</span></h4>

  <div class=""form-group"">
    <div class=""col-sm-12 "">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""automationenabled"" id=""automationenabled"" value=""true"" data-uncheckvalue=""false"" [port.automationenabled | tolower | equals('true', 'checked')]/> Enable automation
        </label>
      </div>
    </div>
  </div>
</form>

<script id=""scriptInit"" type=""text/javascript"">
  $(document).ready(function() {
    $(""#edifactPortSettings"").on(""beforeSubmit"", function() {
      if ($(""#translationtypeeditoxml"").attr(""checked"")) {
        $(""#edifactportAdvanced .edi-suffix-group"").addClass(""hidden"");
        $(""#edifactportAdvanced .xml-suffix-group"").removeClass(""hidden"");
      } else {
        $(""#edifactportAdvanced .edi-suffix-group"").removeClass(""hidden"");
        $(""#edifactportAdvanced .xml-suffix-group"").addClass(""hidden"");
      }
    });

    $(""#unbrecipientpassword"").keyup(function() {
      if ($(this).val() != """") {
        $(""#unbrecipientpasswordqualifier"").attr(""disabled"", false);
      } else {
        $(""#unbrecipientpasswordqualifier"").attr(""disabled"", true);
      }
    });

    $(""#translationtypeeditoxml"").click(function() {
      $(""#routeackstoportdiv"").removeClass(""hidden"");
    });

    $(""#translationtypexmltoedi"").click(function() {
      $(""#routeackstoportdiv"").addClass(""hidden"");
    });

    $(""#unbsyntaxversion"").change(function() {
      if ($(this).val() == ""4"") {
        $('.syntaxversion4settings').removeClass('hidden');
        $('.syntaxversionlt4settings').addClass('hidden');
      } else {
        $('.syntaxversion4settings').addClass('hidden');
        $('.syntaxversionlt4settings').removeClass('hidden');
      }
    });
  });
</script>", false, false), ctxi);
		}


		/// <summary>
		/// Returns this page itself as the root, with no lookup.
		/// </summary>
		public HelpPageBase GetRootKeyWord() {
			HelpPageBase rr = this;
			return rr;
		}


		/// <summary>
		/// Hands this instance and ctxi to HelpPageBase.ApplyContext; this method does not call
		/// Exec directly.
		/// </summary>
		public void ExecRSB(ScriptContext ctxi) {
			HelpPageBase.ApplyContext(this, ctxi);
		}


		/// <summary>
		/// Error callback for the route-target lookup, returning true whenever it returns at all.
		/// When the catch matches, port.routeackstoport is set to empty, which makes Exec's next
		/// test take the 'Do not route' branch. When it does not match, the exception is thrown
		/// again and nothing is cleared.
		/// </summary>
		static bool HandleRouteLookupError(RSBException exr, ScriptContext ctxi_1) {
			bool done = false;
			// "*" is the pattern given to CatchStatement; whether this error matches is decided by
			// TryCatch just below.
			CatchStatement matcher = new CatchStatement("*");
			// Because done starts false, this condition reduces to the result of TryCatch, so the
			// body runs at most once.
			if (!(done || !CatchStatement.TryCatch(matcher, exr, ctxi_1))) {
				done = true;
				try  {
					// Exec reads this cleared tag from the context afterwards; the lookup's own
					// output is never printed.
					SetTag.Execute(new SetTag((string)null, "port.routeackstoport", "", (string)null, (string)null), ctxi_1);
				} finally {
					// Placed in finally so that cleanup of the matcher runs even when SetTag
					// throws.
					CatchStatement.Cleanup(matcher, ctxi_1);
				}
			}
			// Unmatched errors are thrown again from this handler instead of being reported as
			// handled.
			if (!done) {
				throw exr;
			}
			// Reached only after a match, so true is never returned for an error that was not
			// caught.
			bool handled = true;
			return handled;
		}


		/// <summary>
		/// Item callback for the listing with no stored target. It writes an option for the current
		/// out1 row and never marks it selected, because 'Do not route' already is.
		/// </summary>
		static void WritePortOption(ScriptContext ctxi_1) {
			// Leaves out the port being edited: when out1.portid equals port.portid nothing is
			// written, so a port is never offered as its own ACK target. Example: editing P1 with
			// ports P1, P2 and P3 gives options P2 and P3.
			if (IfStatement.Evaluate(new IfStatement((string)null, "port.portid", "notequals", "[out1.portid]", (string)null, (string)null), ctxi_1)) {
				// The port id serves as both the option value and its label, both taken from
				// [out1.portid] inside the markup string.
				PrintElement.WriteOutput(new PrintElement(@"
        <option value=""[out1.portid]""> [out1.portid]</option>", false, false), ctxi_1);
			}
		}


		/// <summary>
		/// Item callback for the listing when a target is stored; it reads rows from the output
		/// named out2.
		/// </summary>
		static void WriteSelectablePortOption(ScriptContext ctxi_1) {
			// Same self-exclusion as WritePortOption, checked before the selected test.
			if (IfStatement.Evaluate(new IfStatement((string)null, "port.portid", "notequals", "[out2.portid]", (string)null, (string)null), ctxi_1)) {
				// Marks the row whose id equals the stored target as selected. Example: editing P1
				// with target P3 and ports P1, P2 and P3 writes P2 plain and P3 selected.
				if (IfStatement.Evaluate(new IfStatement((string)null, "port.routeackstoport", "equals", "[out2.portid]", (string)null, (string)null), ctxi_1)) {
					PrintElement.WriteOutput(new PrintElement(@"
          <option value=""[out2.portid]"" selected> [out2.portid]</option>", false, false), ctxi_1);
				} else {
					// Every other port except the one being edited is written as a plain,
					// unselected option.
					PrintElement.WriteOutput(new PrintElement(@"
            <option value=""[out2.portid]""> [out2.portid]</option>", false, false), ctxi_1);
				}
			}
		}
	}
}
