/*
 * Provides an abstract handler base whose callbacks each have an empty virtual body, so a subclass
 * overrides only the notifications it cares about and every other call simply returns. Since the
 * class implements ISchemaValidationSink, instances can be passed wherever that interface is
 * expected.
 */
using MelmeTro;
using System.Security;
using System.Web;
using System.Data.Common;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Management;
using QuadeRix;
using System.ComponentModel.Design;

namespace QuadeRix {
	internal abstract class BusHandlerBase : ISchemaValidationSink {

		public virtual void OnRecordUpdated(string name, int index, string value) {

		}

		public virtual void OnRetryCountChanged(int count) {

		}

		public virtual void OnErrorReceived(int code, string message) {

		}

		public virtual void OnKeyValueChanged(string key, string value) {

		}

		public virtual void OnRowChanged(int row, string name, int column) {

		}

		public virtual void OnMessageReceived(int code, string message) {

		}

		public virtual void OnBinaryDataReceived(byte[] data, string name, string contentType, string encoding, bool[] flags) {

		}

		public virtual void OnStatusTextReceived(string text) {

		}

		public virtual void OnCodeReceived(int code) {

		}

		/// <summary>
		/// The base version ignores all five arguments; any meaning for offset, length and last
		/// comes only from an override.
		/// </summary>
		public virtual void OnPacketReceived(int id, long offset, int length, byte[] data, bool last) {

		}
	}
}
