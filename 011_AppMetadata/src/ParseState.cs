/*
 * Holds parse progress as fields: ItemIndex starts at -1, the error fields, Link and Guid at null,
 * and every flag at false.
 */
namespace App.Metadata
{
	using System;
	using MelmeTro;
	using System.Runtime.InteropServices;

	internal sealed class ParseState
	{
		internal int ItemIndex = -1;
		internal string ErrorCode = null;
		internal string ErrorMessage = null;
		internal bool IsFinished = false;
		internal string Link = null;
		internal string Guid = null;
		internal bool IsEnabled = false;
		internal bool IsValid = false;

		public ParseState()
		{
		}
	}
}
