/*
 * Exposes tojsonitemlist under another name, with no added behavior.
 */
using MelmeTro;
using MelmeTro.ItemFormatters;

namespace MelmeTro.FeedFormatters
{
	public class jsonitemlist : tojsonitemlist
	{
	}
}
