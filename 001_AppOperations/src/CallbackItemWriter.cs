using MelmeTro;

// This passes each item to a callback.
namespace App.Operations
{
	/// <summary>
	/// Passes each feed item to a callback; with a null callback the items are dropped.
	/// </summary>
	internal sealed class CallbackItemWriter : IFeedWriter
	{
		// Data Members.
		private RSBCallback callback = null;

		// Constructor.
		public CallbackItemWriter(RSBCallback callback)
		{
			this.callback = callback;
		}

		public void WriteItem(RequestContext context, InfoElement item) 
		{
			if (this.callback != null)
			{
				ContextItem contextItem = new ContextItem(item);
				contextItem.sK(true);
				this.callback.FireItem(contextItem);	
			}
		}
	}
}
