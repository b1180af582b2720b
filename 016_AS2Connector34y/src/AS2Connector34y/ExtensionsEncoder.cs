namespace AS2Connector34y
{
	internal sealed class ExtensionsEncoder : ExtensionBase
	{
	}
}
