using System;
using MelmeTro;
using App.Metadata;

namespace App.Metadata {
  /// <summary>
  /// Parses how empty and null values are read, updated and inserted.
  /// </summary>
  class CacheMode {
    /// <summary>
    /// Allows us to match mode strings with type values.
    /// </summary>
    static ItemMap<string, int> modeStringToValue = new ItemMap<string, int>();
    /// <summary>
    /// Allows us to match mode values with strings.
    /// </summary>
    static ItemMap<int, string> modeValueToString = new ItemMap<int, string>();
    /// <summary>
    /// The mode names.
    /// </summary>
    public static string UpdateToNull       = "UPDATETONULL";
    public static string UpdateToEmpty      = "UPDATETOEMPTY";
    public static string IgnoreInUpdate     = "IGNOREINUPDATE";
    public static string InsertAsNull       = "INSERTASNULL";
    public static string InsertAsEmpty      = "INSERTASEMPTY";
    public static string IgnoreInInsert     = "IGNOREININSERT";
    public static string ReadAsNull         = "READASNULL";
    public static string ReadAsEmpty        = "READASEMPTY";

    static CacheMode() {
      // Read flags sit in bits 16 and up, update flags in bits 8 and up, and insert flags in the
      // low byte. Each group is read back by shifting and masking one byte.
      modeStringToValue.Put(ReadAsNull, 0x10000);
      modeStringToValue.Put(ReadAsEmpty, 0x20000);
      modeStringToValue.Put(UpdateToNull, 0x100);
      modeStringToValue.Put(UpdateToEmpty, 0x200);
      modeStringToValue.Put(IgnoreInUpdate, 0x400);
      modeStringToValue.Put(InsertAsNull, 0x1);
      modeStringToValue.Put(InsertAsEmpty, 0x2);
      modeStringToValue.Put(IgnoreInInsert, 0x4);
      modeValueToString.Put(0x10000, ReadAsNull);
      modeValueToString.Put(0x20000, ReadAsEmpty);
      modeValueToString.Put(0x100, UpdateToNull);
      modeValueToString.Put(0x200, UpdateToEmpty);
      modeValueToString.Put(0x400, IgnoreInUpdate);
      modeValueToString.Put(0x1, InsertAsNull);
      modeValueToString.Put(0x2, InsertAsEmpty);
      modeValueToString.Put(0x4, IgnoreInInsert);
    }
    /// <summary>
    /// The combined read, update and insert flags.
    /// </summary>
    internal int flags                      = 0;

    /// <summary>
    /// Internal constructor.
    /// </summary>
    /// <param name="v"></param>
    private CacheMode(int v) {
      this.flags = v;
    }

    /// <summary>
    /// Parses a mode, defaulting to the empty value modes.
    /// </summary>
    /// <param name="mode"></param>
    /// <returns></returns>
    public static CacheMode ParseEmpty(string mode) {
      if (mode == null || mode.Length == 0) {
        return EmptyDefaults;
      }
      // The defaults array holds the read, update and insert flags in that order. ParseMode fills
      // in whichever of the three groups the text leaves empty.
      return ParseMode(mode, new int[] { modeStringToValue.Get(ReadAsEmpty), modeStringToValue.Get(UpdateToEmpty), modeStringToValue.Get(InsertAsEmpty) });
    }
    /// <summary>
    /// Parses a mode, defaulting to the null value modes.
    /// </summary>
    /// <param name="mode"></param>
    /// <returns></returns>
    public static CacheMode ParseNull(string mode) {
      if (mode == null || mode.Length == 0) {
        return NullDefaults;
      }
      return ParseMode(mode, new int[] { modeStringToValue.Get(ReadAsNull), modeStringToValue.Get(UpdateToNull), modeStringToValue.Get(InsertAsNull) });
    }
    /// <summary>
    /// Default modes.
    /// </summary>
    public static CacheMode NullDefaults = new CacheMode(65793);
    public static CacheMode EmptyDefaults = new CacheMode(131586);
    /// <summary>
    /// Internal parser utility.
    /// </summary>
    /// <param name="mode"></param>
    /// <param name="defaults"></param>
    /// <returns></returns>
    private static CacheMode ParseMode(string mode, int[] defaults) {
      CacheMode _newMode = new CacheMode(0);
      _newMode.Parse(mode);
      // Read mode
      int _readMode = _newMode.GetReadBits();
      // For example, "IgnoreInUpdate" parsed by ParseNull gives 0x400, plus the null read and
      // insert flags, which is 0x10401.
      if (_readMode == 0) {
        _newMode.flags |= defaults[0];
      } else if (CountBits(_readMode) > 1) {
        throw new Exception("Only one value can be specified. Possible values are ReadAsNull and ReadAsEmpty.");
      }
      // Update mode
      int _updateMode = _newMode.GetUpdateBits();
      if (_updateMode == 0) {
        _newMode.flags |= defaults[1];
      } else if (CountBits(_updateMode) > 1) {
        throw new Exception("Only one value can be specified. Possible values are UpdateToNull, UpdateToEmpty and IgnoreInUpdate.");
      }
      // Insert mode
      int _insertMode = _newMode.GetInsertBits();
      if (_insertMode == 0) {
        _newMode.flags |= defaults[2];
      } else if (CountBits(_insertMode) > 1) {
        throw new Exception("Only one value can be specified. Possible values are InsertAsNull, InsertAsEmpty and IgnoreInInsert.");
      }
      return _newMode;
    }
    /// <summary>
    /// Counts the bits that are set.
    /// </summary>
    /// <param name="aFragment"></param>
    /// <returns></returns>
    private static int CountBits(int aFragment) {
      int count = 0;
      while (aFragment != 0) {
        count++;
        // Clearing the lowest set bit on each pass means the loop runs once per set bit. For
        // example, 0x300 takes two passes.
        aFragment &= (aFragment - 1);
      }
      return count;
    }
    /// <summary>
    /// Internal parser utility.
    /// </summary>
    /// <param name="aMode"></param>
    public void Parse(string aMode) {
      string[] split = Utility.SplitTrimmedBy(aMode, true, ",");
      foreach (string i in split) {
        AddMode(i);
      }
    }
    /// <summary>
    /// Internal string lookup workhorse.
    /// </summary>
    /// <param name="aMode"></param>
    private void AddMode(string aMode) {
      // Mode names are matched without regard to case. An unknown name throws and stops the whole
      // parse.
      string _upper = aMode.ToUpper();
      if (!modeStringToValue.ContainsKey(_upper)) {
        throw new Exception("Unknown mode encountered: [" + aMode + "].");
      }
      flags = flags | modeStringToValue.Get(_upper);
    }
    /// <summary>
    /// Returns the read mode bits.
    /// </summary>
    /// <returns></returns>
    private int GetReadBits() {
      int _result = (flags >> 16) & 0xff;
      return _result;
    }
    /// <summary>
    /// Returns the update mode bits.
    /// </summary>
    /// <returns></returns>
    private int GetUpdateBits() {
      int _result = (flags >> 8) & 0xff;
      return _result;
    }
    /// <summary>
    /// Returns the insert mode bits.
    /// </summary>
    /// <returns></returns>
    private int GetInsertBits() {
      int _result = flags & 0xff;
      return _result;
    }
    /// <summary>
    /// Internal getter for read modes.
    /// </summary>
    /// <returns></returns>
    public string GetReadMode() {
      // The masked value must be exactly one known flag. Otherwise the lookup finds no name.
      string _result = modeValueToString.Get(flags & 0xff0000);
      return _result;
    }
    /// <summary>
    /// Internal getter for update modes.
    /// </summary>
    /// <returns></returns>
    public string GetUpdateMode() {
      string _result = modeValueToString.Get(flags & 0xff00);
      return _result;
    }
    /// <summary>
    /// Internal getter for insert modes.
    /// </summary>
    /// <returns></returns>
    public string GetInsertMode() {
      string _result = modeValueToString.Get(flags & 0xff);
      return _result;
    }
  }
}
