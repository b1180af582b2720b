/*
 * Builds an OData service metadata document (EDMX/CSDL XML) in OutputBuffer from a stream of
 * FeedData items, each describing a table or an action. The XML prolog and the Schema opening are
 * written once, by the first WriteEntry or by FinishWriting, guarded by state.Enabled. Each table
 * item writes its EntityType straight to the buffer, and each action writes its output ComplexType
 * and, from version 4, its Action element. EntitySet, Singleton and import lines are collected in
 * state.Label instead. FinishWriting must come last: it wraps that label in the EntityContainer
 * and closes Schema, DataServices and Edmx. ProtocolVersion picks namespaces, indentation and
 * version-specific attributes throughout.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Net;

namespace EltaFen
{
	internal sealed class ODataMetadataWriter : ODataWriterBase
	{
		public StreamAdapter2 Owner;

		/// <summary>
		/// Captured from the context's top item the first time the header is written, and kept
		/// after that.
		/// </summary>
		private FeedData contextItem;

		internal MelmeTro.RSBException lastError;

		/// <summary>
		/// Enabled records that the header has been written; Label gathers the EntityContainer
		/// children until FinishWriting emits them.
		/// </summary>
		private MelmeTro.FeedOps.Diff.LocalFlags state;

		public override void FinishWriting(BusContext context)
		{
			// Handles a response with no entries, so the closing tags still have a matching
			// header.
			if (!state.Enabled)
			{
				writeHeader(context);
			}
			OutputBuffer.Append(MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(ODataWriterBase.TripleIndent, "<EntityContainer Name=\"", DatabaseName, "\"", 42, '%'));
			// IsDefaultEntityContainer belongs to the older metadata namespace and is left out
			// from version 4 on.
			if (ProtocolVersion < ODataWriterBase.Version4)
			{
				OutputBuffer.Append(" m:IsDefaultEntityContainer=\"true\"");
			}
			OutputBuffer.Append(">\r\n");
			OutputBuffer.Append(state.Label);
			OutputBuffer.Append(EventDispatcher.JoinPair<string, string>(ODataWriterBase.TripleIndent, "</EntityContainer>\r\n", 185, 253));
			OutputBuffer.Append(EventDispatcher.JoinPair<string, string>(ODataWriterBase.DoubleIndent, "</Schema>\r\n", 845, 777));
			OutputBuffer.Append(ODataWriterBase.Indent + "</edmx:DataServices>\r\n</edmx:Edmx>\r\n");
			FlushResponse(context);
		}

		public override void WriteEntry(BusContext context, FeedData item)
		{
			if (!state.Enabled)
			{
				writeHeader(context);
			}
			object obj = item.o("odata:type");
			// Items are routed by odata:type: "action" builds an action, and "singleton" builds a
			// Singleton only above version 3. Anything else, including a missing type or a
			// singleton under version 3, becomes an EntitySet.
			if (obj is string && S3FileService.S3Location.StringEquals<string, string>((string)obj, "action", 649, 755))
			{
				writeAction(context, item);
			}
			else if (obj is string && S3FileService.S3Location.StringEquals<string, string>((string)obj, "singleton", 56, 66) && ProtocolVersion > ODataWriterBase.Version3)
			{
				writeEntity(context, item, true);
			}
			else
			{
				writeEntity(context, item, false);
			}
		}

		protected internal override void WriteError(BusContext context, MelmeTro.RSBException error)
		{
			object host = SessionHost.W();
			(host as Session).qj().Tx();
		}

		private void writeHeader(BusContext context)
		{
			// This is set first, so even if building the header fails, later entries and
			// FinishWriting do not attempt it again.
			state.Enabled = true;
			try
			{
				if (contextItem == null)
				{
					contextItem = context.PeekItem();
				}
				// When the context has this item, its Content-Type is set so the response goes out
				// as UTF-8 XML.
				if (context.FindItem("") != null)
				{
					context.FindItem("").yO("Content-Type", "application/xml;charset=utf-8");
				}
				// A null or empty database name falls back to a fixed name. It serves as the
				// Schema namespace and as the qualifier in every EntityType and ReturnType
				// reference.
				if (DatabaseName == null || ConnectionBase.MeasureLength<string>(DatabaseName, 463, 'Ǜ') <= 0)
				{
					DatabaseName = "IxsaRen";
				}
				// Version 4 and above use the OASIS edmx/edm namespaces, and version 3 declares
				// DataServiceVersion 3.0 with the 2009 edm namespace. Anything lower gets the 2.0
				// form with a standalone declaration and deeper indentation.
				if (ProtocolVersion >= ODataWriterBase.Version4)
				{
					OutputBuffer.Append(AttributeEncoder.JoinText<string, string, string>("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<edmx:Edmx Version=\"4.0\" xmlns:edmx=\"http://docs.oasis-open.org/odata/ns/edmx\">\r\n  <edmx:DataServices>\r\n    <Schema Namespace=\"", DatabaseName, "\" xmlns=\"http://docs.oasis-open.org/odata/ns/edm\">\r\n", '˾', 680));
				}
				else if (ProtocolVersion == ODataWriterBase.Version3)
				{
					OutputBuffer.Append(AttributeEncoder.JoinText<string, string, string>("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<edmx:Edmx Version=\"1.0\" xmlns:edmx=\"http://schemas.microsoft.com/ado/2007/06/edmx\">\r\n  <edmx:DataServices m:DataServiceVersion=\"3.0\" m:MaxDataServiceVersion=\"3.0\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\">\r\n    <Schema Namespace=\"", DatabaseName, "\" xmlns=\"http://schemas.microsoft.com/ado/2009/11/edm\">\r\n", 'ȇ', 593));
				}
				else
				{
					OutputBuffer.Append(AttributeEncoder.JoinText<string, string, string>("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n<edmx:Edmx Version=\"1.0\" xmlns:edmx=\"http://schemas.microsoft.com/ado/2007/06/edmx\">\r\n    <edmx:DataServices xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" m:DataServiceVersion=\"2.0\">\r\n        <Schema Namespace=\"", DatabaseName, "\" xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" xmlns=\"http://schemas.microsoft.com/ado/2007/05/edm\">\r\n", '\u0344', 786));
				}
			}
			catch (MelmeTro.RSBException ex)
			{
				HandleException(context, ex);
			}
		}

		private string writeColumn(string cname, string type, string max, string pkey, string nullable)
		{
			// When ValueConverter.b accepts max, MaxLength is written as "Max"; otherwise the
			// given size is copied unchanged.
			string maxLength = ValueConverter.b(max) ? "Max" : max;
			string isNullable = ObjectStack.ToLowerText<string>(nullable, 166, 155);
			// A key column is written Nullable="false" whatever its nullable flag says, because
			// OData key properties cannot be null.
			if (S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(pkey, 344, 357), "true", 775, 893))
			{
				isNullable = "false";
			}
			string property = AttributeEncoder.JoinText<string, string, string>("\t<Property Name=\"", cname, "\" Type=\"", 'ϝ', 907);
			string dataType = AssemblyNames.M<string>(ObjectStack.ToLowerText<string>(type, 702, 643), 722, 681);
			// Types are matched by prefix, so in each pair the second test is already covered by
			// the first ("datetime" starts with "date", "integer" with "int").
			if (CertificateCodec2.StartsWithText<string, string>(dataType, "date", 951, 953) || CertificateCodec2.StartsWithText<string, string>(dataType, "datetime", 157, 147))
			{
				property = EventDispatcher.JoinPair<string, string>(property, "Edm.DateTime", 389, 449);
				// From version 4 this yields Edm.DateTimeOffset, since Edm.DateTime does not exist
				// in that version.
				if (ProtocolVersion >= ODataWriterBase.Version4)
				{
					property = EventDispatcher.JoinPair<string, string>(property, "Offset", 429, 489);
				}
				property = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(property, "\" Nullable=\"", isNullable, "\"", 430, 'ơ');
			}
			else if (CertificateCodec2.StartsWithText<string, string>(dataType, "int", 767, 753) || CertificateCodec2.StartsWithText<string, string>(dataType, "integer", 341, 347))
			{
				property = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(property, "Edm.Int32\" Nullable=\"", isNullable, "\"", 985, 'ϖ');
			}
			else if (CertificateCodec2.StartsWithText<string, string>(dataType, "double", 865, 879))
			{
				property = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(property, "Edm.Double\" Nullable=\"", isNullable, "\"", 197, 'Ê');
			}
			else if (CertificateCodec2.StartsWithText<string, string>(dataType, "bool", 99, 109) || CertificateCodec2.StartsWithText<string, string>(dataType, "boolean", 921, 919))
			{
				// Booleans are written without a Nullable attribute.
				property = EventDispatcher.JoinPair<string, string>(property, "Edm.Boolean\"", 757, 689);
			}
			else if (CertificateCodec2.StartsWithText<string, string>(dataType, "decimal", 801, 815))
			{
				property = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(property, "Edm.Decimal\" Nullable=\"", isNullable, "\"", 383, 'Ű');
			}
			else
			{
				// Any other type becomes Edm.String with the computed MaxLength; below version 4
				// FixedLength="false" follows it before the closing />.
				string[] array = new string[6];
				array[0] = property;
				array[1] = "Edm.String\" Nullable=\"";
				array[2] = isNullable;
				array[3] = "\" MaxLength=\"";
				array[4] = maxLength;
				array[5] = "\" ";
				property = string.Concat(array);
				if (ProtocolVersion < ODataWriterBase.Version4)
				{
					property = string.Concat(property, "FixedLength=\"false\" ");
				}
			}
			property = string.Concat(property, "/>\r\n");
			return property;
		}

		private void writeEntity(BusContext context, FeedData item, bool singleton)
		{
			// Without an odata:cname list the item produces nothing, not even a container line.
			ObjectList columns = item.yw("odata:cname", false);
			object table = item.o("odata:table");
			if (columns == null)
			{
				return;
			}
			string keys = "";
			string properties = "";
			// The container line is recorded now but written only by FinishWriting, inside
			// EntityContainer. With database Db and table Orders, a singleton gives <Singleton
			// Name="Orders" Type="Db.Orders" />.
			state.Label = IncludeTag.ConcatenateParts(new string[]
			{
				state.Label,
				ODataWriterBase.QuadrupleIndent,
				"<",
				singleton ? "Singleton" : "EntitySet",
				" Name=\"",
				table as string,
				"\" ",
				singleton ? "Type" : "EntityType",
				"=\"",
				DatabaseName,
				".",
				(string)table,
				"\" />\r\n"
			}, 'ɦ', 'Ʌ');
			for (int i = 0; i < columns.t(); i++)
			{
				// The iskey, isnullable, cdatatype and csize lists are read at the same index as
				// cname, so each must hold a value for every column.
				string name = ValueConverter.GF((string)columns.G(i));
				string isKey = (string)item.yw("odata:iskey", false).v(i);
				string isNullable = (string)item.yw("odata:isnullable", false).v(i);
				string dataType = (string)item.yw("odata:cdatatype", false).v(i);
				string size = (string)item.yw("odata:csize", false).v(i);
				// Key columns also get a PropertyRef in the Key block, so a table with no key
				// columns gets an empty Key element.
				if (S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(isKey, 656, 685), "true", 572, 582))
				{
					keys = IncludeTag.ConcatenateParts(new string[]
					{
						keys,
						ODataWriterBase.QuintupleIndent,
						"<PropertyRef Name=\"",
						name,
						"\" />\r\n"
					}, 'Ί', 'Ω');
				}
				properties = EventDispatcher.JoinPair<string, string>(properties, writeColumn(name, dataType, size, isKey, isNullable), 764, 696);
			}
			// The EntityType is assembled as the Key block with its collected PropertyRefs, then
			// every Property.
			string entityType = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(ODataWriterBase.TripleIndent, "<EntityType Name=\"", (string)table, "\">\r\n", 684, 'ʣ');
			entityType = AttributeEncoder.JoinText<string, string, string>(entityType, ODataWriterBase.QuadrupleIndent, "<Key>\r\n", 'ɜ', 522);
			entityType = EventDispatcher.JoinPair<string, string>(entityType, keys, 433, 501);
			entityType = entityType + ODataWriterBase.QuadrupleIndent + "</Key>\r\n";
			entityType = entityType + properties;
			entityType = entityType + ODataWriterBase.TripleIndent + "</EntityType>\r\n";
			// Unlike container lines, the EntityType goes to the output at once and is flushed per
			// table.
			OutputBuffer.Append(entityType);
			FlushResponse(context);
		}

		private void writeAction(BusContext context, FeedData item)
		{
			// Without an odata:pname list the action is skipped entirely.
			ObjectList parameters = item.yw("odata:pname", false);
			string action = (string)item.o("odata:action");
			if (parameters == null)
			{
				return;
			}
			ObjectList outputs = new ObjectList();
			TextBuffer parameterText = new TextBuffer();
			for (int i = 0; i < parameters.t(); i++)
			{
				string name = (string)parameters.G(i);
				string required = (string)item.yw("odata:prequired", false).v(i);
				string mode = (string)item.yw("odata:pmode", false).v(i);
				// Input parameters are all typed Edm.String. Below version 4 they carry Mode="In",
				// and a required one is marked Nullable="false". Output names are only collected,
				// and other modes are ignored.
				if (ByteConverter.EqualsIgnoreCase(mode, "input"))
				{
					parameterText.Append(MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(ODataWriterBase.QuintupleIndent, "<Parameter Name=\"", name, "\" Type=\"Edm.String\" ", 18, '\u001D'));
					if (ProtocolVersion < 4d)
					{
						parameterText.Append("Mode=\"In\" ");
					}
					if (required != null && ByteConverter.EqualsIgnoreCase(required, "true"))
					{
						parameterText.Append("Nullable=\"false\" ");
					}
					parameterText.Append("/>\r\n");
				}
				else if (ByteConverter.EqualsIgnoreCase(mode, "output"))
				{
					ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(outputs, name, 177, 183);
				}
			}
			// Outputs become a ComplexType named after the action plus "Output", e.g.
			// GetOrdersOutput, with one string property per output. It is written straight to the
			// output.
			if (outputs.t() > 0)
			{
				TextBuffer complexType = new TextBuffer(MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(ODataWriterBase.QuadrupleIndent, "<ComplexType Name=\"", action, "Output\">\r\n", 140, '\u0083'));
				for (int i = 0; i < outputs.t(); i++)
				{
					complexType.Append(MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(ODataWriterBase.QuintupleIndent, "<Property Name=\"", (string)outputs.G(i), "\" Type=\"Edm.String\"/>\r\n", 428, 'ƣ'));
				}
				complexType.Append(EventDispatcher.JoinPair<string, string>(ODataWriterBase.QuadrupleIndent, "</ComplexType>\r\n", 6, 66));
				OutputBuffer.Append(AesCounter.FormatValue<object>(complexType, 994, 935));
			}
			// Below version 4, the import element holds the parameters and the return type itself
			// and lives entirely in the container label.
			if (ProtocolVersion < 4d)
			{
				state.Label = IncludeTag.ConcatenateParts(new string[]
				{
					state.Label,
					ODataWriterBase.QuadrupleIndent,
					"<",
					GetImportElementName(),
					" Name=\"",
					action,
					"\" "
				}, 'Ě', 'Ĺ');
				if (outputs.t() > 0)
				{
					// With database Db and action GetOrders this adds
					// ReturnType="Collection(Db.GetOrdersOutput)"; with no outputs the import has
					// no return type.
					state.Label = IncludeTag.ConcatenateParts(new string[]
					{
						state.Label,
						"ReturnType=\"Collection(",
						DatabaseName,
						".",
						action,
						"Output)\""
					}, 'Ϳ', '͜');
				}
				state.Label = EventDispatcher.JoinPair<string, string>(state.Label, ">\r\n", 1014, 946);
				state.Label = AttributeEncoder.JoinText<string, string, string>(state.Label, ODataWriterBase.QuintupleIndent, AesCounter.FormatValue<object>(parameterText, 297, 364), 'p', 38);
				state.Label = IncludeTag.ConcatenateParts(new string[]
				{
					state.Label,
					ODataWriterBase.QuadrupleIndent,
					"</",
					GetImportElementName(),
					">\r\n"
				}, 'ŷ', 'Ŕ');
			}
			else
			{
				// From version 4 the container gets only a one-line import that points at the
				// Action element. That element holds the parameters and return type and is written
				// to the output right away.
				state.Label = IncludeTag.ConcatenateParts(new string[]
				{
					state.Label,
					ODataWriterBase.QuadrupleIndent,
					"<",
					GetImportElementName(),
					" Name=\"",
					action,
					"\" Action=\"",
					DatabaseName,
					".",
					action,
					"\" />\r\n"
				}, 'Τ', '·');
				TextBuffer actionText = new TextBuffer();
				actionText.Append(MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(ODataWriterBase.QuadrupleIndent, "<Action Name=\"", action, "\" IsBound=\"false\">\r\n", 294, 'ĩ'));
				actionText.Append(AesCounter.FormatValue<object>(parameterText, 757, 688));
				if (outputs.t() > 0)
				{
					actionText.Append(string.Concat(new string[]
					{
						ODataWriterBase.QuintupleIndent,
						"<ReturnType Type=\"Collection(",
						DatabaseName,
						".",
						action,
						"Output)\" />\r\n"
					}));
				}
				actionText.Append(ODataWriterBase.QuadrupleIndent + "</Action>\r\n");
				OutputBuffer.Append(actionText.ToString());
			}
		}

		public ODataMetadataWriter()
		{
			// The header starts unwritten and the container label starts empty, which writeHeader
			// and FinishWriting rely on.
			state = new MelmeTro.FeedOps.Diff.LocalFlags();
			state.Enabled = false;
			Owner = null;
			contextItem = null;
			state.Label = "";
		}

		internal static int GetParameterCount<TCollection>(TCollection parameters, char seed, int key) where TCollection : DbParameterCollection
		{
			return parameters.Count;
		}

		internal static WebResponse GetWebResponse<TRequest>(TRequest request, short seed, short key) where TRequest : WebRequest
		{
			// GetResponse sends the request and blocks for the reply; failures such as HTTP error
			// statuses surface as WebException.
			return request.GetResponse();
		}

		internal static void LockFileRange<TStream>(TStream stream, long position, long length, int seed, int key) where TStream : FileStream
		{
			// Stops other processes from reading or writing the given byte range of the file until
			// it is unlocked.
			stream.Lock(position, length);
		}
	}
}
