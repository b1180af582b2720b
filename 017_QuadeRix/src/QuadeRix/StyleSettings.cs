namespace QuadeRix {
  using System.Collections;

  /// <summary>
  /// Wraps a style config for one range of a sheet. Each setter writes the change back to the sheet
  /// at once when a sheet is attached.
  /// </summary>
  internal sealed class StyleSettings {
    public StyleSettings() {
      // With no sheet attached, setters change only the config and apply nothing.
      N = new MelmeTro.api.ports_rsd.RouteState();
      N.Filter = null;
      N.Route = null;
      N.Profile = new ConnectionConfig();
    }

    /// <summary>
    /// The config is held by reference, so changes through this object also show in the caller's
    /// config.
    /// </summary>
    public StyleSettings(ConnectionConfig config, Worksheet sheet, CellRange range) {
      N = new MelmeTro.api.ports_rsd.RouteState();
      N.Filter = null;
      N.Route = null;
      N.Profile = config;
      N.Filter = sheet;
      N.Route = range;
    }

    public ConnectionConfig GetConfig() {
      ConnectionConfig p = N.Profile;
      return p;
    }

    public int GetOpenState() {
      int p = N.Profile.GetOpenState();
      return p;
    }

    /// <summary>
    /// The whole config is applied to the range, not just the changed value.
    /// </summary>
    public void SetSize(int value) {
      N.Profile.SetSize(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public int GetSize() {
      int p = N.Profile.GetSize();
      return p;
    }

    public void SetPort(int value) {
      N.Profile.SetPort(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public string GetHost() {
      string p = (string) N.Profile.GetHost();
      return p;
    }

    public void SetHost(string value) {
      N.Profile.SetHost(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public string GetLabel() {
      string p = (string) N.Profile.GetLabel();
      return p;
    }

    public void SetLabel(string value) {
      N.Profile.SetLabel(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public int GetTimeout() {
      int p = N.Profile.GetTimeout();
      return p;
    }

    public void SetTimeout(int value) {
      N.Profile.SetTimeout(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public int GetIndex() {
      int p = N.Profile.GetIndex();
      return p;
    }

    public void SetIndex(int value) {
      N.Profile.SetIndex(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public string GetText() {
      string p = N.Profile.GetText() as string;
      return p;
    }

    public void SetText(string value) {
      N.Profile.SetText(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public int GetRatio() {
      int p = (int) N.Profile.GetRatio();
      return p;
    }

    public void SetRatio(int value) {
      N.Profile.SetRatio(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public string GetMessage() {
      string p = N.Profile.GetMessage() as string;
      return p;
    }

    public void SetMessage(string value) {
      N.Profile.SetMessage(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public int GetCount() {
      int p = N.Profile.GetCount();
      return p;
    }

    public void SetCount(int value) {
      N.Profile.SetCount(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public string GetAlias() {
      string p = (string) N.Profile.GetAlias();
      return p;
    }

    public void SetAlias(string value) {
      N.Profile.SetAlias(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public string GetDomain() {
      string p = (string) N.Profile.GetDomain();
      return p;
    }

    public void SetDomain(string value) {
      N.Profile.SetDomain(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public int GetRetries() {
      int p = N.Profile.GetRetries();
      return p;
    }

    public void SetRetries(int value) {
      N.Profile.SetRetries(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public string GetNumberFormat() {
      string p = (string) N.Profile.GetPassword();
      return p;
    }

    /// <summary>
    /// An unparsable format throws 512 before the config changes, so the sheet never receives it.
    /// </summary>
    public void SetNumberFormat(string value) {
      if (!StyleSheetSerializer.TryClassifyFormat(value)) {
        throw new ConnectionException(512, "Cannot parse NumberFormat.");
      }
      N.Profile.SetPassword(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public string GetSecret() {
      string p = N.Profile.GetSecret() as string;
      return p;
    }

    public void SetSecret(string value) {
      N.Profile.SetSecret(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public int GetMode() {
      int p = N.Profile.GetMode();
      return p;
    }

    public void SetMode(int value) {
      N.Profile.SetMode(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public string GetUserName() {
      string p = N.Profile.GetUserName() as string;
      return p;
    }

    public void SetUserName(string value) {
      N.Profile.SetUserName(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    // The user name under the names the bridge calls.
    public string XN() { return GetUserName(); }
    public void k(string value) { SetUserName(value); }

    public int GetProtocol() {
      int p = N.Profile.GetProtocol();
      return p;
    }

    public void SetProtocol(int value) {
      N.Profile.SetProtocol(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public string GetAccount() {
      string p = N.Profile.GetAccount() as string;
      return p;
    }

    public void SetAccount(string value) {
      N.Profile.SetAccount(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public int GetLimit() {
      int p = N.Profile.GetLimit();
      return p;
    }

    public void SetLimit(int value) {
      N.Profile.SetLimit(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public int GetIndexValue() {
      int p = N.Profile.GetIndexValue();
      return p;
    }

    public void SetIndexValue(int value) {
      N.Profile.SetIndexValue(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public string GetTags() {
      string p = (string) (object) N.Profile.GetTags();
      return p;
    }

    public void SetTags(string value) {
      N.Profile.SetTags(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public int GetDelay() {
      int p = N.Profile.GetDelay();
      return p;
    }

    public void SetDelay(int value) {
      N.Profile.SetDelay(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public bool GetEnabled() {
      bool p = N.Profile.GetEnabled();
      return p;
    }

    public void SetEnabled(bool value) {
      N.Profile.SetEnabled(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }

    public int GetVersion() {
      int p = N.Profile.GetVersion();
      return p;
    }

    public void SetLevel(int value) {
      N.Profile.SetLevel(value);
      if (N.Filter != null) N.Filter.ApplyStyle(N.Route, N.Profile);
    }


    // The style properties under the names CellStyleWrapper calls.
    public string GetFontFamily() { return GetText(); }
    public void SetFontFamily(string value) { SetText(value); }
    public int GetFontSize() { return GetRatio(); }
    public void SetFontSize(int value) { SetRatio(value); }
    public int GetFontStyle() { return GetCount(); }
    public void SetFontStyle(int value) { SetCount(value); }
    public int GetFontEscapement() { return GetIndex(); }
    public void SetFontEscapement(int value) { SetIndex(value); }
    public int GetUnderline() { return GetVersion(); }
    public void SetUnderline(int value) { SetLevel(value); }
    public int GetHorizontalAlignment() { return GetSize(); }
    public void SetHorizontalAlignment(int value) { SetPort(value); }
    public int GetVerticalAlignment() { return GetOpenState(); }
    public void SetVerticalAlignment(int value) { SetSize(value); }
    public int GetRotationAngle() { return GetIndexValue(); }
    public void SetRotationAngle(int value) { SetIndexValue(value); }
    public bool GetWrapText() { return GetEnabled(); }
    public void SetWrapText(bool value) { SetEnabled(value); }
    public int GetLeftBorderStyle() { return GetRetries(); }
    public void SetLeftBorderStyle(int value) { SetRetries(value); }
    public int GetRightBorderStyle() { return GetMode(); }
    public void SetRightBorderStyle(int value) { SetMode(value); }
    public int GetTopBorderStyle() { return GetDelay(); }
    public void SetTopBorderStyle(int value) { SetDelay(value); }
    public int GetBottomBorderStyle() { return GetTimeout(); }
    public void SetBottomBorderStyle(int value) { SetTimeout(value); }
    public string GetDescription() { return GetHost(); }
    public void SetDescription(string value) { SetHost(value); }
    public string GetCategory() { return GetLabel(); }
    public void SetCategory(string value) { SetLabel(value); }
    public int GetBorderStyle() { return GetProtocol(); }
    public void SetBorderStyle(int value) { SetProtocol(value); }
    public string GetComment() { return GetMessage(); }
    public void SetComment(string value) { SetMessage(value); }
    public string GetFormulaText() { return GetAlias(); }
    public void SetFormulaText(string value) { SetAlias(value); }
    public string GetPattern() { return GetDomain(); }
    public void SetPattern(string value) { SetDomain(value); }
    public string GetPrefix() { return GetSecret(); }
    public void SetPrefix(string value) { SetSecret(value); }
    public string GetWatermark() { return GetTags(); }
    public void SetWatermark(string value) { SetTags(value); }
    public string GetTooltip() { return GetAccount(); }
    public void SetTooltip(string value) { SetAccount(value); }
    public int GetDiagonalBorderStyle() { return GetLimit(); }
    public void SetDiagonalBorderStyle(int value) { SetLimit(value); }

    /// <summary>
    /// The copy has no sheet or range, so its setters never write to a sheet. It shares the same
    /// config object rather than a copy.
    /// </summary>
    public StyleSettings Clone() {
      object clone = new StyleSettings(N.Profile, null, null);
      StyleSettings p = (StyleSettings) clone;
      return p;
    }

    /// <summary>
    /// Compares configs only. The attached sheet and range are ignored, and null gives false.
    /// </summary>
    public bool SameAs(StyleSettings other) {
      if (other == null) {
        return false;
      } else {
        return N.Profile.SameAs(other.GetConfig());
      }
    }

    /// <summary>Moves a file or a directory with its contents; the keys are not used.</summary>
    internal static void MoveItem<T0, T1>(T0 source, T1 destination, char key1, char key2) where T0 : class where T1 : class {
      System.IO.Directory.Move((string)(object)source, (string)(object)destination);
    }

    internal static void MoveDirectory<T0, T1>(T0 source, T1 destination, char key1, char key2) where T0 : class where T1 : class {
      System.IO.Directory.Move((string)(object)source, (string)(object)destination);
    }

    private MelmeTro.api.ports_rsd.RouteState N;

    internal sealed class StreamHolderType {
      internal StreamWrapper Target;
      internal System.IO.Stream H;

      internal StreamHolderType() {
      }
    }

    internal sealed class SectionStore {
      internal int o;
      internal TextBuffer2 d;
      internal Hashtable b;
      internal Hashtable R;
      internal Hashtable n;

      internal SectionStore() {
      }
    }
  }
}
