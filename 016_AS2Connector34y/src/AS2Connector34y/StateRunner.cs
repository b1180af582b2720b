/*
 * Holds one deferred notifier call. The Fail, Schedule, Prepare, Start and Complete methods each
 * store an action code and its arguments, and Run later makes that call on the ErrorNotifier given
 * at construction. Run brackets the call with DsaReaderKey.DisposeLocked and
 * CipherUtilities.ReleaseMonitor on the notifier's SyncRoot. IsIdle reports whether no action is
 * waiting.
 */
namespace AS2Connector34y;

using System;
using System.Runtime.InteropServices;

internal sealed class StateRunner
{
	private object syncRoot;

	/// <summary>
	/// 0 means nothing is pending; the setters store 2, 3, 4, 5, 7 or 8. A later setter replaces an
	/// action that Run has not yet performed.
	/// </summary>
	private int pendingAction;

	private string sendTarget;

	private object callState;

	private string dataLabel;

	private bool[] dataFlags;

	private BeginOperation.EdiSessionState call = new BeginOperation.EdiSessionState();

	internal StateRunner(ErrorNotifier notifier)
	{
		this.call.w = notifier;
		this.syncRoot = notifier.SyncRoot;
	}

	internal void FailWith(ConnectorException2 error)
	{
		this.pendingAction = 4;
		this.call.A = error;
	}

	internal void ScheduleSend(string target, ConnectorException2 error)
	{
		this.pendingAction = 7;
		this.sendTarget = target;
		this.call.A = error;
	}

	internal void ScheduleReceive(ConnectorException2 error)
	{
		this.pendingAction = 5;
		StateRunner runner = this;
		object value = error;
		runner.call.A = value as ConnectorException2;
	}

	internal void PrepareData(byte[] data, string label, string header, string text, bool[] flags)
	{
		this.pendingAction = 3;
		StateRunner dataOwner = this;
		object dataValue = data;
		dataOwner.call.f = dataValue as byte[];
		this.dataLabel = label;
		StateRunner headerOwner = this;
		object headerValue = header;
		headerOwner.call.H = headerValue as string;
		StateRunner textOwner = this;
		System.ICloneable textValue = text;
		textOwner.call.t = textValue as string;
		this.dataFlags = flags;
	}

	internal void StartPlain(string text)
	{
		this.pendingAction = 2;
		StateRunner textOwner = this;
		System.Collections.IEnumerable textValue = text;
		textOwner.call.t = (string)textValue;
	}

	internal void CompleteWith(ConnectorException2 error)
	{
		this.pendingAction = 8;
		StateRunner runner = this;
		System.Exception value = error;
		runner.call.A = value as ConnectorException2;
		// Completing also clears the stored call state.
		this.callState = null;
		StateRunner stateOwner = this;
		object emptyState = null;
		stateOwner.call.j = emptyState;
	}

	internal void Run()
	{
		DsaReaderKey.DisposeLocked<object>(this.syncRoot, 705, 665);
		try
		{
			int action = this.pendingAction;
			// The code is cleared before the call, so a callback that schedules a new action is
			// not wiped out afterwards, and IsIdle is already true during the call.
			this.pendingAction = 0;
			switch (action)
			{
			case 2:
				this.call.w.wU(this.call.t);
				break;
			case 3:
				this.call.w.D(this.call.f, this.dataLabel, this.call.H, this.call.t, this.dataFlags);
				break;
			case 4:
				this.call.w.wL(this.call.A);
				break;
			case 5:
				this.call.w.wh(this.call.A);
				break;
			case 6:
				this.call.w.J(this.call.A, this.callState, this.call.j);
				break;
			case 7:
				this.call.w.f(this.sendTarget, this.call.A);
				break;
			case 8:
				this.call.w.wI(this.call.A);
				break;
			}
			NetworkHelper.CloseObject(this.syncRoot);
		}
		finally
		{
			// Runs in finally so the release happens even if the notifier call throws.
			CipherUtilities.ReleaseMonitor<object>(this.syncRoot, '\u00B3', 200);
		}
	}

	internal bool IsIdle()
	{
		bool result = this.pendingAction == 0;
		return result;
	}

	/// <summary>
	/// Serializes the end point only when check XOR key equals 6, for example key 65 with check 71;
	/// otherwise returns null.
	/// </summary>
	internal static System.Net.SocketAddress SerializeAddress<T0>(T0 endPoint, char key, char check) where T0 : System.Net.EndPoint
	{
		if ((check ^ key) - 6 == 0)
		{
			return endPoint.Serialize();
		}
		return null;
	}

	internal sealed class Slot
	{
		internal char Symbol = '\0';

		internal int Count;
	}

	[StructLayout(LayoutKind.Auto)]
	internal struct PendingCall
	{
		internal SyntaxCharacters Sender;

		internal HeaderEntry Receiver;
	}
}
