/*
 * Exposes the style values of a cell range as get and set pairs over one ConnectionConfig profile
 * held in a RouteState binding, together with the worksheet and range that profile belongs to.
 * Getters read the profile directly. Each setter writes the profile and then, when a worksheet is
 * bound, calls ApplyStyle with the bound range and the profile so the sheet sees the change. With
 * no worksheet, as after the parameterless constructor or Clone, only the profile changes. A
 * second block forwards style-oriented names to the same accessors, and two static helpers move
 * paths with Directory.Move.
 */
namespace QuadeRix {
  using System.Collections;

  internal sealed class StyleSettings {
    public StyleSettings() {
      // No sheet or range is bound here, so setters on this instance only change the fresh
      // profile.
      binding = new MelmeTro.api.ports_rsd.RouteState();
      binding.Filter = null;
      binding.Route = null;
      binding.Profile = new ConnectionConfig();
    }

    /// <summary>
    /// The config is stored as given, and sheet and range may be null. When a sheet is given, every
    /// setter calls ApplyStyle on it, even with a null range.
    /// </summary>
    public StyleSettings(ConnectionConfig config, Worksheet sheet, CellRange range) {
      binding = new MelmeTro.api.ports_rsd.RouteState();
      binding.Filter = null;
      binding.Route = null;
      binding.Profile = config;
      binding.Filter = sheet;
      binding.Route = range;
    }

    public ConnectionConfig GetConfig() {
      ConnectionConfig p = binding.Profile;
      return p;
    }

    public int GetOpenState() {
      int p = binding.Profile.GetOpenState();
      return p;
    }

    /// <summary>
    /// Every setter below keeps this order, writing the profile first and then pushing to the bound
    /// sheet; pushing first would hand ApplyStyle the old value.
    /// </summary>
    public void SetSize(int value) {
      binding.Profile.SetSize(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public int GetSize() {
      int p = binding.Profile.GetSize();
      return p;
    }

    public void SetPort(int value) {
      binding.Profile.SetPort(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    /// <summary>
    /// The (string) cast throws InvalidCastException if the profile returns a non-string value;
    /// null passes through.
    /// </summary>
    public string GetHost() {
      string p = (string) binding.Profile.GetHost();
      return p;
    }

    public void SetHost(string value) {
      binding.Profile.SetHost(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public string GetLabel() {
      string p = (string) binding.Profile.GetLabel();
      return p;
    }

    public void SetLabel(string value) {
      binding.Profile.SetLabel(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public int GetTimeout() {
      int p = binding.Profile.GetTimeout();
      return p;
    }

    public void SetTimeout(int value) {
      binding.Profile.SetTimeout(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public int GetIndex() {
      int p = binding.Profile.GetIndex();
      return p;
    }

    public void SetIndex(int value) {
      binding.Profile.SetIndex(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    /// <summary>
    /// Unlike GetHost, the as cast yields null for a non-string value instead of throwing.
    /// </summary>
    public string GetText() {
      string p = binding.Profile.GetText() as string;
      return p;
    }

    public void SetText(string value) {
      binding.Profile.SetText(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public int GetRatio() {
      int p = (int) binding.Profile.GetRatio();
      return p;
    }

    public void SetRatio(int value) {
      binding.Profile.SetRatio(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public string GetMessage() {
      string p = binding.Profile.GetMessage() as string;
      return p;
    }

    public void SetMessage(string value) {
      binding.Profile.SetMessage(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public int GetCount() {
      int p = binding.Profile.GetCount();
      return p;
    }

    public void SetCount(int value) {
      binding.Profile.SetCount(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public string GetAlias() {
      string p = (string) binding.Profile.GetAlias();
      return p;
    }

    public void SetAlias(string value) {
      binding.Profile.SetAlias(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public string GetDomain() {
      string p = (string) binding.Profile.GetDomain();
      return p;
    }

    public void SetDomain(string value) {
      binding.Profile.SetDomain(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public int GetRetries() {
      int p = binding.Profile.GetRetries();
      return p;
    }

    public void SetRetries(int value) {
      binding.Profile.SetRetries(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    /// <summary>
    /// The number format lives in the profile's password slot; SetNumberFormat writes the same
    /// slot.
    /// </summary>
    public string GetNumberFormat() {
      string p = (string) binding.Profile.GetPassword();
      return p;
    }

    public void SetNumberFormat(string value) {
      // The check runs before any write, so a rejected format throws 512 and leaves both the
      // profile and the bound sheet unchanged.
      if (!StyleSheetSerializer.TryClassifyFormat(value)) {
        throw new ConnectionException(512, "Cannot parse NumberFormat.");
      }
      binding.Profile.SetPassword(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public string GetSecret() {
      string p = binding.Profile.GetSecret() as string;
      return p;
    }

    public void SetSecret(string value) {
      binding.Profile.SetSecret(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public int GetMode() {
      int p = binding.Profile.GetMode();
      return p;
    }

    public void SetMode(int value) {
      binding.Profile.SetMode(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public string GetUserName() {
      string p = binding.Profile.GetUserName() as string;
      return p;
    }

    public void SetUserName(string value) {
      binding.Profile.SetUserName(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    // The user name under the names the bridge calls.
    public string XN() { return GetUserName(); }
    public void k(string value) { SetUserName(value); }

    public int GetProtocol() {
      int p = binding.Profile.GetProtocol();
      return p;
    }

    public void SetProtocol(int value) {
      binding.Profile.SetProtocol(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public string GetAccount() {
      string p = binding.Profile.GetAccount() as string;
      return p;
    }

    public void SetAccount(string value) {
      binding.Profile.SetAccount(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public int GetLimit() {
      int p = binding.Profile.GetLimit();
      return p;
    }

    public void SetLimit(int value) {
      binding.Profile.SetLimit(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public int GetIndexValue() {
      int p = binding.Profile.GetIndexValue();
      return p;
    }

    public void SetIndexValue(int value) {
      binding.Profile.SetIndexValue(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public string GetTags() {
      // The cast goes through object, so a value that is not a string throws InvalidCastException.
      string p = (string) (object) binding.Profile.GetTags();
      return p;
    }

    public void SetTags(string value) {
      binding.Profile.SetTags(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public int GetDelay() {
      int p = binding.Profile.GetDelay();
      return p;
    }

    public void SetDelay(int value) {
      binding.Profile.SetDelay(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public bool GetEnabled() {
      bool p = binding.Profile.GetEnabled();
      return p;
    }

    public void SetEnabled(bool value) {
      binding.Profile.SetEnabled(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }

    public int GetVersion() {
      int p = binding.Profile.GetVersion();
      return p;
    }

    public void SetLevel(int value) {
      binding.Profile.SetLevel(value);
      if (binding.Filter != null) binding.Filter.ApplyStyle(binding.Route, binding.Profile);
    }


    // The style properties under the names CellStyleWrapper calls.
    public string GetFontFamily() { return GetText(); }
    /// <summary>
    /// Aliases add no logic: each alias setter still writes the profile and pushes to the bound
    /// sheet through the method it forwards to.
    /// </summary>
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
    /// The copy gets the same Profile value but no sheet or range, so its setters never call
    /// ApplyStyle.
    /// </summary>
    public StyleSettings Clone() {
      object clone = new StyleSettings(binding.Profile, null, null);
      StyleSettings p = (StyleSettings) clone;
      return p;
    }

    /// <summary>
    /// Only the profiles are compared, through ConnectionConfig.SameAs; the bound sheet and range
    /// play no part, and null gives false.
    /// </summary>
    public bool SameAs(StyleSettings other) {
      if (other == null) {
        return false;
      } else {
        return binding.Profile.SameAs(other.GetConfig());
      }
    }

    /// <summary>Moves a file or a directory with its contents; the keys are not used.</summary>
    internal static void MoveItem<T0, T1>(T0 source, T1 destination, char key1, char key2) where T0 : class where T1 : class {
      // Both arguments must be strings or null; any other type throws InvalidCastException at the
      // cast, and Directory.Move throws when the destination already exists.
      System.IO.Directory.Move((string)(object)source, (string)(object)destination);
    }

    /// <summary>
    /// Same body as MoveItem; the two char parameters are ignored.
    /// </summary>
    internal static void MoveDirectory<T0, T1>(T0 source, T1 destination, char key1, char key2) where T0 : class where T1 : class {
      System.IO.Directory.Move((string)(object)source, (string)(object)destination);
    }

    /// <summary>
    /// The only state: Profile holds the values, Filter is the worksheet told of changes, and Route
    /// is the range passed to it.
    /// </summary>
    private MelmeTro.api.ports_rsd.RouteState binding;

    internal sealed class StreamHolderType {
      internal StreamWrapper Target;
      internal System.IO.Stream H;

      internal StreamHolderType() {
      }
    }

    internal sealed class SectionStore {
      internal int statusCode;
      internal TextBuffer2 version;
      internal Hashtable sections;
      internal Hashtable fields;
      internal Hashtable records;

      internal SectionStore() {
      }
    }
  }
}
