/*
 * Adapter whose hooks do nothing except MarkReady and CheckPending. MarkReady raises a flag while
 * Paused. CheckPending reports through an output array whether a file name counts as pending,
 * based on the file in Directory or a static list of recent paths. The list and its locker are
 * static, so every instance shares them.
 */
namespace AS2Connector34y
{
	internal sealed class OutboundAdapter : IAdapter, IConnector
	{
		public void ReportProgress(int a, string b)
		{
		}

		public void ReportSuccess(string a, string b)
		{
		}

		public void ReportFailure(string a, string b)
		{
		}

		public void ReportRetry(int a, string b)
		{
		}

		public void ClearRetries(int a)
		{
		}

		public void NotifyStart(int a, string b)
		{
		}

		public void NotifyEnd(string a, string b)
		{
		}

		/// <summary>
		/// The result goes out through i[0], which is set true only when Paused and otherwise left
		/// untouched, so the caller must initialise it.
		/// </summary>
		public void MarkReady(byte[] a, string b, string e, string h, bool[] i)
		{
			bool flag = !this.Paused;
			if (!flag)
			{
				i[0] = true;
			}
		}

		public void Reset(string a)
		{
		}

		public void Initialize(string a, string b, string e, string h, string i, bool k)
		{
		}

		/// <summary>
		/// e[0] is reset to false, then set true when the V and O checks find the file in
		/// Directory, or when a live list entry matches.
		/// </summary>
		public void CheckPending(string a, string b, bool[] e)
		{
			e[0] = false;
			bool flag = FileHelper.RY(this.Directory);
			if (!flag)
			{
				bool flag2 = !FileHelper.V(FileHelper.L(this.Directory, a)) || FileHelper.O(FileHelper.L(this.Directory, a)) <= 0L;
				if (!flag2)
				{
					e[0] = true;
					return;
				}
				try
				{
					OutboundAdapter.locker.V();
					for (int i = 0; i < OutboundAdapter.entries.GetSize(); i++)
					{
						LockEntry entry = (LockEntry)OutboundAdapter.entries.ReadElement(i);
						// An entry is removed when e(...) against its Clock gives 1 or more. i is
						// stepped back so the element shifted into slot i is still checked.
						bool flag3 = TaskDocument.D().e(entry.Clock, 0) < 1L;
						if (!flag3)
						{
							OutboundAdapter.entries.RemoveAtIndex(i);
							i--;
						}
						else
						{
							// The path match ignores case, and a match returns without adding a
							// new entry.
							bool flag4 = StringUtil.EqualsIgnoreCase(a, entry.Path);
							if (flag4)
							{
								e[0] = true;
								return;
							}
						}
					}
				}
				catch (TaskException)
				{
				}
				finally
				{
					OutboundAdapter.locker.W();
				}
			}
			// Also reached when Directory passes the RY check or a TaskException stops the scan.
			// The path is appended even if an equal path is already listed.
			LockEntry entry2 = new LockEntry();
			entry2.Path = a;
			entry2.Clock = TaskDocument.D();
			try
			{
				OutboundAdapter.locker.C();
				OutboundAdapter.entries.Add(entry2);
			}
			finally
			{
				OutboundAdapter.locker.s();
			}
		}

		public void Log(string a, string b, string e)
		{
		}

		public void Archive(string a, string b)
		{
		}

		public void Cancel(int a)
		{
		}

		public void Schedule(int a, long b, int e, byte[] h)
		{
		}

		/// <summary>
		/// Static, so entries persist across calls and are shared by all adapter instances.
		/// </summary>
		private static RecordList entries = new RecordList();

		private static CharClassifier locker = new CharClassifier();

		public bool Paused;

		public string Directory;
	}
}
