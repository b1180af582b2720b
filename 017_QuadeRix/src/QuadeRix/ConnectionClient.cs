using System;
using System.Collections;
using System.Collections.Generic;

namespace QuadeRix {
  class ConnectionClient : IQueryListener, IClientSession, System.IDisposable {
    
    public const int FieldTypeCharacters = 0;
    public const int FieldTypeDate = 1;
    public const int FieldTypePackedDecimal = 2;
    public const int FieldTypeTime = 3;
    public const int FieldTypeBinary = 4;
    public const int FieldTypeTable = 5;
    public const int FieldTypeNumber = 6;
    public const int FieldTypeFloat = 7;
    public const int FieldTypeInteger = 8;
    public const int FieldTypeShort = 9;
    public const int FieldTypeByte = 10;
    public const int FieldTypeNull = 14;
    public const int FieldTypeStructure = 17;
    public const int FieldTypeDecF16 = 23;
    public const int FieldTypeDecF34 = 24;
    public const int FieldTypeXmlData = 28;
    public const int FieldTypeString = 29;
    public const int FieldTypeXString = 30;
    public const int SelectionSelect = 0;
    public const int SelectionParameter = 1;
    public const int AreaStandard = 0;
    public const int AreaGlobal = 1;
    
    /// <summary>The query session and the sink its events go to.</summary>
    internal sealed class ConnectionState2 {
      internal RemoteQueryClient o;
      internal IConnectionTimeoutSink kaz;
    }

    private ConnectionState2 state;
    
    public ConnectionClient() : 
        this(null) {
    }
    
    public ConnectionClient(IConnectionTimeoutSink sink) {
      this.state = new ConnectionState2();
      this.state.o = null;
      this.state.kaz = null;
      this.state.kaz = sink;
      try {
        this.state.o = (new RemoteQueryClient(this, this));
        this.state.o.SetRowCursor(0);
        this.state.o.AddSignedElementId("");
        this.state.o.SetTimeout(60);
        this.state.o.SetUserGroup("");
        this.state.o.ParseInt("");
        this.state.o.SetFieldLength(0);
      }
      catch (ConnectionException) {
      }
    }
    
    public void Dispose() {
      if ((this.state.o != null)) {
        this.state.o.Dispose();
        this.state.o = null;
      }
    }
    
    public void SetSink(IConnectionTimeoutSink sink) {
      this.state.kaz = sink;
    }
    
    public bool IsConnected() {
      bool connected = this.state.o.IsConnected();
      return connected;
    }
    
    public int ExecuteUnsupportedSoap() {
      int result = this.state.o.ExecuteUnsupportedSoap();
      return result;
    }
    
    public void SetRowCursor(int row) {
      try {
        this.state.o.SetRowCursor(row);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetImportParamCount() {
      int count = Pop3Connection.CountItems(this.state.o.GetImportParams(), 755, 'ʿ');
      return count;
    }
    
    public int GetImportParamPosition(int index) {
      int position = ((ListFilter)(ListItemGetter.x(this.state.o.GetImportParams(), index, 'Ͼ', 975))).GetPosition();
      return position;
    }
    
    public void SetImportParamPosition(int index, int position) {
      try {
        ((ListFilter)(ListItemGetter.x(this.state.o.GetImportParams(), index, '̓', 882))).SetPosition(position);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetImportParamName(int index) {
      object value = ((ListFilter)(ListItemGetter.x(this.state.o.GetImportParams(), index, '̕', 804))).GetName();
      return ((string)(value));
    }
    
    public void SetImportParamName(int index, string name) {
      try {
        ((ListFilter)(ListItemGetter.x(this.state.o.GetImportParams(), index, 'ƭ', 412))).SetName(name);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetImportParamSortOrder(int index) {
      int order = ((ListFilter)(ListItemGetter.x(this.state.o.GetImportParams(), index, 'ù', 200))).GetSortOrder();
      return order;
    }
    
    public void SetImportParamSortOrder(int index, int order) {
      try {
        ((ListFilter)(ListItemGetter.x(this.state.o.GetImportParams(), index, '|', 77))).SetSortOrder(order);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetImportParamTitle(int index) {
      object value = ((ListFilter)(ListItemGetter.x(this.state.o.GetImportParams(), index, 'õ', 196))).GetTitle();
      return ((string)(value));
    }
    
    public void SetImportParamTitle(int index, string title) {
      try {
        ((ListFilter)(ListItemGetter.x(this.state.o.GetImportParams(), index, 'ɐ', 609))).SetTitle(title);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetImportParamLength(int index) {
      int length = ((ListFilter)(ListItemGetter.x(this.state.o.GetImportParams(), index, 'ʷ', 646))).GetLength();
      return length;
    }
    
    public void SetImportParamLength(int index, int length) {
      try {
        ((ListFilter)(ListItemGetter.x(this.state.o.GetImportParams(), index, 'ϕ', 996))).SetLength(length);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetKeyParameterCount() {
      int count = Pop3Connection.CountItems(this.state.o.GenerateKeyParameters(), 440, 'Ǵ');
      return count;
    }
    
    public string GetKeyParameterTitle(int index) {
      object value = ((ConnectionInfo)(ListItemGetter.x(this.state.o.GenerateKeyParameters(), index, 'Ö', 231))).GetTitle();
      return ((string)(value));
    }
    
    public void SetKeyParameterTitle(int index, string title) {
      try {
        ((ConnectionInfo)(ListItemGetter.x(this.state.o.GenerateKeyParameters(), index, 'ˮ', 735))).SetTitle(title);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetKeyParameterPrimary(int index) {
      object value = ((ConnectionInfo)(ListItemGetter.x(this.state.o.GenerateKeyParameters(), index, '̯', 798))).GetPrimary();
      return ((string)(value));
    }
    
    public void SetKeyParameterPrimary(int index, string primary) {
      try {
        ((ConnectionInfo)(ListItemGetter.x(this.state.o.GenerateKeyParameters(), index, 'ϛ', 1002))).SetPrimary(primary);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetKeyParameterSecondary(int index) {
      object value = ((ConnectionInfo)(ListItemGetter.x(this.state.o.GenerateKeyParameters(), index, 'i', 88))).GetSecondary();
      return ((string)(value));
    }
    
    public void SetKeyParameterSecondary(int index, string secondary) {
      try {
        ((ConnectionInfo)(ListItemGetter.x(this.state.o.GenerateKeyParameters(), index, '\u0008', 57))).SetSecondary(secondary);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string ExecuteTransactional() {
      object value = this.state.o.ExecuteTransactional();
      return ((string)(value));
    }
    
    public void AddSignedElementId(string id) {
      try {
        this.state.o.AddSignedElementId(id);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetColumnCount() {
      int count = Pop3Connection.CountItems(this.state.o.GetSignatureAlgorithm(), 944, 'ϼ');
      return count;
    }
    
    public int GetColumnType(int index) {
      int type = ((DbColumn)(ListItemGetter.x(this.state.o.GetSignatureAlgorithm(), index, 'Ƅ', 437))).GetColumnType();
      return type;
    }
    
    public int GetColumnMaxLength(int index) {
      int length = ((DbColumn)(ListItemGetter.x(this.state.o.GetSignatureAlgorithm(), index, 'Ġ', 273))).GetMaxLength();
      return length;
    }
    
    public string GetColumnName(int index) {
      object value = ((DbColumn)(ListItemGetter.x(this.state.o.GetSignatureAlgorithm(), index, 'ȡ', 528))).GetName();
      return ((string)(value));
    }
    
    public int GetColumnIndex(int index) {
      int columnIndex = ((DbColumn)(ListItemGetter.x(this.state.o.GetSignatureAlgorithm(), index, '!', 16))).GetIndex();
      return columnIndex;
    }
    
    public void SetColumnIndex(int index, int columnIndex) {
      try {
        ((DbColumn)(ListItemGetter.x(this.state.o.GetSignatureAlgorithm(), index, '\u0099', 168))).SetIndex(columnIndex);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public byte[] GetColumnData(int index) {
      object value = ((DbColumn)(ListItemGetter.x(this.state.o.GetSignatureAlgorithm(), index, 'ǋ', 506))).GetData();
      return ((byte[])(value));
    }
    
    public string GetColumnDataString(int index) {
      try {
        object value = CodecHelper.GetString(((DbColumn)(ListItemGetter.x(this.state.o.GetSignatureAlgorithm(), index, '\u0093', 162))).GetData(), ((SessionBase)(this.state.o)).GetSigningCertificate());
        return ((string)(value));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetColumnData(int index, byte[] data) {
      try {
        ((DbColumn)(ListItemGetter.x(this.state.o.GetSignatureAlgorithm(), index, '\u0093', 162))).SetRawBytes(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 947, 'ξ') : null);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetColumnDataRange(int index, byte[] data, int offset, int length) {
      try {
        ((DbColumn)(ListItemGetter.x(this.state.o.GetSignatureAlgorithm(), index, 'ϗ', 998))).SetRawBytes(EncodingHelper.SliceBytes(data, offset, length));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetColumnDataText(int index, string text) {
      try {
        ((DbColumn)(ListItemGetter.x(this.state.o.GetSignatureAlgorithm(), index, '́', 816))).SetRawBytes(EncodingHelper.EncodeDefault(text));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetHashAlgorithm() {
      int result = this.state.o.GetHashAlgorithm();
      return result;
    }
    
    public byte[] GetPendingErrors() {
      object value = this.state.o.ThrowPendingErrors();
      return ((byte[])(value));
    }
    
    public int GetCurrentQueryRow() {
      int row = this.state.o.GetCurrentQueryRow();
      return row;
    }
    
    public void SelectRow(int row) {
      try {
        this.state.o.SelectRow(row);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetUserGroupList() {
      object value = this.state.o.GetUserGroupList();
      return ((string)(value));
    }
    
    public string GetAttributeText1() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetDestination();
      return ((string)(value));
    }
    
    public string GetAttributeText2() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetOwnHost();
      return ((string)(value));
    }
    
    public string GetAttributeText3() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetPartnerHost();
      return ((string)(value));
    }
    
    public string GetAttributeText4() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetSystemNumber();
      return ((string)(value));
    }
    
    public string GetAttributeText5() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetSystemId();
      return ((string)(value));
    }
    
    public string GetAttributeText6() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetClient();
      return ((string)(value));
    }
    
    public string GetAttributeText7() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetUser();
      return ((string)(value));
    }
    
    public string GetAttributeText8() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetLanguage();
      return ((string)(value));
    }
    
    public int GetHostTypeCode() {
      int code = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetPartnerType();
      return code;
    }
    
    public string GetHostTypeName() {
      try {
        int code = this.GetHostTypeCode();
        switch (code) {
          case 0:
              return "UNKNOWN";
          case 1:
              return "R2SERVER";
          case 2:
              return "R3SERVER";
          case 3:
              return "EXTERNAL";
          case 4:
              return "REGISTERED_EXTERNAL";
          case 5:
              return "SHM";
          default:
              throw new ConnectionException((("The Enum value \'" + (code.ToString() + "\' is invalid."))));
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAttributeText9() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetIsoLanguage();
      return ((string)(value));
    }
    
    public int GetAttributeNumber1() {
      int number = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetCodepage();
      return number;
    }
    
    public string GetAttributeText10() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetPartnerCodepage();
      return ((string)(value));
    }
    
    public string GetAttributeText11() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetRelease();
      return ((string)(value));
    }
    
    public int GetPartnerTypeCode() {
      int code = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetRfcType();
      return code;
    }
    
    public string GetPartnerTypeName() {
      try {
        int code = this.GetPartnerTypeCode();
        switch (code) {
          case 0:
              return "UNKNOWN";
          case 1:
              return "R2SERVER";
          case 2:
              return "R3SERVER";
          case 3:
              return "EXTERNAL";
          case 4:
              return "REGESTERED_EXTERNAL";
          case 5:
              return "SHM";
          default:
              throw new ConnectionException((("The Enum value \'" + (code.ToString() + "\' is invalid."))));
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAttributeText12() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetPartnerRelease();
      return ((string)(value));
    }
    
    public int GetPasswordStateCode() {
      int code = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetPasswordState();
      return code;
    }
    
    public string GetPasswordStateName() {
      try {
        int code = this.GetPasswordStateCode();
        switch (code) {
          case 0:
              return "STATE_UNKNOWN";
          case 1:
              return "STATE_OK";
          case 2:
              return "STATE_EXPIRED";
          case 3:
              return "STATE_CANT_BE_CHANGED";
          default:
              throw new ConnectionException((("The Enum value \'" + (code.ToString() + "\' is invalid."))));
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAttributeText13() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetKernelRelease();
      return ((string)(value));
    }
    
    public int GetRoleCode() {
      int code = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetRfcRole();
      return code;
    }
    
    public string GetRoleName() {
      try {
        int code = this.GetRoleCode();
        switch (code) {
          case 0:
              return "UNKNOWN";
          case 1:
              return "CLIENT";
          case 2:
              return "SERVER";
          default:
              throw new ConnectionException((("The Enum value \'" + (code.ToString() + "\' is invalid."))));
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAttributeText14() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetConversationId();
      return value as string;
    }
    
    public int GetAttributeNumber2() {
      int number = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetTraceLevel();
      return number;
    }
    
    public bool GetAttributeFlag() {
      bool flag = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetTrace();
      return flag;
    }
    
    public string GetAttributeText15() {
      object value = ((RfcConnection)(this.state.o)).GetSystemAttributes().GetProgramName();
      return value as string;
    }
    
    public void ResetSettings() {
      try {
        this.state.o.SetSettings(new ConnectionSettings2());
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetSettings(string first, string second, string third, string fourth) {
      try {
        this.state.o.SetSettings(new ConnectionSettings2(first, second, third, fourth));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetClient() {
      object value = this.state.o.LoadLibraryPath().GetClient();
      return ((string)(value));
    }
    
    public void SetClient(string client) {
      try {
        this.state.o.LoadLibraryPath().SetClient(client);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetConnectionTypeCode() {
      int code = this.state.o.LoadLibraryPath().GetConnectionType();
      return code;
    }
    
    public string GetConnectionTypeName() {
      try {
        int code = this.GetConnectionTypeCode();
        switch (code) {
          case 0:
              return "NET_WEAVER";
          case 1:
              return "CLASSIC";
          case 2:
              return "CLASSIC_UNICODE";
          case 3:
              return "SOAP";
          case 4:
              return "JAVA_CONNECTOR";
          default:
              throw new ConnectionException((("The Enum value \'" + (code.ToString() + "\' is invalid."))));
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetConnectionTypeCode(int code) {
      try {
        this.state.o.LoadLibraryPath().SetConnectionType(code);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetConnectionTypeName(string name) {
      try {
        if ((name == null)) {
          throw new ConnectionException("The Enum string value can\'t be null.");
        }
        object value = EnumParser.TrimText<string>(name, 138, 131);
        if ((value is string)) {
          if (!MelmeTro.PortOps.SendFileOpBase.AreEqual((string)(value), "NET_WEAVER", 'Ɖ', 'ƴ')) {
            if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string)(value), "CLASSIC", 'Ő', 'ŭ')) {
              this.SetConnectionTypeCode(1);
              return;
            }
            if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string)(value), "CLASSIC_UNICODE", '̆', '̻')) {
              this.SetConnectionTypeCode(2);
              return;
            }
            if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string)(value), "SOAP", 'º', '\u0087')) {
              this.SetConnectionTypeCode(3);
              return;
            }
            if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string)(value), "JAVA_CONNECTOR", 'ˀ', '˽')) {
              this.SetConnectionTypeCode(4);
              return;
            }
          }
          else {
            this.SetConnectionTypeCode(0);
            return;
          }
        }
        throw new ConnectionException((("The Enum string value \'" + (name + "\' is invalid."))));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetDestination() {
      object value = this.state.o.LoadLibraryPath().GetDestination();
      return ((string)(value));
    }
    
    public void SetDestination(string destination) {
      try {
        this.state.o.LoadLibraryPath().SetDestination(destination);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetGatewayHost() {
      object value = this.state.o.LoadLibraryPath().GetFrameworkLabel();
      return ((string)(value));
    }
    
    public void SetGatewayHost(string host) {
      try {
        this.state.o.LoadLibraryPath().SetGatewayHost(host);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetGatewayService() {
      object value = this.state.o.LoadLibraryPath().GetGatewayService();
      return ((string)(value));
    }
    
    public void SetGatewayService(string service) {
      try {
        this.state.o.LoadLibraryPath().SetGatewayService(service);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAppServerHost() {
      object value = this.state.o.LoadLibraryPath().GetLookupText();
      return ((string)(value));
    }
    
    public void SetAppServerHost(string host) {
      try {
        this.state.o.LoadLibraryPath().SetAppServerHost(host);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetLanguage() {
      object value = this.state.o.LoadLibraryPath().GetLanguage();
      return ((string)(value));
    }
    
    public void SetLanguage(string language) {
      try {
        this.state.o.LoadLibraryPath().SetLanguage(language);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetPassword() {
      object value = this.state.o.LoadLibraryPath().GetPassword();
      return ((string)(value));
    }
    
    public void SetPassword(string password) {
      try {
        this.state.o.LoadLibraryPath().SetPassword(password);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAuxiliaryText() {
      object value = this.state.o.LoadLibraryPath().GetAuxiliaryText();
      return ((string)(value));
    }
    
    public void SetAuxiliaryText(string text) {
      try {
        this.state.o.LoadLibraryPath().SetAuxiliaryText(text);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetSystemNumber() {
      int number = this.state.o.LoadLibraryPath().GetSystemNumber();
      return number;
    }
    
    public void SetSystemNumber(int number) {
      try {
        this.state.o.LoadLibraryPath().SetSystemNumber(number);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetUser() {
      object value = this.state.o.LoadLibraryPath().GetUser();
      return value as string;
    }
    
    public void SetUser(string user) {
      try {
        this.state.o.LoadLibraryPath().SetUser(user);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetSelectionRowCount() {
      int count = this.state.o.GetSelectionRowCount();
      return count;
    }
    
    public int GetSelectedFieldTypeCode() {
      int code = this.state.o.GetSelectedRowLength();
      return code;
    }
    
    public string GetSelectedFieldTypeName() {
      try {
        int code = this.GetSelectedFieldTypeCode();
        switch (code) {
          case 0:
              return "CHARACTERS";
          case 1:
              return "DATE";
          case 2:
              return "PACKED_DECIMAL";
          case 3:
              return "TIME";
          case 4:
              return "BINARY";
          case 5:
              return "TABLE";
          case 6:
              return "NUMBER";
          case 7:
              return "FLOAT";
          case 8:
              return "INTEGER";
          case 9:
              return "SHORT";
          case 10:
              return "BYTE";
          case 14:
              return "NULL";
          case 17:
              return "STRUCTURE";
          case 23:
              return "DEC_F16";
          case 24:
              return "DEC_F34";
          case 28:
              return "XMLDATA";
          case 29:
              return "STRING";
          case 30:
              return "XSTRING";
          default:
              throw new ConnectionException((("The Enum value \'" + ((code.ToString() + "\' is invalid.")))));
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetSelectedRowName() {
      object value = this.state.o.GetSelectedRowName();
      return ((string)(value));
    }
    
    public string GetSelectedRowTitle() {
      object value = this.state.o.GetSelectedRowTitle();
      return ((string)(value));
    }
    
    public int GetSelectionIndex() {
      int index = this.state.o.GetAttachments();
      return index;
    }
    
    public void SetSelectionIndex(int index) {
      try {
        this.state.o.SetSelectionIndex(index);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetSelectedRowDecimals() {
      int decimals = this.state.o.GetSelectedRowDecimals();
      return decimals;
    }
    
    public string GetSelectedRowValue() {
      object value = this.state.o.GetSelectedRowValue();
      return ((string)(value));
    }
    
    public void RemoveSelectionOption(int index) {
      BusException.RemoveItemAt(this.state.o.GetSystemAttributes(), index, 'f', ' ');
    }
    
    public void ClearSelectionOptions() {
      ListClearer.ClearList(this.state.o.GetSystemAttributes(), 'Ǧ', 'Ƶ');
    }
    
    public void AddSelectionOption() {
      SessionHandler.AddToList<System.Collections.ArrayList, object>(this.state.o.GetSystemAttributes(), new SelectionOption(), 116, ConnectionClient.FieldTypeStructure);
    }
    
    public void AddSelectionOption(string lowValue, string highValue, int index, int option) {
      SessionHandler.AddToList<System.Collections.ArrayList, object>(this.state.o.GetSystemAttributes(), new SelectionOption(lowValue, highValue, index, option), 673, 708);
    }
    
    public int GetSelectionOptionCount() {
      int count = Pop3Connection.CountItems(this.state.o.GetSystemAttributes(), 975, '\u0383');
      return count;
    }
    
    public string GetSelectionLowValue(int index) {
      object value = ((SelectionOption)(ListItemGetter.x(this.state.o.GetSystemAttributes(), index, 'ʭ', 668))).GetOsMajorVersion();
      return ((string)(value));
    }
    
    public void SetSelectionLowValue(int index, string lowValue) {
      try {
        ((SelectionOption)(ListItemGetter.x(this.state.o.GetSystemAttributes(), index, 'd', 85))).SetLowValue(lowValue);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetSelectionHighValue(int index) {
      object value = ((SelectionOption)(ListItemGetter.x(this.state.o.GetSystemAttributes(), index, 'ƽ', 396))).GetHighValue();
      return ((string)(value));
    }
    
    public void SetSelectionHighValue(int index, string highValue) {
      try {
        ((SelectionOption)(ListItemGetter.x(this.state.o.GetSystemAttributes(), index, 'Ɠ', 418))).SetHighValue(highValue);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetSelectionOptionIndex(int index) {
      int optionIndex = ((SelectionOption)(ListItemGetter.x(this.state.o.GetSystemAttributes(), index, 'Š', 337))).GetIndex();
      return optionIndex;
    }
    
    public void SetSelectionOptionIndex(int index, int optionIndex) {
      try {
        ((SelectionOption)(ListItemGetter.x(this.state.o.GetSystemAttributes(), index, 'Ư', 414))).SetIndex(optionIndex);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetSelectionOptionCode(int index) {
      int option = ((SelectionOption)(ListItemGetter.x(this.state.o.GetSystemAttributes(), index, 'ǉ', 504))).GetOption();
      return option;
    }
    
    public void SetSelectionOptionCode(int index, int option) {
      try {
        ((SelectionOption)(ListItemGetter.x(this.state.o.GetSystemAttributes(), index, 'þ', 207))).SetOption(option);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetSelectedRowTypeCode() {
      int code = this.state.o.GetSelectedRowType();
      return code;
    }
    
    public string GetSelectedRowTypeName() {
      try {
        int code = this.GetSelectedRowTypeCode();
        switch (code) {
          case 0:
              return "SELECT";
          case 1:
              return "PARAMETER";
          default:
              throw new ConnectionException((("The Enum value \'" + ((code.ToString() + "\' is invalid.")))));
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void ClearClientCert() {
      try {
        this.state.o.SetFunction(new CertificateRecord());
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetClientCert(string subject) {
      try {
        this.state.o.SetFunction(new CertificateRecord(subject));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetClientCert(byte[] data) {
      try {
        this.state.o.SetFunction(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 989, 'ϐ') : null));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetClientCert(int storeType, string store, string password, string subject) {
      try {
        this.state.o.SetFunction(new CertificateRecord(storeType, store, password, subject));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetClientCert(int storeType, string store, string password, byte[] encoded) {
      try {
        this.state.o.SetFunction(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 682, 'ʧ') : null));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetClientCert(int storeType, byte[] store, string password, string subject) {
      try {
        this.state.o.SetFunction(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 330, 'Ň') : null, password, subject));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetClientCert(int storeType, byte[] store, string password, byte[] encoded) {
      try {
        this.state.o.SetFunction(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 281, 'Ĕ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 102, 'k') : null));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetClientCertValidFrom() {
      object value = this.state.o.GetEncryptionType().GetValidFromText();
      return ((string)(value));
    }
    
    public byte[] GetClientCertExportData() {
      object value = this.state.o.GetEncryptionType().GetExportData();
      return ((byte[])(value));
    }
    
    public void LoadClientCertData(byte[] data) {
      try {
        this.state.o.GetEncryptionType().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 201, 'Ä') : null);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void LoadClientCertDataRange(byte[] data, int offset, int length) {
      try {
        this.state.o.GetEncryptionType().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void LoadClientCertText(string text) {
      try {
        this.state.o.GetEncryptionType().LoadFromData(EncodingHelper.EncodeDefault(text));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetClientCertValidTo() {
      object value = this.state.o.GetEncryptionType().GetValidToText();
      return ((string)(value));
    }
    
    public string GetClientCertEnhancedKeyUsage() {
      object value = this.state.o.GetEncryptionType().GetEnhancedKeyUsage();
      return ((string)(value));
    }
    
    public void SetClientCertEnhancedKeyUsage(string usage) {
      try {
        this.state.o.GetEncryptionType().SetEnhancedKeyUsage(usage);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetClientCertSshPublicKey() {
      object value = this.state.o.GetEncryptionType().GetSshPublicKey();
      return ((string)(value));
    }
    
    public string GetClientCertSerialNumber() {
      object value = this.state.o.GetEncryptionType().GetSerialNumber();
      return ((string)(value));
    }
    
    public string GetClientCertTextData() {
      object value = this.state.o.GetEncryptionType().GetTextData();
      return ((string)(value));
    }
    
    public bool ClientCertHasPrivateKey() {
      bool hasKey = this.state.o.GetEncryptionType().HasPrivateKey();
      return hasKey;
    }
    
    public string GetClientCertKeyContainer() {
      object value = this.state.o.GetEncryptionType().GetKeyContainer();
      return ((string)(value));
    }
    
    public string GetClientCertCharData() {
      object value = this.state.o.GetEncryptionType().GetCharData();
      return ((string)(value));
    }
    
    public string GetClientCertKeyAlgorithm() {
      object value = this.state.o.GetEncryptionType().GetKeyAlgorithmName();
      return ((string)(value));
    }
    
    public void SetClientCertKeyAlgorithm(string algorithm) {
      try {
        this.state.o.GetEncryptionType().SetKeyAlgorithm(algorithm);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetClientCertVersion() {
      int version = this.state.o.GetEncryptionType().GetVersion();
      return version;
    }
    
    public string GetClientCertFriendlyName() {
      object value = this.state.o.GetEncryptionType().GetFriendlyName();
      return ((string)(value));
    }
    
    public string GetClientCertSubjectSummary() {
      object value = this.state.o.GetEncryptionType().GetSubjectSummary();
      return ((string)(value));
    }
    
    public byte[] GetClientCertStoreBytes() {
      object value = this.state.o.GetEncryptionType().GetStoreBytes();
      return ((byte[])(value));
    }
    
    public void SetClientCertStoreData(byte[] data) {
      try {
        this.state.o.GetEncryptionType().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 286, 'ē') : null);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetClientCertStoreDataRange(byte[] data, int offset, int length) {
      try {
        this.state.o.GetEncryptionType().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetClientCertStoreText(string text) {
      try {
        this.state.o.GetEncryptionType().SetStoreData(EncodingHelper.EncodeDefault(text));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetClientCertStorePath() {
      object value = this.state.o.GetEncryptionType().GetDotNetLabelText();
      return ((string)(value));
    }
    
    public void SetClientCertStorePath(string path) {
      try {
        this.state.o.GetEncryptionType().SetStorePath(path);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetClientCertStoreTypeCode() {
      int code = this.state.o.GetEncryptionType().GetStoreType();
      return code;
    }
    
    public string GetClientCertStoreTypeName() {
      try {
        int code = this.GetClientCertStoreTypeCode();
        switch (code) {
          case 0:
              return "USER";
          case 1:
              return "MACHINE";
          case 2:
              return "PFXFILE";
          case 3:
              return "PFXBLOB";
          case 4:
              return "JKSFILE";
          case 5:
              return "JKSBLOB";
          case 6:
              return "PEMKEY_FILE";
          case 7:
              return "PEMKEY_BLOB";
          case 8:
              return "PUBLIC_KEY_FILE";
          case 9:
              return "PUBLIC_KEY_BLOB";
          case 10:
              return "SSHPUBLIC_KEY_BLOB";
          case 11:
              return "P7BFILE";
          case 12:
              return "P7BBLOB";
          case 13:
              return "SSHPUBLIC_KEY_FILE";
          case 14:
              return "PPKFILE";
          case 15:
              return "PPKBLOB";
          case 16:
              return "XMLFILE";
          case 17:
              return "XMLBLOB";
          default:
              throw new ConnectionException((("The Enum value \'" + ((code.ToString() + "\' is invalid.")))));
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetClientCertStoreTypeCode(int code) {
      try {
        this.state.o.GetEncryptionType().SetStoreType(code);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetClientCertStoreTypeName(string name) {
      try {
        if ((name == null)) {
          throw new ConnectionException("The Enum string value can\'t be null.");
        }
        object value = EnumParser.TrimText<string>(name, 76, 69);
        if ((value is string)) {
          if ((LookupTables.LookupTable157 == null)) {
            System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(18);
            table.Add("USER", 0);
            table.Add("MACHINE", 1);
            table.Add("PFXFILE", 2);
            table.Add("PFXBLOB", 3);
            table.Add("JKSFILE", 4);
            table.Add("JKSBLOB", 5);
            table.Add("PEMKEY_FILE", 6);
            table.Add("PEMKEY_BLOB", 7);
            table.Add("PUBLIC_KEY_FILE", 8);
            table.Add("PUBLIC_KEY_BLOB", 9);
            table.Add("SSHPUBLIC_KEY_BLOB", ConnectionClient.FieldTypeByte);
            table.Add("P7BFILE", 11);
            table.Add("P7BBLOB", 12);
            table.Add("SSHPUBLIC_KEY_FILE", 13);
            table.Add("PPKFILE", 14);
            table.Add("PPKBLOB", 15);
            table.Add("XMLFILE", 16);
            table.Add("XMLBLOB", ConnectionClient.FieldTypeStructure);
            LookupTables.LookupTable157 = table;
          }
          int code;
          if (LookupTables.LookupTable157.TryGetValue(((string)(value)), out code)) {
            switch (code) {
              case 0:
                  this.SetClientCertStoreTypeCode(0);
                  return;
              case 1:
                  this.SetClientCertStoreTypeCode(1);
                  return;
              case 2:
                  this.SetClientCertStoreTypeCode(2);
                  return;
              case 3:
                  this.SetClientCertStoreTypeCode(3);
                  return;
              case 4:
                  this.SetClientCertStoreTypeCode(4);
                  return;
              case 5:
                  this.SetClientCertStoreTypeCode(5);
                  return;
              case 6:
                  this.SetClientCertStoreTypeCode(6);
                  return;
              case 7:
                  this.SetClientCertStoreTypeCode(7);
                  return;
              case 8:
                  this.SetClientCertStoreTypeCode(8);
                  return;
              case 9:
                  this.SetClientCertStoreTypeCode(9);
                  return;
              case 10:
                  this.SetClientCertStoreTypeCode(ConnectionClient.FieldTypeByte);
                  return;
              case 11:
                  this.SetClientCertStoreTypeCode(11);
                  return;
              case 12:
                  this.SetClientCertStoreTypeCode(12);
                  return;
              case 13:
                  this.SetClientCertStoreTypeCode(13);
                  return;
              case 14:
                  this.SetClientCertStoreTypeCode(14);
                  return;
              case 15:
                  this.SetClientCertStoreTypeCode(15);
                  return;
              case 16:
                  this.SetClientCertStoreTypeCode(16);
                  return;
              case 17:
                  this.SetClientCertStoreTypeCode(ConnectionClient.FieldTypeStructure);
                  return;
            }
          }
        }
        throw new ConnectionException((("The Enum string value \'" + ((name + "\' is invalid.")))));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetClientCertSubject() {
      object value = this.state.o.GetEncryptionType().GetSubjectName();
      return ((string)(value));
    }
    
    public void SetClientCertSubject(string subject) {
      try {
        this.state.o.GetEncryptionType().LoadBySubject(subject);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetClientCertSubjectAltNames() {
      object value = this.state.o.GetEncryptionType().GetSubjectAltNameText();
      return ((string)(value));
    }
    
    public string GetClientCertThumbprint() {
      object value = this.state.o.GetEncryptionType().GetThumbprintText();
      return ((string)(value));
    }
    
    public string GetClientCertIssuer() {
      object value = this.state.o.GetEncryptionType().GetIssuerText();
      return ((string)(value));
    }
    
    public string GetClientCertKeyUsage() {
      object value = this.state.o.GetEncryptionType().GetKeyUsageText();
      return ((string)(value));
    }
    
    public void SetClientCertKeyUsage(string usage) {
      try {
        this.state.o.GetEncryptionType().SetKeyUsageText(usage);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetClientCertKeyUsageFlags() {
      int flags = this.state.o.GetEncryptionType().GetKeyUsageFlags();
      return flags;
    }
    
    public void SetClientCertKeyUsageFlags(int flags) {
      try {
        this.state.o.GetEncryptionType().SetKeyUsageFlags(flags);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetClientCertPrivateKeyName() {
      object value = this.state.o.GetEncryptionType().GetPrivateKeyName();
      return ((string)(value));
    }
    
    public void ClearAcceptedServerCert() {
      try {
        this.state.o.SetCurrentFunction(new CertificateRecord());
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetAcceptedServerCert(string subject) {
      try {
        this.state.o.SetCurrentFunction(new CertificateRecord(subject));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetAcceptedServerCert(byte[] data) {
      try {
        this.state.o.SetCurrentFunction(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 57, '4') : null));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetAcceptedServerCert(int storeType, string store, string password, string subject) {
      try {
        this.state.o.SetCurrentFunction(new CertificateRecord(storeType, store, password, subject));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetAcceptedServerCert(int storeType, string store, string password, byte[] encoded) {
      try {
        this.state.o.SetCurrentFunction(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 518, 'ȋ') : null));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetAcceptedServerCert(int storeType, byte[] store, string password, string subject) {
      try {
        this.state.o.SetCurrentFunction(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 589, 'ɀ') : null, password, subject));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetAcceptedServerCert(int storeType, byte[] store, string password, byte[] encoded) {
      try {
        this.state.o.SetCurrentFunction(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 683, 'ʦ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 550, 'ȫ') : null));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAcceptedServerCertValidFrom() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetValidFromText();
      return ((string)(value));
    }
    
    public byte[] GetAcceptedServerCertExportData() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetExportData();
      return ((byte[])(value));
    }
    
    public void LoadAcceptedServerCertData(byte[] data) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 764, '˱') : null);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void LoadAcceptedServerCertDataRange(byte[] data, int offset, int length) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void LoadAcceptedServerCertText(string text) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(text));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAcceptedServerCertValidTo() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetValidToText();
      return ((string)(value));
    }
    
    public string GetAcceptedServerCertEnhancedKeyUsage() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetEnhancedKeyUsage();
      return ((string)(value));
    }
    
    public void SetAcceptedServerCertEnhancedKeyUsage(string usage) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().SetEnhancedKeyUsage(usage);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAcceptedServerCertSshPublicKey() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetSshPublicKey();
      return ((string)(value));
    }
    
    public string GetAcceptedServerCertSerialNumber() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetSerialNumber();
      return ((string)(value));
    }
    
    public string GetAcceptedServerCertTextData() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetTextData();
      return ((string)(value));
    }
    
    public bool AcceptedServerCertHasPrivateKey() {
      bool hasKey = ((RfcConnection2)(this.state.o)).GetAttachments().HasPrivateKey();
      return hasKey;
    }
    
    public string GetAcceptedServerCertKeyContainer() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetKeyContainer();
      return ((string)(value));
    }
    
    public string GetAcceptedServerCertCharData() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetCharData();
      return ((string)(value));
    }
    
    public string GetAcceptedServerCertKeyAlgorithm() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetKeyAlgorithmName();
      return ((string)(value));
    }
    
    public void SetAcceptedServerCertKeyAlgorithm(string algorithm) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().SetKeyAlgorithm(algorithm);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetAcceptedServerCertVersion() {
      int version = ((RfcConnection2)(this.state.o)).GetAttachments().GetVersion();
      return version;
    }
    
    public string GetAcceptedServerCertFriendlyName() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetFriendlyName();
      return ((string)(value));
    }
    
    public string GetAcceptedServerCertSubjectSummary() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetSubjectSummary();
      return ((string)(value));
    }
    
    public byte[] GetAcceptedServerCertStoreBytes() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetStoreBytes();
      return ((byte[])(value));
    }
    
    public void SetAcceptedServerCertStoreData(byte[] data) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 205, 'À') : null);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetAcceptedServerCertStoreDataRange(byte[] data, int offset, int length) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetAcceptedServerCertStoreText(string text) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(text));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAcceptedServerCertStorePath() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetDotNetLabelText();
      return ((string)(value));
    }
    
    public void SetAcceptedServerCertStorePath(string path) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().SetStorePath(path);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetAcceptedServerCertStoreTypeCode() {
      int code = ((RfcConnection2)(this.state.o)).GetAttachments().GetStoreType();
      return code;
    }
    
    public string GetAcceptedServerCertStoreTypeName() {
      try {
        int code = this.GetAcceptedServerCertStoreTypeCode();
        switch (code) {
          case 0:
              return "USER";
          case 1:
              return "MACHINE";
          case 2:
              return "PFXFILE";
          case 3:
              return "PFXBLOB";
          case 4:
              return "JKSFILE";
          case 5:
              return "JKSBLOB";
          case 6:
              return "PEMKEY_FILE";
          case 7:
              return "PEMKEY_BLOB";
          case 8:
              return "PUBLIC_KEY_FILE";
          case 9:
              return "PUBLIC_KEY_BLOB";
          case 10:
              return "SSHPUBLIC_KEY_BLOB";
          case 11:
              return "P7BFILE";
          case 12:
              return "P7BBLOB";
          case 13:
              return "SSHPUBLIC_KEY_FILE";
          case 14:
              return "PPKFILE";
          case 15:
              return "PPKBLOB";
          case 16:
              return "XMLFILE";
          case 17:
              return "XMLBLOB";
          default:
              throw new ConnectionException((("The Enum value \'" + (code.ToString() + "\' is invalid."))));
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetAcceptedServerCertStoreTypeCode(int code) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().SetStoreType(code);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetAcceptedServerCertStoreTypeName(string name) {
      try {
        if ((name == null)) {
          throw new ConnectionException("The Enum string value can\'t be null.");
        }
        object value = EnumParser.TrimText<string>(name, 654, 647);
        if ((value is string)) {
          if ((LookupTables.LookupTable158 == null)) {
            System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(18);
            table.Add("USER", 0);
            table.Add("MACHINE", 1);
            table.Add("PFXFILE", 2);
            table.Add("PFXBLOB", 3);
            table.Add("JKSFILE", 4);
            table.Add("JKSBLOB", 5);
            table.Add("PEMKEY_FILE", 6);
            table.Add("PEMKEY_BLOB", 7);
            table.Add("PUBLIC_KEY_FILE", 8);
            table.Add("PUBLIC_KEY_BLOB", 9);
            table.Add("SSHPUBLIC_KEY_BLOB", ConnectionClient.FieldTypeByte);
            table.Add("P7BFILE", 11);
            table.Add("P7BBLOB", 12);
            table.Add("SSHPUBLIC_KEY_FILE", 13);
            table.Add("PPKFILE", 14);
            table.Add("PPKBLOB", 15);
            table.Add("XMLFILE", 16);
            table.Add("XMLBLOB", ConnectionClient.FieldTypeStructure);
            LookupTables.LookupTable158 = table;
          }
          int code;
          if (LookupTables.LookupTable158.TryGetValue(((string)(value)), out code)) {
            switch (code) {
              case 0:
                  this.SetAcceptedServerCertStoreTypeCode(0);
                  return;
              case 1:
                  this.SetAcceptedServerCertStoreTypeCode(1);
                  return;
              case 2:
                  this.SetAcceptedServerCertStoreTypeCode(2);
                  return;
              case 3:
                  this.SetAcceptedServerCertStoreTypeCode(3);
                  return;
              case 4:
                  this.SetAcceptedServerCertStoreTypeCode(4);
                  return;
              case 5:
                  this.SetAcceptedServerCertStoreTypeCode(5);
                  return;
              case 6:
                  this.SetAcceptedServerCertStoreTypeCode(6);
                  return;
              case 7:
                  this.SetAcceptedServerCertStoreTypeCode(7);
                  return;
              case 8:
                  this.SetAcceptedServerCertStoreTypeCode(8);
                  return;
              case 9:
                  this.SetAcceptedServerCertStoreTypeCode(9);
                  return;
              case 10:
                  this.SetAcceptedServerCertStoreTypeCode(ConnectionClient.FieldTypeByte);
                  return;
              case 11:
                  this.SetAcceptedServerCertStoreTypeCode(11);
                  return;
              case 12:
                  this.SetAcceptedServerCertStoreTypeCode(12);
                  return;
              case 13:
                  this.SetAcceptedServerCertStoreTypeCode(13);
                  return;
              case 14:
                  this.SetAcceptedServerCertStoreTypeCode(14);
                  return;
              case 15:
                  this.SetAcceptedServerCertStoreTypeCode(15);
                  return;
              case 16:
                  this.SetAcceptedServerCertStoreTypeCode(16);
                  return;
              case 17:
                  this.SetAcceptedServerCertStoreTypeCode(ConnectionClient.FieldTypeStructure);
                  return;
            }
          }
        }
        throw new ConnectionException((("The Enum string value \'" + ((name + "\' is invalid.")))));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAcceptedServerCertSubject() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetSubjectName();
      return ((string)(value));
    }
    
    public void SetAcceptedServerCertSubject(string subject) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().LoadBySubject(subject);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAcceptedServerCertSubjectAltNames() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetSubjectAltNameText();
      return ((string)(value));
    }
    
    public string GetAcceptedServerCertThumbprint() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetThumbprintText();
      return ((string)(value));
    }
    
    public string GetAcceptedServerCertIssuer() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetIssuerText();
      return ((string)(value));
    }
    
    public string GetAcceptedServerCertKeyUsage() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetKeyUsageText();
      return ((string)(value));
    }
    
    public void SetAcceptedServerCertKeyUsage(string usage) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().SetKeyUsageText(usage);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetAcceptedServerCertKeyUsageFlags() {
      int flags = ((RfcConnection2)(this.state.o)).GetAttachments().GetKeyUsageFlags();
      return flags;
    }
    
    public void SetAcceptedServerCertKeyUsageFlags(int flags) {
      try {
        ((RfcConnection2)(this.state.o)).GetAttachments().SetKeyUsageFlags(flags);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetAcceptedServerCertPrivateKeyName() {
      object value = ((RfcConnection2)(this.state.o)).GetAttachments().GetPrivateKeyName();
      return ((string)(value));
    }
    
    public string GetServerCertValidFrom() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetValidFromText();
      return ((string)(value));
    }
    
    public byte[] GetServerCertExportData() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetExportData();
      return ((byte[])(value));
    }
    
    public void LoadServerCertData(byte[] data) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 512, 'ȍ') : null);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void LoadServerCertDataRange(byte[] data, int offset, int length) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void LoadServerCertText(string text) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetServerCertValidTo() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetValidToText();
      return ((string)(value));
    }
    
    public string GetServerCertEnhancedKeyUsage() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetEnhancedKeyUsage();
      return ((string)(value));
    }
    
    public void SetServerCertEnhancedKeyUsage(string usage) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().SetEnhancedKeyUsage(usage);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetServerCertSshPublicKey() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetSshPublicKey();
      return ((string)(value));
    }
    
    public string GetServerCertSerialNumber() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetSerialNumber();
      return ((string)(value));
    }
    
    public string GetServerCertTextData() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetTextData();
      return ((string)(value));
    }
    
    public bool ServerCertHasPrivateKey() {
      bool hasKey = ((RfcConnection2)(this.state.o)).GetSigningCertificate().HasPrivateKey();
      return hasKey;
    }
    
    public string GetServerCertKeyContainer() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetKeyContainer();
      return ((string)(value));
    }
    
    public string GetServerCertCharData() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetCharData();
      return ((string)(value));
    }
    
    public string GetServerCertKeyAlgorithm() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetKeyAlgorithmName();
      return ((string)(value));
    }
    
    public void SetServerCertKeyAlgorithm(string algorithm) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().SetKeyAlgorithm(algorithm);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetServerCertVersion() {
      int version = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetVersion();
      return version;
    }
    
    public string GetServerCertFriendlyName() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetFriendlyName();
      return ((string)(value));
    }
    
    public string GetServerCertSubjectSummary() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetSubjectSummary();
      return ((string)(value));
    }
    
    public byte[] GetServerCertStoreBytes() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetStoreBytes();
      return ((byte[])(value));
    }
    
    public void SetServerCertStoreData(byte[] data) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 619, 'ɦ') : null);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetServerCertStoreDataRange(byte[] data, int offset, int length) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetServerCertStoreText(string text) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetServerCertStorePath() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetDotNetLabelText();
      return ((string)(value));
    }
    
    public void SetServerCertStorePath(string path) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().SetStorePath(path);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetServerCertStoreTypeCode() {
      int code = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetStoreType();
      return code;
    }
    
    public string GetServerCertStoreTypeName() {
      try {
        int code = this.GetServerCertStoreTypeCode();
        switch (code) {
          case 0:
              return "USER";
          case 1:
              return "MACHINE";
          case 2:
              return "PFXFILE";
          case 3:
              return "PFXBLOB";
          case 4:
              return "JKSFILE";
          case 5:
              return "JKSBLOB";
          case 6:
              return "PEMKEY_FILE";
          case 7:
              return "PEMKEY_BLOB";
          case 8:
              return "PUBLIC_KEY_FILE";
          case 9:
              return "PUBLIC_KEY_BLOB";
          case 10:
              return "SSHPUBLIC_KEY_BLOB";
          case 11:
              return "P7BFILE";
          case 12:
              return "P7BBLOB";
          case 13:
              return "SSHPUBLIC_KEY_FILE";
          case 14:
              return "PPKFILE";
          case 15:
              return "PPKBLOB";
          case 16:
              return "XMLFILE";
          case 17:
              return "XMLBLOB";
          default:
              throw new ConnectionException((("The Enum value \'" + ((code.ToString() + "\' is invalid.")))));
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetServerCertStoreTypeCode(int code) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().SetStoreType(code);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetServerCertStoreTypeName(string name) {
      try {
        if ((name == null)) {
          throw new ConnectionException("The Enum string value can\'t be null.");
        }
        object value = EnumParser.TrimText<string>(name, 803, 810);
        if ((value is string)) {
          if ((LookupTables.LookupTable159 == null)) {
            System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(18);
            table.Add("USER", 0);
            table.Add("MACHINE", 1);
            table.Add("PFXFILE", 2);
            table.Add("PFXBLOB", 3);
            table.Add("JKSFILE", 4);
            table.Add("JKSBLOB", 5);
            table.Add("PEMKEY_FILE", 6);
            table.Add("PEMKEY_BLOB", 7);
            table.Add("PUBLIC_KEY_FILE", 8);
            table.Add("PUBLIC_KEY_BLOB", 9);
            table.Add("SSHPUBLIC_KEY_BLOB", ConnectionClient.FieldTypeByte);
            table.Add("P7BFILE", 11);
            table.Add("P7BBLOB", 12);
            table.Add("SSHPUBLIC_KEY_FILE", 13);
            table.Add("PPKFILE", 14);
            table.Add("PPKBLOB", 15);
            table.Add("XMLFILE", 16);
            table.Add("XMLBLOB", ConnectionClient.FieldTypeStructure);
            LookupTables.LookupTable159 = table;
          }
          int code;
          if (LookupTables.LookupTable159.TryGetValue(((string)(value)), out code)) {
            switch (code) {
              case 0:
                  this.SetServerCertStoreTypeCode(0);
                  return;
              case 1:
                  this.SetServerCertStoreTypeCode(1);
                  return;
              case 2:
                  this.SetServerCertStoreTypeCode(2);
                  return;
              case 3:
                  this.SetServerCertStoreTypeCode(3);
                  return;
              case 4:
                  this.SetServerCertStoreTypeCode(4);
                  return;
              case 5:
                  this.SetServerCertStoreTypeCode(5);
                  return;
              case 6:
                  this.SetServerCertStoreTypeCode(6);
                  return;
              case 7:
                  this.SetServerCertStoreTypeCode(7);
                  return;
              case 8:
                  this.SetServerCertStoreTypeCode(8);
                  return;
              case 9:
                  this.SetServerCertStoreTypeCode(9);
                  return;
              case 10:
                  this.SetServerCertStoreTypeCode(ConnectionClient.FieldTypeByte);
                  return;
              case 11:
                  this.SetServerCertStoreTypeCode(11);
                  return;
              case 12:
                  this.SetServerCertStoreTypeCode(12);
                  return;
              case 13:
                  this.SetServerCertStoreTypeCode(13);
                  return;
              case 14:
                  this.SetServerCertStoreTypeCode(14);
                  return;
              case 15:
                  this.SetServerCertStoreTypeCode(15);
                  return;
              case 16:
                  this.SetServerCertStoreTypeCode(16);
                  return;
              case 17:
                  this.SetServerCertStoreTypeCode(ConnectionClient.FieldTypeStructure);
                  return;
            }
          }
        }
        throw new ConnectionException((("The Enum string value \'" + ((name + "\' is invalid.")))));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetServerCertSubject() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetSubjectName();
      return ((string)(value));
    }
    
    public void SetServerCertSubject(string subject) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().LoadBySubject(subject);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetServerCertSubjectAltNames() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetSubjectAltNameText();
      return ((string)(value));
    }
    
    public string GetServerCertThumbprint() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetThumbprintText();
      return ((string)(value));
    }
    
    public string GetServerCertIssuer() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetIssuerText();
      return ((string)(value));
    }
    
    public string GetServerCertKeyUsage() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetKeyUsageText();
      return ((string)(value));
    }
    
    public void SetServerCertKeyUsage(string usage) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().SetKeyUsageText(usage);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetServerCertKeyUsageFlags() {
      int flags = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetKeyUsageFlags();
      return flags;
    }
    
    public void SetServerCertKeyUsageFlags(int flags) {
      try {
        ((RfcConnection2)(this.state.o)).GetSigningCertificate().SetKeyUsageFlags(flags);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetServerCertPrivateKeyName() {
      object value = ((RfcConnection2)(this.state.o)).GetSigningCertificate().GetPrivateKeyName();
      return ((string)(value));
    }
    
    public int GetCurrentTableIndex() {
      int index = ((RfcConnection2)(this.state.o)).GetCurrentTable();
      return index;
    }
    
    public void SetTimeout(int timeout) {
      try {
        this.state.o.SetTimeout(timeout);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetUserGroup() {
      object value = this.state.o.GetUserGroup();
      return ((string)(value));
    }
    
    public void SetUserGroup(string group) {
      try {
        this.state.o.SetUserGroup(group);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string GetExportParams() {
      object value = this.state.o.GetExportParams();
      return ((string)(value));
    }
    
    public void SetExportParams(string text) {
      try {
        this.state.o.ParseInt(text);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public int GetWorkspaceModeCode() {
      int code = this.state.o.GetWorkspaceMode();
      return code;
    }
    
    public string GetWorkspaceModeName() {
      try {
        int code = this.GetWorkspaceModeCode();
        switch (code) {
          case 0:
              return "STANDARD_AREA";
          case 1:
              return "GLOBAL_AREA";
          default:
              throw new ConnectionException((("The Enum value \'" + ((code.ToString() + "\' is invalid.")))));
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetWorkspaceModeCode(int code) {
      try {
        this.state.o.SetFieldLength(code);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void SetWorkspaceModeName(string name) {
      try {
        if ((name == null)) {
          throw new ConnectionException("The Enum string value can\'t be null.");
        }
        object value = EnumParser.TrimText<string>(name, 839, 846);
        if ((value is string)) {
          if (!MelmeTro.PortOps.SendFileOpBase.AreEqual((string)(value), "STANDARD_AREA", 'Ȥ', 'ș')) {
            if (MelmeTro.PortOps.SendFileOpBase.AreEqual((string)(value), "GLOBAL_AREA", 'Ő', 'ŭ')) {
              this.SetWorkspaceModeCode(1);
              return;
            }
          }
          else {
            this.SetWorkspaceModeCode(0);
            return;
          }
        }
        throw new ConnectionException((("The Enum string value \'" + ((name + "\' is invalid.")))));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void AbortCall(string name) {
      try {
        this.state.o.AbortCall(name);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void Disconnect() {
      try {
        this.state.o.Disconnect();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public string Config(string setting) {
      try {
        object value = this.state.o.GetConfigValue(setting);
        return ((string)(value));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void ProcessPending() {
      try {
        this.state.o.Ih();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void ExecuteQuery() {
      try {
        this.state.o.ExecuteQuery();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void FetchAttributes() {
      try {
        this.state.o.FetchAttributes();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void LoadFieldList() {
      try {
        this.state.o.LoadFieldList();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void Abort() {
      try {
        this.state.o.Abort();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void Connect() {
      try {
        this.state.o.Connect();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void Reset() {
      try {
        this.state.o.Reset();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void LoadQueryCatalog() {
      try {
        this.state.o.LoadQueryCatalog();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public void LoadUserGroupCatalog() {
      try {
        this.state.o.LoadUserGroupCatalog();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException2(ex);
      }
    }
    
    public virtual void OnNotice(int code, string text) {
      if ((this.state.kaz != null)) {
        this.state.kaz.HandleNotice(code, text);
      }
    }
    
    public virtual void OnReceive(byte[] data, string first, string second, string third, bool[] flags) {
      if ((this.state.kaz != null)) {
        this.state.kaz.SendPayload(data, first, second, third, flags);
      }
    }
    
    public virtual void OnMessage(string message) {
      if ((this.state.kaz != null)) {
        this.state.kaz.LogMessage(message);
      }
    }
    
    public virtual void OnErrorMessage(string message) {
      if ((this.state.kaz != null)) {
        this.state.kaz.ReportError(message);
      }
    }

      void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
      {
          OnReceive(certificate, subject, issuer, status, accept);
      }

      void IClientSession.uN(string message)
      {
          OnMessage(message);
      }

      void IQueryListener.Yt(int code, string message) { OnNotice(code, message); }

      void IQueryListener.du(string message) { OnErrorMessage(message); }
  }
}
