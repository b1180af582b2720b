/*
 * Holds one loaded script file's channel metadata and its operation nodes.
 */
using MelmeTro;
namespace App.Operations
{
	internal sealed class ParsedFeed
	{
		public ChannelInfo Channel = new ChannelInfo();
		public ObjectList Items = new ObjectList();
	}
}
