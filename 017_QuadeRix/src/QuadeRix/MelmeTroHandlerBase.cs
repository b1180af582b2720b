/*
 * Supplies empty virtual callbacks for responses, data batches, errors and warnings, so subclasses
 * override only those they need.
 */
namespace QuadeRix
{
	internal abstract class MelmeTroHandlerBase : IAuditLogWriter
	{
		protected MelmeTroHandlerBase()
		{
		}

		virtual public void HandleResponse(int code, string message)
		{
		}

		/// <summary>
		/// Does nothing by default, so its arguments are ignored unless overridden.
		/// </summary>
		virtual public void HandleDataBatch(byte[] data, string first, string second, string third, bool[] flags)
		{
		}

		virtual public void OnError(string message)
		{
		}

		virtual public void OnWarning(string message)
		{
		}
	}
}
