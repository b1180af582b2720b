/*
 * Implements IJobScheduler over an INI-style settings file by interpreting a small subset of SQL
 * against it. Pause loads the file, or starts an empty IniFile if the file is missing, and Resume
 * discards it. Every statement in between is parsed by SqlStatement and dispatched to Select,
 * Insert, Update or Delete. Sections hold the rows, keys name them, and the remaining column
 * values are stored together in one '|'-joined string. An optional SyncLock wraps file reads and
 * writes in read and write locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using MelmeTro;
using System.Collections;

namespace QuadeRix
{
	internal sealed class FileStorage : IJobScheduler
	{
		private IniFile settings;

		private string filePath;

		private MelmeTro.FeedOps.Common.ConnectionHolder lockHolder;

		/// <summary>
		/// a_0 is the settings file path; a null a_1 turns every lock helper into a no-op.
		/// </summary>
		public FileStorage(string a_0, SyncLock a_1)
		{
			lockHolder = new MelmeTro.FeedOps.Common.ConnectionHolder();
			this.settings = null;
			filePath = null;
			this.lockHolder.Connection = null;
			filePath = a_0;
			this.lockHolder.Connection = a_1;
		}
		
		/// <summary>
		/// Returns the file's last-modified value, or -1 when the file does not exist.
		/// </summary>
		public long GetTimeout()
		{
			long result;
			if (FileUtils.FileExists(filePath))
			{
				result = new FileInfoWrapper(filePath).GetLastModified();
			}
			else
			{
				result = -1L;
			}
			return result;
		}
		
		public void Pause()
		{
			if (this.settings == null)
			{
				if (FileUtils.IsNullOrEmpty(filePath))
				{
					throw new MelmeTro.RSBException("FileStorage", "FilePath must not be empty.");
				}
				// A missing file yields an empty in-memory IniFile, and the file is written only
				// by a later save.
				if (!FileUtils.FileExists(filePath))
				{
					FileUtils.EnsureDirectory(FileUtils.NormalizePath(filePath));
					this.settings = new IniFile();
				}
				else
				{
					try
					{
						// The read lock covers only the load.
						this.EnterRead();
						this.settings = IniFile.Load(filePath);
					}
					finally
					{
						this.ExitRead();
					}
				}
			}
		}
		
		public void Resume()
		{
			// Each modifying path saves the file before returning, so dropping the in-memory copy
			// discards no changes. Later statements throw "FileStorage is not opened." until Pause
			// runs again.
			this.settings = null;
		}
		
		public void ScheduleTask(string a_0, ListWrapper<ScriptParameter> a_1)
		{
			this.Execute(a_0, a_1);
		}
		
		public DataResult ScheduleJob(string a_0, ListWrapper<ScriptParameter> a_1)
		{
			// Only a SELECT yields a result; every other statement makes this return null.
			object obj = this.Execute(a_0, a_1);
			object result = obj as DataResult;
			return (DataResult)result;
		}
		
		private DataResult Execute(string a_0, ListWrapper<ScriptParameter> a_1)
		{
			if (this.settings == null)
			{
				throw new MelmeTro.RSBException("FileStorage", "FileStorage is not opened.");
			}
			try
			{
				// Only SELECT, INSERT, UPDATE and DELETE are accepted. Any other statement, and
				// any exception from the handlers, is rethrown with the statement text in the
				// message.
				object obj = SqlStatement.ParseText(a_0);
				object u = (obj as SqlStatement).Source;
				if (u as SelectQuery != null)
				{
					DataResult result = this.Select(u as SelectQuery);
					return (DataResult)result;
				}
				if (u as PlainInsertStatement != null)
				{
					this.Insert(u as PlainInsertStatement, a_1);
				}
				else if (u as UpdateStatement != null)
				{
					this.Update(u as UpdateStatement, a_1);
				}
				else
				{
					if (!(u as DeleteStatement != null))
					{
						throw new MelmeTro.RSBException("FileStorage", "Unsupport operation.");
					}
					this.Delete(u as DeleteStatement, a_1);
				}
			}
			catch (Exception ex)
			{
				Exception value = ex;
				throw new MelmeTro.RSBException("FileStorage", "Execute file storage failed: " + a_0 + ".", value);
			}
			object result2 = null;
			return (DataResult)result2;
		}
		
		private DataResult Select(SelectQuery a_0)
		{
			// The WHERE clause must be a single binary condition, and its right-hand token is used
			// as the section name. Without it, or with an empty token, null is returned instead of
			// an empty result.
			object obj = (object)(a_0 as SelectQuery).where as BinaryCondition2;
			if (obj == null || FileUtils.IsNullOrEmpty((obj as BinaryCondition2).rightToken.Text))
			{
				object noResult = null;
				return (DataResult)noResult;
			}
			object obj2 = FileStorage.GetColumnNames(a_0);
			object obj3 = new InsertionSortList();
			object prop = (obj as BinaryCondition2).rightToken.Text;
			// Each key in the section becomes one row: the first selected column receives the key,
			// and the stored value is split on '|' to fill the second and later columns in order.
			object obj4 = this.settings.GetValues(prop as string);
			if (obj4 is TypedList<string> && ((TypedList<string>)obj4).CountItems() > 0)
			{
				try
				{
					this.EnterRead();
					object obj5 = MySqlKeys.GetItemEnumerator<ArrayList>((TypedList<string>)obj4, 686, 766);
					try
					{
						while (((IEnumerator)obj5).MoveNext())
						{
							object obj6 = (string)((IEnumerator)obj5).Current;
							if (FileUtils.IsNullOrEmpty(obj6 as string))
							{
								continue;
							}
							object obj7 = new TypedTable<string, object>();
							((TypedTable<string, object>)obj7).Put(FileUtils.ToLowerCase(((string[])obj2)[0]), obj6 as string);
							object obj8 = this.settings.GetValue(prop as string, obj6 as string);
							// The final SplitByChar flag is false only for the "Connections"
							// section. Example: for columns (name, a, b), key k with value "x|y"
							// gives {name: k, a: x, b: y}, while value "x" leaves b null because i
							// exceeds the split length.
							object obj9 = FileUtils.SplitByChar(obj8 as string, false, '|', !TextHelper2.Matches<string, string>(prop as string, "Connections", 532, 547));
							for (int i = 1; i < ((string[])obj2).Length; i++)
							{
								object obj10 = null;
								if ((string[])obj9 != null && i <= (obj9 as string[]).Length)
								{
									obj10 = ((string[])obj9)[i - 1];
								}
								((TypedTable<string, object>)obj7).Put(FileUtils.ToLowerCase(((string[])obj2)[i]), obj10);
							}
							SessionHandler.CollectState<ArrayList, object>(obj3 as InsertionSortList, obj7 as TypedTable<string, object>, 385, 484);
						}
					}
					finally
					{
						object obj11 = (object)((obj5 as IEnumerator) as IDisposable);
						if (obj11 as IDisposable != null)
						{
							(obj11 as IDisposable).Dispose();
						}
					}
				}
				finally
				{
					this.ExitRead();
				}
			}
			// The collected rows are returned through a RowReader that carries the selected column
			// names.
			object result = new RowReader((string[])obj2, (InsertionSortList)obj3);
			return (DataResult)result;
		}
		
		private void Insert(PlainInsertStatement a_0, ListWrapper<ScriptParameter> a_1)
		{
			object obj = new TypedList<string>();
			// TryGetSectionValues fills the list as [section, key, value]. With no "section"
			// column or no parameters, the insert does nothing and reports no error.
			if (FileStorage.TryGetSectionValues(a_0.columns, a_1, obj as TypedList<string>))
			{
				try
				{
					this.EnterWrite();
					// Inserting a key that already exists in the section throws instead of
					// overwriting it.
					if (this.settings.HasKey((obj as TypedList<string>).PeekAt(0), ((TypedList<string>)obj).PeekAt(1)))
					{
						throw new MelmeTro.RSBException("Insert", (obj as TypedList<string>).PeekAt(1) + "already exists");
					}
					this.settings.SetValue((obj as TypedList<string>).PeekAt(0), (obj as TypedList<string>).PeekAt(1), ((TypedList<string>)obj).PeekAt(2));
					this.settings.Save(filePath);
				}
				finally
				{
					this.ExitWrite();
				}
			}
		}
		
		private void Update(UpdateStatement a_0, ListWrapper<ScriptParameter> a_1)
		{
			object obj = new TypedList<string>();
			if (FileStorage.TryGetSectionValues(a_0.columns, a_1, (TypedList<string>)obj))
			{
				try
				{
					this.EnterWrite();
					// Unlike Insert, Update calls SetValue without first checking whether the key
					// exists.
					this.settings.SetValue(((TypedList<string>)obj).PeekAt(0), ((TypedList<string>)obj).PeekAt(1), ((TypedList<string>)obj).PeekAt(2));
					this.settings.Save(filePath);
				}
				finally
				{
					this.ExitWrite();
				}
			}
		}
		
		private void Delete(DeleteStatement a_0, ListWrapper<ScriptParameter> a_1)
		{
			object obj = a_0.where;
			try
			{
				this.EnterWrite();
				// The write lock is held for the whole recursive walk of the condition.
				this.DeleteMatching((Condition)obj, a_1);
			}
			finally
			{
				this.ExitWrite();
			}
		}
		
		private void DeleteMatching(Condition a_0, ListWrapper<ScriptParameter> a_1)
		{
			// A compound condition is walked left side first, then right side; only the leaf
			// conditions below act on the settings.
			if ((object)a_0 as BinaryCondition != null)
			{
				object obj = (object)a_0 as BinaryCondition;
				this.DeleteMatching((obj as BinaryCondition).Left, a_1);
				this.DeleteMatching((obj as BinaryCondition).Right, a_1);
				return;
			}
			// The key is always taken from the first parameter, whatever the leaf condition is.
			object obj2 = EdiHelpers.FormatAsString<object>(a_1.GetAt(0).Value, 'Ϸ', 945);
			object obj3 = (object)a_0 as BinaryCondition2;
			object obj4 = (obj3 as BinaryCondition2).rightToken.Text;
			object obj5 = (obj3 as BinaryCondition2).leftToken.Text;
			// Only a leaf whose left token is "section" acts, and its right token names the
			// section. The entry is changed with the two-argument SetValue and saved only when the
			// key exists there.
			if (!FileUtils.IsNullOrEmpty(obj5 as string) && TextHelper2.Matches<string, string>(obj5 as string, "section", 879, 856))
			{
				if (this.settings.HasKey(obj4 as string, obj2 as string))
				{
					this.settings.SetValue(obj4 as string, (string)obj2);
					this.settings.Save(filePath);
				}
			}
		}
		
		private void EnterRead()
		{
			// This helper and the three below it do nothing when no SyncLock was supplied.
			if (this.lockHolder.Connection != null)
			{
				this.lockHolder.Connection.AcquireReadLock();
			}
		}
		
		private void ExitRead()
		{
			if (this.lockHolder.Connection != null)
			{
				this.lockHolder.Connection.ReleaseReadLock();
			}
		}
		
		private void EnterWrite()
		{
			if (this.lockHolder.Connection != null)
			{
				this.lockHolder.Connection.AcquireWriteLock();
			}
		}
		
		private void ExitWrite()
		{
			if (this.lockHolder.Connection != null)
			{
				this.lockHolder.Connection.ReleaseWriteLock();
			}
		}
		
		/// <summary>
		/// Finds the column aliased "section" and uses its Transport as the section name, returning
		/// false if no such column exists. It then appends the section, the last parameter as the
		/// key, and the earlier parameters joined with '|' as the value, which matches the
		/// [section, key, value] order Insert and Update read. Example: parameters (a, b, k) give
		/// key k and value "a|b". A null parameter list returns false after the section has already
		/// been added.
		/// </summary>
		private static bool TryGetSectionValues(ListWrapper<BusConnection9> a_0, ListWrapper<ScriptParameter> a_1, TypedList<string> a_2)
		{
			object obj = null;
			ListWrapperEnumerator<BusConnection9> enumerator = a_0.GetTypedEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					object fieldType = enumerator.Current;
					if (fieldType as BusConnection9 != null)
					{
						object alias = (fieldType as BusConnection9).Alias;
						if (alias as string != null && TextHelper2.Matches<string, string>(alias as string, "section", 41, 30))
						{
							object obj3 = EdiHelpers.FormatAsString<object>((fieldType as BusConnection9).Transport, 'Ʈ', 488);
							obj = (object)(obj3 as string);
							break;
						}
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					((IDisposable)enumerator).Dispose();
				}
			}
			bool result;
			if ((String)obj == null)
			{
				result = false;
			}
			else
			{
				SessionHandler.CollectState<ArrayList, object>(a_2, obj as string, 519, 610);
				string obj4 = null;
				string obj5 = null;
				if (a_1 != null && a_1.GetItemCount() >= 0)
				{
					obj4 = EdiHelpers.FormatAsString<object>(a_1.GetAt(a_1.GetItemCount() - 1).Value, '\n', 76);
					object[] array = new string[a_1.GetItemCount() - 1];
					for (int i = 0; i < a_1.GetItemCount() - 1; i++)
					{
						array[i] = EdiHelpers.FormatAsString<object>(a_1.GetAt(i).Value, '\u0095', 211);
					}
					// A single remaining parameter is stored as is, without a separator.
					obj5 = (array as string[]).Length > 1 ? FileUtils.JoinWithSeparator("|", array as string[], true) : (array as string[])[0];
				}
				object enumerable = obj4 as string;
				if (enumerable == null || obj5 as string == null)
				{
					result = false;
				}
				else
				{
					a_2.Add((enumerable as string));
					a_2.Add((obj5 as string));
					result = true;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Each column name comes from its Path when that is set, and otherwise from its Alias.
		/// Function columns and "*" are rejected, so Select needs explicit column names with the
		/// key column first.
		/// </summary>
		private static string[] GetColumnNames(SelectQuery2 p0)
		{
			object obj = new string[p0.columns.GetItemCount()];
			for (int i = 0; i < p0.columns.GetItemCount(); i++)
			{
				object obj2 = p0.columns.GetAt(i);
				if (obj2 as SqlFunction != null)
				{
					throw new MelmeTro.RSBException("FileStorage", "The formula column is not supported");
				}
				if (TextHelper2.Matches<string, string>((obj2 as BusConnection9).Alias, "*", 76, 123))
				{
					throw new MelmeTro.RSBException("FileStorage", "The * criteria is not supported");
				}
				if (!FileUtils.IsNullOrEmpty((obj2 as BusConnection9).Path))
				{
					(obj as string[])[i] = (obj2 as BusConnection9).Path;
				}
				else
				{
					(obj as string[])[i] = (obj2 as BusConnection9).Alias;
				}
			}
			object result = (string[])obj;
			return (string[])result;
		}
	}
}
