using System;

namespace FormulaEngine
{
	/// <summary> A path across our VFS.
	/// 
	/// </summary>
	internal sealed class PathEntry
	{
		/// <summary>
		/// Path relative to Prefix; FullPath joins the two with a slash when Prefix does not
		/// already end in one.
		/// </summary>
		public System.String Path;
		
		public System.String Alias;
		
		/// <summary> The root to this virtual path, if any. </summary>
		public System.String Prefix;
		
		/// <summary> The original path </summary>
		public System.String Label;
		
		/// <summary> Uninitialized virtual path.
		/// </summary>
		public PathEntry() 
		{
			// Every field starts as an empty string rather than null, so FullPath and Matches can
			// read Length and compare without null checks.
			Path = Alias = Prefix = "";
			Label = "";
		}
		
		/// <summary> A path relative to the local path.
		/// 
		/// </summary>
		public PathEntry(System.String path)
		{
			this.Path = path;
			this.Alias = this.Prefix = "";
			Label = path;
		}

		/// <summary> This is the same as above.  It is an alternative way of specifying a Path.
		/// 
		/// </summary>
		public PathEntry(System.String alias, System.String path, System.String prefix, System.String label)
		{
			this.Path = path;
			this.Alias = alias;
			this.Prefix = prefix;
			this.Label = label;
		}

		/// <summary> Returns the absolute path.
		/// </summary>
		public System.String FullPath()
		{
			System.String fullPath = this.Path;
			// Example: Prefix "root" and Path "a/b" give "root/a/b"; with Prefix "root/" no extra
			// slash is added; an empty Prefix leaves Path unchanged.
			if (this.Prefix.Length > 0 && !this.Prefix.EndsWith("/")) fullPath = "/" + fullPath;
			fullPath = this.Prefix + fullPath;
			return fullPath;
		}
		
		/// <summary> Returns whether the argument is the name of this path.
		/// 
		/// </summary>
		/// <param name="name">The path to test for being the same as this path.
		/// </param>
		public bool Matches(System.String name)
		{
			// A name matches if it equals, ignoring case, the label, the bare path or the joined
			// full path.
			bool b = EncodingHelpers.EqualsIgnoreCase(Label, name) || EncodingHelpers.EqualsIgnoreCase(this.Path, name) || EncodingHelpers.EqualsIgnoreCase(name, this.FullPath());
			return b;
		}
	}
}
