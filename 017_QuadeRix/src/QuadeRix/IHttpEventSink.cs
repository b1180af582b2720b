namespace QuadeRix
{
	/// <summary>
	/// The event sink of the HTTP components (ISoapClientEngine.Handler): the owner a component
	/// is made with, when it takes the events (SignedQueryRequest).
	/// </summary>
	internal interface IHttpEventSink
	{
	}
}
