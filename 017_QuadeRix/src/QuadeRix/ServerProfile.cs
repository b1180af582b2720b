using System;
using System.Data.Common;


namespace QuadeRix {
/// <summary>
/// Clone is shallow: the copy shares the mapping and buffers, so edits through either instance show
/// in both.
/// </summary>
internal sealed class ServerProfile  :  ICloneable {

  // Fields
  ExpFunction.Mapping fields;
  TextBuffer2 notes;
  TextBuffer2 counter;

  // Constructors
  public ServerProfile() {
    fields = new ExpFunction.Mapping();
    fields.Primary = new TextBuffer2();
    fields.Secondary = new TextBuffer2();
    fields.Tertiary = new TextBuffer2();
    fields.Quaternary = new TextBuffer2();
    notes = new TextBuffer2();
    fields.Quinary = new TextBuffer2();
    // The counter buffer holds either text or a number; GetCounterText and GetCount read the same
    // buffer.
    counter = new TextBuffer2();
    fields.Senary = new TextBuffer2();
  }

  public ServerProfile(string name, string address, string counterText, string region, string zone, string notesText, string label, string extra) {
    fields = new ExpFunction.Mapping();
    fields.Primary = new TextBuffer2();
    fields.Secondary = new TextBuffer2();
    fields.Tertiary = new TextBuffer2();
    fields.Quaternary = new TextBuffer2();
    notes = new TextBuffer2();
    fields.Quinary = new TextBuffer2();
    counter = new TextBuffer2();
    fields.Senary = new TextBuffer2();
    fields.Primary.L(name);
    fields.Secondary.L(address);
    counter.L(counterText);
    fields.Tertiary.L(region);
    fields.Quaternary.L(zone);
    notes.L(notesText);
    fields.Quinary.L(label);
    fields.Senary.L(extra);
  }

  /// <summary>
  /// Differs from the string overload only in the counter: it is cleared with the parameterless L
  /// and then set through v with the integer.
  /// </summary>
  public ServerProfile(string name, string address, int count, string region, string zone, string notesText, string label, string extra) {
    fields = new ExpFunction.Mapping();
    fields.Primary = new TextBuffer2();
    fields.Secondary = new TextBuffer2();
    fields.Tertiary = new TextBuffer2();
    fields.Quaternary = new TextBuffer2();
    notes = new TextBuffer2();
    fields.Quinary = new TextBuffer2();
    counter = new TextBuffer2();
    fields.Senary = new TextBuffer2();
    fields.Primary.L(name);
    fields.Secondary.L(address);
    // The clear comes before v in the shown code, here and in ResetCount; keep that order when
    // changing either.
    counter.L();
    counter.v(count);
    fields.Tertiary.L(region);
    fields.Quaternary.L(zone);
    notes.L(notesText);
    fields.Quinary.L(label);
    fields.Senary.L(extra);
  }


  // Methods
  public string GetName() {
    return (fields.Primary.y() as string);
  }

  public string GetAddress() {
    return (fields.Secondary.y() as string);
  }

  /// <summary>
  /// Returns long although the count is stored from an int, so any int written through ResetCount
  /// fits.
  /// </summary>
  public long GetCount() {
    return counter.ii();
  }

  public string GetRegion() {
    return (fields.Tertiary.y() as string);
  }

  public string GetZone() {
    return (fields.Quaternary.y() as string);
  }

  public string GetNotes() {
    return (string) notes.y();
  }

  public string GetLabel() {
    return (string) fields.Quinary.y();
  }

  /// <summary>
  /// Uses an as-cast, so it gives null rather than throwing when the buffer does not hold a string.
  /// </summary>
  public string GetCounterText() {
    return (counter.y() as string);
  }

  public string GetExtra() {
    return (string) fields.Senary.y();
  }

  public void SetName(string value) {
    fields.Primary.L(value);
  }

  public void SetAddress(string value) {
    fields.Secondary.L(value);
  }

  /// <summary>
  /// Returns the length of the text v leaves, not the stored count.
  /// </summary>
  public int ResetCount(int value) {
    counter.L();
    return counter.v(value).j();
  }

  public int AssignCounter(string value) {
    return counter.L(value);
  }

  public void SetRegion(string value) {
    fields.Tertiary.L(value);
  }

  public void SetZone(string value) {
    fields.Quaternary.L(value);
  }

  public void SetNotes(string value) {
    notes.L(value);
  }

  public void SetLabel(string value) {
    fields.Quinary.L(value);
  }

  public void SetExtra(string value) {
    fields.Senary.L(value);
  }

  public object Clone() {
    return MemberwiseClone();
  }
}
}
