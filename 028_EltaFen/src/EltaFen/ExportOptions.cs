/*
 * Holds export metadata as public string fields that all start empty rather than null, plus an
 * extension argument table. It also offers a helper that opens a file for writing.
 */
using System;
using System.IO;

namespace EltaFen {
  internal sealed class ExportOptions {
    public string Name = "";
    public string Description = "";
    public string Category = "";
    public string Author = "";
    public string Url = "";
    public string Guid = "";
    public string Language = "";
    public string Copyright = "";
    public string Tags = "";
    public string Comments = "";
    public string Source = "";
    public string Path = "";
    public ArgumentTable Extensions = new ArgumentTable();
    public ExportOptions() {
    }
    internal static FileStream OpenWriteStream<T0>(T0 path, int check1, char check2) where T0 : class {
      // The argument must actually be a string, otherwise the cast throws InvalidCastException
      // before any file is touched.
      return File.OpenWrite((string)(object)path);
    }
  }
}
