/*
 * Holds a server profile of six text values in a nested Mapping, plus separate notes and counter
 * buffers. The counter can be filled from text through Set, or from an int through Reset followed
 * by v. It is read back either as text through GetText or as a long through ii. The two full
 * constructors differ only in the type of the third argument, and each picks one of these paths.
 * Clone returns a shallow copy.
 */
using System;
using System.Data.Common;


namespace QuadeRix {
internal sealed class ServerProfile  :  ICloneable {

  // Fields
  ExpFunction.Mapping fields;
  TextBuffer2 notes;
  TextBuffer2 counter;

  // Constructors
  public ServerProfile() {
    // Every buffer is created here before any getter or setter can reach it, with notes and
    // counter interleaved among the six mapping slots.
    fields = new ExpFunction.Mapping();
    fields.Primary = new TextBuffer2();
    fields.Secondary = new TextBuffer2();
    fields.Tertiary = new TextBuffer2();
    fields.Quaternary = new TextBuffer2();
    notes = new TextBuffer2();
    fields.Quinary = new TextBuffer2();
    counter = new TextBuffer2();
    fields.Senary = new TextBuffer2();
  }

  /// <summary>
  /// Text overload: a call such as new ServerProfile("a", "b", "5", ...) stores "5" with
  /// counter.Set, while passing the int 5 selects the next constructor.
  /// </summary>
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
    // Mapping slots in order: name to Primary, address to Secondary, region to Tertiary, zone to
    // Quaternary, label to Quinary and extra to Senary.
    fields.Primary.Set(name);
    fields.Secondary.Set(address);
    counter.Set(counterText);
    fields.Tertiary.Set(region);
    fields.Quaternary.Set(zone);
    notes.Set(notesText);
    fields.Quinary.Set(label);
    fields.Senary.Set(extra);
  }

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
    fields.Primary.Set(name);
    fields.Secondary.Set(address);
    // Runs the same Reset-then-v pair as ResetCount, so setting the count here and through
    // ResetCount issues identical calls on the buffer.
    counter.Reset();
    counter.v(count);
    fields.Tertiary.Set(region);
    fields.Quaternary.Set(zone);
    notes.Set(notesText);
    fields.Quinary.Set(label);
    fields.Senary.Set(extra);
  }


  // Methods
  public string GetName() {
    return (fields.Primary.GetText() as string);
  }

  public string GetAddress() {
    return (fields.Secondary.GetText() as string);
  }

  /// <summary>
  /// Reads the counter through ii rather than GetText, and GetCounterText gives the text form of
  /// the same buffer.
  /// </summary>
  public long GetCount() {
    return counter.ii();
  }

  public string GetRegion() {
    return (fields.Tertiary.GetText() as string);
  }

  public string GetZone() {
    return (fields.Quaternary.GetText() as string);
  }

  public string GetNotes() {
    return (string) notes.GetText();
  }

  public string GetLabel() {
    return (string) fields.Quinary.GetText();
  }

  public string GetCounterText() {
    return (counter.GetText() as string);
  }

  public string GetExtra() {
    return (string) fields.Senary.GetText();
  }

  public void SetName(string value) {
    fields.Primary.Set(value);
  }

  public void SetAddress(string value) {
    fields.Secondary.Set(value);
  }

  /// <summary>
  /// Returns the length of the text v leaves, not the stored count.
  /// </summary>
  public int ResetCount(int value) {
    counter.Reset();
    return counter.v(value).GetLength();
  }

  /// <summary>
  /// Passes back the int that Set returns, which every other setter discards.
  /// </summary>
  public int AssignCounter(string value) {
    return counter.Set(value);
  }

  public void SetRegion(string value) {
    fields.Tertiary.Set(value);
  }

  public void SetZone(string value) {
    fields.Quaternary.Set(value);
  }

  public void SetNotes(string value) {
    notes.Set(value);
  }

  public void SetLabel(string value) {
    fields.Quinary.Set(value);
  }

  public void SetExtra(string value) {
    fields.Senary.Set(value);
  }

  /// <summary>
  /// MemberwiseClone copies fields as is, so reference fields in the copy point at the original's
  /// objects, and a setter on one may change what the other reads.
  /// </summary>
  public object Clone() {
    return MemberwiseClone();
  }
}
}
