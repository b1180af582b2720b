namespace QuadeRix
{
	/// <summary>
	/// Builds JSON text by appending tokens in call order; it tracks only whether a comma is due
	/// before the next token, not nesting or balance.
	/// </summary>
	internal sealed class JsonWriter
	{
		internal sealed class WriterState {
			internal object A;
			internal int B;
			internal long g, l;
			internal string H, N, u;
			internal PacketBuffer2 i;
			internal TlsSecurityContext K;
			internal byte[] koa, Q;
			internal bool p, T, w;
			internal IClientSession S;
			internal CacheManager Y;
		}
		private TextBuilder builder;
		private PdfDocument.PdfFlags hasValue;

		public JsonWriter()
		{
			hasValue = new PdfDocument.PdfFlags();
			hasValue.enabled = false;
			builder = new TextBuilder();
		}
		public JsonWriter StartObject()
		{
			// A comma is needed only when a sibling value was written just before, so the first
			// element of a container gets none.
			if (hasValue.enabled)
			{
				builder.Append(',');
			}

			builder.Append('{');
			// Opening a container resets the flag so its first member is written without a leading
			// comma.
			hasValue.enabled = false;

			return this;
		}
		public JsonWriter EndObject()
		{
			builder.Append('}');
			// A closed container counts as a finished value, so the next sibling gets a comma.
			hasValue.enabled = true;

			return this;
		}
		public JsonWriter StartArray()
		{
			if (hasValue.enabled)
			{
				builder.Append(',');
			}

			builder.Append('[');
			hasValue.enabled = false;

			return this;
		}
		public JsonWriter EndArray()
		{
			builder.Append(']');
			hasValue.enabled = true;

			return this;
		}
		public JsonWriter WriteString(string Data)
		{
			return WriteValue(Data, true);
		}
		public JsonWriter WriteValue(string Data, bool encoded)
		{
			if (hasValue.enabled)
			{
				builder.Append(',');
			}

			builder.Append((encoded)
							   ? FileUtils.JsonQuote(Data)
							   : Data);
			hasValue.enabled = true;

			return this;
		}
		public JsonWriter WriteProperty(string name, string Data)
		{
			return WriteNamedValue(name, Data, true);
		}
		public JsonWriter WriteNamedValue(string name, string Data, bool encoded)
		{
			return WritePropertyName(name).WriteNullableValue(Data, encoded);
		}
		public JsonWriter WritePropertyName(string name)
		{
			if (hasValue.enabled)
			{
				builder.Append(',');
			}

			// The value that follows a name must not get a comma, so the flag is cleared after the
			// separator is decided.
			hasValue.enabled = false;
			builder.Append(FileUtils.JsonQuote(name));
			builder.Append(':');

			return this;
		}
		public JsonWriter WriteNullableValue(string Data, bool encoded)
		{
			// A null string is written as the JSON literal null, never as an empty quoted string.
			if (Data == null)
			{
				builder.Append("null");
			}
			else
			{
				builder.Append((encoded)
								   ? (FileUtils.JsonQuote(Data))
								   : (Data));
			}

			hasValue.enabled = true;
			return this;
		}
		public JsonWriter WriteRaw(string Data)
		{
			if (hasValue.enabled)
				builder.Append(',');

			hasValue.enabled = false;
			builder.Append(Data);
			hasValue.enabled = true;

			return this;
		}
		public JsonWriter WriteNull()
		{
			// Despite the name, this discards everything written so far and starts over with an
			// empty buffer.
			hasValue.enabled = false;
			builder.SetLength(0);

			return this;
		}
		public override string ToString()
		{
			return EdiHelpers.FormatAsString<object>(builder, 'ˬ', 682) as string;
		}
	}
}
