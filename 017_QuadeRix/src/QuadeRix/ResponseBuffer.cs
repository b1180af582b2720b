/*
 * Queues name/value pairs in two parallel lists, and Append marks the buffer pending. Flush
 * forwards each queued pair in order to the owner's HandleRedirect, then clears the lists. Whether
 * or not anything was queued, Flush releases the shared lock object through
 * NetworkHelper.ReleaseObject.
 */
#define EXP
using System.Net.Sockets;
using QuadeRix;
using MelmeTro;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design.Behavior;


namespace QuadeRix {
	internal sealed class ResponseBuffer {


		private OAuthConnection connection;
		private object lockObject;
		private ElementList names;
		private ElementList values;

		private const int StateIdle = 0;
		private const int StatePending = 1;


		private MacData.MacState state;


		internal ResponseBuffer(OAuthConnection owner, object lockObject) {
			state = new MacData.MacState();
			state.Count = StateIdle;
			connection = null;
			this.lockObject = null;
			this.connection = owner;
			this.lockObject = lockObject;
			names = new ElementList();
			values = new ElementList();
		}


		internal void Flush() {
			int prev;
			// The previous state is read before resetting to idle, so IsIdle already reports true
			// while the queued pairs are being forwarded.
			prev = state.Count;
			state.Count = StateIdle;

			// The loop body runs exactly once; only the pending case does any work.
			while (true) {
				switch (prev) {
					case StatePending:
					for (int i = 0; i < values.GetCount(); i++) {
						connection.HandleRedirect((string)names.GetItem(i), (string)values.GetItem(i));
					}
					values.Clear();
					names.Clear();
					break;
				}
				break;
			}

			NetworkHelper.ReleaseObject(lockObject);
		}

		internal bool IsIdle() {
			bool ret1 = state.Count == StateIdle;
			return ret1;
		}


		internal void Append(string name, string value) {
			// Names and values share one index, so each pair stays aligned for Flush.
			names.Add(name);
			values.Add(value);
			state.Count = StatePending;
		}
	};
}
