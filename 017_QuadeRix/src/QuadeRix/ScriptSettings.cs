/*
 * Holds the tag names and setting keys used by script ports, plus a helper that stores a value in
 * a Hashtable.
 */
using System.Collections;

namespace QuadeRix
{
  public class ScriptSettings
  { 
		public const string ScriptTag = "Script";
		public const string TemplateTag = "Template";

    // additional field names
    public const string AutomationSendKey = "automationsend";
    /// <summary>
    /// ScriptPort reads these keys with GetValue, and all four appear in its DisplayNames table.
    /// </summary>
    public const string AutomationReceiveKey = "automationreceive";
    public const string LastReceiveKey = "lastreceivetimestamp";
    public const string ReceiveIntervalKey = "receiveinterval";
		public const string TemplateFileKey = "templatefile";

    // helper functions
    internal static void StoreSetting<T0, T1, T2>(T2 table, T1 key, T0 value, char tag, int seed)
      where T2 : Hashtable
    {
			// The Hashtable indexer adds the key or replaces any value already stored under it.
			table[key] = value;
    }
	}
}
