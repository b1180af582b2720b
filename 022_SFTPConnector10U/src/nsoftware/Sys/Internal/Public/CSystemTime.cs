/*
 * Sets the machine clock from one DateTime through Visual Basic's DateAndTime properties,
 * assigning the time of day first and then the date.
 */
namespace nsoftware.Sys.Internal.Public
{
	using System;
	using Microsoft.VisualBasic;
	using Wintypes = nsoftware.WinSSL.Wintypes;

	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class CSystemTime
	{		
		public static void SetSystemTime(DateTime local)
		{
			Microsoft.VisualBasic.DateAndTime.TimeOfDay = local;
			Microsoft.VisualBasic.DateAndTime.Today = local;
		}
	}
}
