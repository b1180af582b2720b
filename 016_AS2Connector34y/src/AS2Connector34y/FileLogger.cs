/*
 * Writes log output to a file whose location comes from templates expanded against a LogContext.
 * PrepareLogFile must run first: it expands the directory template, creates the folder, then
 * reserves an unused file name under a process-wide lock and stores its base path in settings.f.
 * Until that path is non-empty, WriteText, WriteBytes and WriteBytesRange return without writing.
 * Write failures are rethrown as ConnectorException2 with code 701, and ReadBlock routes data to a
 * name joined with ".dat".
 */
using System;
using System.Threading;
using System.IO;
namespace AS2Connector34y
{
	internal sealed class FileLogger : IChunkReader
	{
		/// <summary>
		/// Static, so every FileLogger in the process serialises its probing for free file names.
		/// </summary>
		private static object lockObject = new object();

		private bool enabled;

		/// <summary>
		/// Its f field holds the reserved file's base path without the ".log" suffix; while it is
		/// empty, writes do nothing.
		/// </summary>
		private MelmeTro.As2connectorOps.AppLock.AppLockSettings settings;

		/// <summary>
		/// Supplies the text for the %Timestamp% field in ExpandTemplate.
		/// </summary>
		public static string DefaultPath()
		{
			object result = HttpDate.FormatNow("");
			return result as string;
		}

		public FileLogger()
		{
			settings = new MelmeTro.As2connectorOps.AppLock.AppLockSettings();
			object initial = "";
			settings.f = (string)initial;
			enabled = false;
		}

		public void ClearPath()
		{
			settings.f = "";
		}

		public bool HasPath()
		{
			bool isEmpty = ConnectorBase.AreEqual<string, string>(this.settings.f, "", 986, 'ϣ');
			bool result;
			if (isEmpty)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		public string GetPath()
		{
			return this.settings.f;
		}

		public void WriteText(string name, string text)
		{
			// No stored path means PrepareLogFile has not run or ClearPath was called, so the text
			// is dropped without error.
			bool isEmpty = ConnectorBase.AreEqual<string, string>(settings.f, "", 42, '\u0013');
			if (isEmpty)
			{
				return;
			}
			WriteBytes(name, CertificateCodec.EncodeDefault(text));
		}

		protected internal void WriteBytes(string name, byte[] data)
		{
			bool isEmpty = ConnectorBase.AreEqual<string, string>(settings.f, "", 738, '˛');
			if (!isEmpty)
			{
				// Null and zero-length arrays are ignored rather than opening the file.
				bool hasData = data != null;
				if (hasData)
				{
					bool notEmpty = data.Length != 0;
					if (notEmpty)
					{
						WriteBytesRange(name, data, 0, data.Length);
					}
				}
			}
		}

		protected internal void WriteBytesRange(string name, byte[] data, int offset, int count)
		{
			bool isEmpty = ConnectorBase.AreEqual<string, string>(settings.f, "", 636, 'Ʌ');
			if (!isEmpty)
			{
				// An offset at or past the end, or a count of zero or less, writes nothing.
				bool outOfRange = data == null || offset >= data.Length;
				if (!outOfRange)
				{
					bool hasCount = count > 0;
					if (hasCount)
					{
						// Clamps the count to the bytes left after offset; for a 10-byte array,
						// offset 8 and count 5 give a length of 2.
						int length = MelmeTro.As2connectorOps.CheckLicense.MinOf(data.Length - offset, count, '̐', 804);
						object writer = null;
						try
						{
							writer = new LocalFileWriter(ContextHelper.JoinStrings<string, string>(settings.f, name, '˒', 'ʛ'), true);
							(writer as LocalFileWriter).d(data, offset, length);
						}
						catch (Exception ex)
						{
							// The caught exception's message is kept in the text of the
							// ConnectorException2 that replaces it.
							object message = MessageDecryptor.n<string, string, string, string>("Unable to write log file ", settings.f, ": ", ConnectorException2.GetMessage(ex), 491, 'Ɔ');
							ConnectorException2 exception = new ConnectorException2(701, message as string);
							throw exception;
						}
						finally
						{
							// Runs after both success and failure; anything the writer's TX call
							// throws is discarded so it cannot replace the write's own result or
							// exception.
							bool opened = (writer as LocalFileWriter) != null;
							if (opened)
							{
								try
								{
									(writer as LocalFileWriter).TX();
								}
								catch (Exception)
								{
								}
							}
						}
					}
				}
			}
		}

		public void PrepareLogFile(LogContext context)
		{
			object directory = ExpandLogFileName(context);
			try
			{
				directory = new SafeFile(directory as string).FullName();
				// Makes sure the full path ends in the directory separator so the file name can be
				// joined straight onto it.
				bool endsWithSeparator = As2Message.EndsWithToken<string, string>(directory as string, RandomAccessFile.JoinStrings<object, object>("", SafeFile.DirectorySeparator(), '\u0092', 182), 706, 659);
				if (!endsWithSeparator)
				{
					directory = RandomAccessFile.JoinStrings<object, object>(directory as string, SafeFile.DirectorySeparator(), 'ʿ', 667);
				}
				SafeFile folder = new SafeFile(directory as string);
				folder.TryCreateDirectory();
			}
			catch (Exception ex)
			{
				// Any failure while resolving or creating the folder becomes a ConnectorException2
				// with code 701 that names the directory.
				object message = MessageDecryptor.n<string, string, string, string>("Cannot create log directory \"", directory as string, "\": ", ConnectorException2.GetMessage(ex), 700, 'ˑ');
				ConnectorException2 exception = new ConnectorException2(701, message as string);
				throw exception;
			}
			object fileName = context.GetLogNameTemplate();
			// A missing or empty name template falls back to a file named after the current
			// timestamp.
			bool hasTemplate = fileName is string && HashDeriveBytes.GetStringLength<string>(fileName as string, 'ȝ', 'Ȏ') > 0;
			bool noTemplate = !hasTemplate;
			if (noTemplate)
			{
				fileName = "%Timestamp%";
			}
			fileName = ContextHelper.JoinStrings<string, string>(directory as string, ExpandTemplate(context, fileName as string), '}', '4');
			// The lock covers the existence check and the creation together, so two loggers in
			// this process cannot both claim one name.
			Monitor.Enter(lockObject);
			try
			{
				object file = new SafeFile(ContextHelper.JoinStrings<string, string>(fileName as string, ".log", 'n', '\''));
				// A name counts as taken if the file exists or TryCreateNew fails.
				bool created = !(file as SafeFile).Exists() && (file as SafeFile).TryCreateNew();
				if (!created)
				{
					int number = 2;
					bool found = false;
					// Probes suffixes -2 to -2000; e.g. if base.log and base-2.log exist,
					// base-3.log is created and the stored base path becomes base-3.
					while (number <= 2000)
					{
						file = new SafeFile(BlobHolder.JoinStrings(new object[]
						{
							fileName as string,
							"-",
							number,
							".log"
						}, 641, 'ʑ'));
						created = !(file as SafeFile).Exists() && (file as SafeFile).TryCreateNew();
						if (created)
						{
							found = true;
							break;
						}
						number++;
					}
					if (!found)
					{
						// After every suffix up to 2000 has failed, the logger gives up with code
						// 701.
						object message = MatchReader.JoinOrReplace<string, string, string>("Cannot create log file in directory \"", directory as string, "\": access denied or too many duplicate logs detected.", 225, 161);
						ConnectorException2 exception = new ConnectorException2(701, message as string);
						throw exception;
					}
					fileName = XteaEncryptTransform.JoinValues<object, object, object>(fileName as string, "-", number, 181, 204);
				}
			}
			catch (IOException ex2)
			{
				string message = "Cannot create log file in directory \"" + (directory as string) + "\": " + ConnectorException2.GetMessage(ex2);
				ConnectorException2 exception = new ConnectorException2(701, message);
				throw exception;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			settings.f = (string)fileName;
		}

		private string ExpandLogFileName(LogContext context)
		{
			object expanded = ExpandTemplate(context, context.GetLogFile());
			context.SetAltLogFileName(expanded as string);
			return expanded as string;
		}

		private string ExpandTemplate(LogContext context, string template)
		{
			object result;
			// Templates that are null or shorter than two characters can hold no %field% and are
			// returned unchanged.
			bool hasFields = template != null && HashDeriveBytes.GetStringLength<string>(template, 'ƭ', 'ƾ') > 1;
			bool plain = !hasFields;
			if (plain)
			{
				result = template;
			}
			else
			{
				object output = new TextBuffer();
				object field = new TextBuffer();
				bool inField = false;
				char[] array = FlaggedEnvelope.ToCharBuffer<string>(template, 388, 'ǒ');
				int index = 0;
				while (index < array.Length)
				{
					char c = array[index];
					// Characters between a pair of '%' markers are collected as a field name and
					// replaced when the closing marker arrives.
					if (inField)
					{
						bool isMarker = c == '%';
						if (isMarker)
						{
							inField = false;
							object fieldName = (field as TextBuffer).ToText();
							(field as TextBuffer).EnsureCapacity(0);
							// Timestamp and Date are matched ignoring case; Date is written as
							// yyyy-MM-dd.
							bool isTimestamp = CertificateCodec.EqualsIgnoreCase(fieldName as string, "Timestamp");
							if (isTimestamp)
							{
								(output as TextBuffer).AppendText(DefaultPath());
							}
							else
							{
								bool isDate = CertificateCodec.EqualsIgnoreCase(fieldName as string, "Date");
								if (isDate)
								{
									(output as TextBuffer).AppendText(HttpDate.FormatNow("yyyy-MM-dd"));
								}
								else
								{
									// A date: prefix, tested after GetTaskCommand.TransformString,
									// passes the name after its first five characters to
									// HttpDate.FormatNow as the format.
									bool isDateFormat = FlaggedEnvelope.StartsWithText<string, string>(GetTaskCommand.TransformString<string>(fieldName as string, 'E', '|'), "date:", 483, 'Ɲ');
									if (isDateFormat)
									{
										IComparable<string> format = CertificateCodec.SkipChars(fieldName as string, 5);
										(output as TextBuffer).AppendText(HttpDate.FormatNow(format as string));
									}
									else
									{
										// Other names are offered to the context; if it cannot
										// supply one, '%name' is emitted and the closing '%'
										// reopens a field, so the text after it is read as the
										// next field name.
										bool appended = context.AppendHeaderField(output as TextBuffer, fieldName as string);
										if (!appended)
										{
											(output as TextBuffer).AppendText(RandomAccessFile.JoinStrings<object, object>('%', fieldName as string, 'Q', 117));
											inField = true;
										}
									}
								}
							}
						}
						else
						{
							(field as TextBuffer).AppendChar(c);
						}
					}
					else
					{
						bool isMarker = c == '%';
						if (isMarker)
						{
							inField = true;
						}
						else
						{
							(output as TextBuffer).AppendChar(c);
						}
					}
					index++;
				}
				// An unfinished field gets its opening '%' back, followed by whatever field text
				// is still buffered.
				if (inField)
				{
					(output as TextBuffer).AppendChar('%');
				}
				bool hasPending = (field as TextBuffer).Capacity() > 0;
				if (hasPending)
				{
					(output as TextBuffer).AppendText((field as TextBuffer).ToText());
				}
				IConvertible text = (output as TextBuffer).ToText();
				result = text;
			}
			return (string)result;
		}

		public void ReadBlock(string name, byte[] data, int offset, int count)
		{
			// The name passed on is ".dat" joined with the given name, which WriteBytesRange then
			// joins to the base path.
			WriteBytesRange(ContextHelper.JoinStrings<string, string>(".dat", name, 'Ɩ', 'ǟ'), data, offset, count);
		}

		public bool HasMore()
		{
			// Reports the flag set through SetEnabled, which starts false.
			return enabled;
		}

		public void SetEnabled(bool value)
		{
			enabled = value;
		}
	}
}
