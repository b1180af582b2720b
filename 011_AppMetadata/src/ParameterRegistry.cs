using System;

using MelmeTro;

namespace App.Metadata {
  /// <summary>
  /// Holds definitions, looked up by name without regard to case.
  /// </summary>
  class ParameterRegistry {
    /// <summary>
    /// Definitions by lowercase name.
    /// </summary>
    ItemMap<string, ConfigReader> xsd = new ItemMap<string, ConfigReader>();
    /// <summary>
    /// Constructor.
    /// </summary>
    public ParameterRegistry() {}
    /// <summary>
    /// Adds a definition read from the given text.
    /// </summary>
    /// <param name="msg">The definition text.</param>
    public void Add(string msg) {
      ConfigReader aRecord = new ConfigReader(msg);
      // A later definition with the same name, in any case, replaces the earlier one.
      xsd.Put(aRecord.GetName().ToLower(), aRecord);
    }
    /// <summary>
    /// Determines whether the named definition is nullable.
    /// </summary>
    /// <param name="alias">Name of the definition.</param>
    /// <returns>Yea or nay.</returns>
    public bool IsNullable(string alias) {
      ConfigReader aRecord = xsd.Get(alias.ToLower());
      if (aRecord != null) {
        return aRecord.IsNullable();
      }
      // An unknown name counts as not nullable.
      return false;
    }
    /// <summary>
    /// Returns the length of the named definition.
    /// </summary>
    /// <param name="alias">Name of the definition.</param>
    /// <returns>The length, or -1 if there is no such definition.</returns>
    public int GetLength(string alias) {
      ConfigReader aRecord = xsd.Get(alias.ToLower());
      if (aRecord != null) {
        return aRecord.GetLength();
      }
      return -1;
    }
    /// <summary>
    /// Returns the value of the named definition.
    /// </summary>
    /// <param name="alias">Name of the definition.</param>
    /// <returns>The value, or an empty string if there is no such definition.</returns>
    public string GetValue(string alias) {
      ConfigReader aRecord = xsd.Get(alias.ToLower());
      if (aRecord != null) {
        return aRecord.GetValue();
      }
      return "";
    }
  }
}
