namespace AS2Connector34y
{
	internal sealed class SerialNumberEncoder : PrimitiveEncoderBase
	{
	}
}
