using System;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Holds the entry that InfoConsts reads its hidden texts through.
	/// </summary>
	public class dayofweek
	{
		// The text behind id is hidden in the shipped program and is not decoded here.
		internal static string Ⴍ(int id)
		{
			throw new NotSupportedException("Hidden string " + id + " is not decoded.");
		}
	}
}
