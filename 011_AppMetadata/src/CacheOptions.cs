/*
 * Holds cache settings as public fields with no behaviour: Index starts at -1, Timeout at 60 and
 * every string field at null.
 */
namespace App.Metadata
{
	using System;
	using MelmeTro;

	internal sealed class CacheOptions
	{
		public int Index = -1;
		public string Label = null;
		public string Location = null;
		public string Scope = null;
		public string Kind = null;
		public string Owner = null;
		public string Tag = null;
		public int Timeout = 60;

		public CacheOptions()
		{
		}
	}
}
