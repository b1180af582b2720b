/*
 * Wraps schema data read from an XML parser into small objects that can each be cloned:
 * relationship items, associations, entity type references and property definitions. The
 * parser-based constructors first give every field a default, then copy in the attributes found on
 * the current element. SchemaItem keeps its description and active flag tied together.
 * EdmPropertyDefinition walks all attributes to build a summary text and to take out the type and
 * nullability.
 */
namespace QuadeRix
{
	internal sealed class SchemaItem : EdiNodeBase
	{
		private SchemaItemData.RelationshipData data;

		private System.String tag;

		public SchemaItem()
		{
			data = new SchemaItemData.RelationshipData();
		}
		/// <summary>
		/// Title5 runs before Description4, so Active comes from the description passed here and
		/// not from a default.
		/// </summary>
		public SchemaItem(System.String title, System.String description)
		{
			data = new SchemaItemData.RelationshipData();
			Title5(title);
			Description4(description);
		}

		public string GetLookupText()
		{
			return data.Name as System.String;
		}
		public void Name8(System.String value)
		{
			data.Name = value;
		}
		public string GetDotNetLabelText()
		{
			return data.Title as System.String;
		}
		public void Title5(System.String value)
		{
			data.Title = value;
		}
		public string GetFrameworkLabel()
		{
			return data.Description as System.String;
		}
		public void Description4(System.String value)
		{
			data.Description = value;
			// Active is recomputed from ODataClient.IsNullOrEmpty on each description write, so a
			// later description overrides an earlier IsActive call.
			data.Active = ODataClient.IsNullOrEmpty(value);
		}
		public string GetOsMajorVersion()
		{
			return data.Path as string;
		}
		internal void Path(System.String value)
		{
			data.Path = value;
		}
		public bool IsActive()
		{
			return data.Active;
		}
		/// <summary>
		/// Setting true also blanks Description, which keeps the two fields consistent in the other
		/// direction.
		/// </summary>
		public void IsActive(bool value)
		{
			data.Active = value;

			if (value)
			{
				data.Description = "";
			}
		}
		public string Tag5()
		{
			return tag;
		}
		public void Tag4(System.String value)
		{
			tag = value;
		}

		/// <summary>
		/// MemberwiseClone copies the data and tag references as fields, not through the setters,
		/// so Active is not recomputed.
		/// </summary>
		public override System.Object Clone()
		{
			return this.MemberwiseClone();
		}
	}

	internal sealed class Association : SchemaElement
	{
		/// <summary>The text without the given trailing characters; the last two arguments are not used.</summary>
		internal static string BuildSignature<T0>(T0 text, char[] trim, char check1, int check2) where T0 : class
		{
			return ((string)(object)text).TrimEnd(trim);
		}

		/// <summary>The block size (CryptoHelper2.GetBlockSize); the last two arguments are not used.</summary>
		internal static int ComputeChecksum<T0>(T0 algorithm, int check1, int check2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.BlockSize;
		}

		private System.String roleName;
		private System.Int32 multiplicity;
		private System.String label;

		private System.String toRole;

		private MelmeTro.help.mft.pg_apiformatjsonp_rst.RequestOptions options;

		/// <summary>
		/// Every string starts as an empty string and every number as zero, so getters return these
		/// values until a setter runs.
		/// </summary>
		public Association()
		{
			options = new MelmeTro.help.mft.pg_apiformatjsonp_rst.RequestOptions();
			Label5 = "";
			options.Alias = "";
			roleName = "";
			Tag3 = "";
			multiplicity = 0;
			label = "";
			Ordinal3 = 0;
			toRole = "";
			options.Source = "";
			options.Key = "";
			options.Position = 0;
			options.Tag = "";
		}

		public string GetFrameworkLabel()
		{
			return options.Alias as System.String;
		}
		public System.String RoleName()
		{
			return roleName;
		}
		public void SetDisplayName(System.String value)
		{
			roleName = value;
		}
		public System.String Alias2()
		{
			return Tag3;
		}
		public void SetLongDescription(System.String value)
		{
			Tag3 = value;
		}
		public System.Int32 Multiplicity()
		{
			return multiplicity;
		}
		public void Multiplicity(System.Int32 value)
		{
			multiplicity = value;
		}
		public System.String Label6()
		{
			return label;
		}
		public void StripNamespacePrefix(System.String value)
		{
			label = value;
		}
		public System.Int32 Version3()
		{
			return Ordinal3;
		}
		public void Version2(System.Int32 value)
		{
			Ordinal3 = value;
		}
		/// <summary>
		/// Calls the base class's StripNamespacePrefix on Label5; the prefix base. is needed
		/// because this class declares its own StripNamespacePrefix, which sets the label field
		/// instead.
		/// </summary>
		public System.String Caption()
		{
			return base.StripNamespacePrefix(base.Label5) as System.String;
		}
		public System.String Target2()
		{
			return toRole;
		}
		public string GetOsMajorVersion()
		{
			return options.Source as System.String;
		}
		public void Comment4(System.String value)
		{
			options.Source = value;
		}
		public string GetName()
		{
			return options.Key as System.String;
		}
		public void Source3(System.String value)
		{
			options.Key = value;
		}
		public System.Int32 GetLookupText()
		{
			return options.Position;
		}
		public void Ordinal4(System.Int32 value)
		{
			options.Position = value;
		}
		public string Direction()
		{
			return options.Tag as System.String;
		}
		public void Direction(System.String value)
		{
			options.Tag = value;
		}

		/// <summary>
		/// The defaults are assigned before the reads, so a field whose attribute the parser does
		/// not supply keeps the value the parser returns for it.
		/// </summary>
		public Association(System.String name, QuadeRix.XmlParser parser) : base(name, parser)
		{
			this.options = new MelmeTro.help.mft.pg_apiformatjsonp_rst.RequestOptions();
			Label5 = "";
			options.Alias = "";
			roleName = "";
			Tag3 = "";
			multiplicity = 0;
			label = "";
			Ordinal3 = 0;
			toRole = "";
			options.Source = "";
			options.Key = "";
			options.Position = 0;
			options.Tag = "";
			// Relationship is stored in the inherited Label5, which Origin returns as is and
			// Caption returns through the base prefix stripping.
			Label5 = parser.GetAttributeValueByName("Relationship");
			options.Alias = parser.GetAttributeValueByName("FromRole");
			toRole = parser.GetAttributeValueByName("ToRole");
		}
		public string Origin()
		{
			return base.Label5 as System.String;
		}

		public override System.Object Clone()
		{
			return this.MemberwiseClone();
		}
	}

	internal sealed class EntityTypeReference : SchemaElement
	{
		/// <summary>Loads an assembly by name; the last two arguments are not used.</summary>
		internal static object LoadAssembly<T0>(T0 name, int check1, int check2) where T0 : class
		{
			return System.Reflection.Assembly.Load((string)(object)name);
		}

		private CDataMySqlProvider.ProviderInfo info;

		public EntityTypeReference()
		{
			info = new CDataMySqlProvider.ProviderInfo();
			info.Value = "";
		}

		public EntityTypeReference(System.String name, QuadeRix.XmlParser parser) : base(name, parser)
		{
			info = new CDataMySqlProvider.ProviderInfo();
			info.Value = "";

			// The default empty value is replaced right away with whatever the parser returns for
			// EntityType.
			info.Value = parser.GetAttributeValueByName("EntityType");
		}

		public string GetLookupText()
		{
			return info.Value as System.String;
		}
		public override System.Object Clone()
		{
			return this.MemberwiseClone();
		}
	}


	internal sealed class EdmPropertyDefinition : SchemaElement
	{
		private System.String attributes;
		private PdfDocument.PdfFlags flags;

		public EdmPropertyDefinition()
		{
			flags = new PdfDocument.PdfFlags();
			attributes = "";

			// Nullable defaults to true, so an element with no Nullable attribute counts as
			// nullable.
			flags.enabled = true;
			Comment3 = "";
		}

		public string GetSummary()
		{
			return attributes as System.String;
		}
		public bool IsNullable()
		{
			return flags.enabled;
		}
		public string TypeName()
		{
			return Comment3 as System.String;
		}
		/// <summary>
		/// True when ODataClient-free helper TextHelper2.Matches reports no match between the Type
		/// text and "Edm.".
		/// </summary>
		public bool GetOsMajorVersion()
		{
			return !TextHelper2.Matches<string, string>(Comment3, "Edm.", 881, 841);
		}

		public EdmPropertyDefinition(System.String name, QuadeRix.XmlParser parser) : base(name, parser)
		{
			flags = new PdfDocument.PdfFlags();
			attributes = "";

			flags.enabled = true;
			Comment3 = "";
			// With a count of zero the loop never runs, so attributes stays empty and Type and
			// Nullable keep their defaults.
			System.Int32 count = parser.GetAttributeCount();
			for (System.Int32 index = 0; index < count; index++)
			{
				System.String attributeName = parser.GetAttributeLocalName(index) as System.String;
				System.String attributeValue = parser.GetAttributeValue(index) as System.String;
				// Each pass adds the pieces name, =", value and a closing quote after the text
				// built so far.
				System.String[] parts = new string[5];
				parts[0] = attributes;
				parts[1] = attributeName;
				parts[2] = "=\"";
				parts[3] = attributeValue;
				parts[4] = "\"";
				attributes = MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 315, 260);
				// The space separator is added after every pair except the last, so the summary
				// has no trailing space.
				if (index < count - 1)
				{
					attributes = PathAndCryptoSupport.JoinPaths<string, string>(attributes, " ", 117, 82);
				}
				// Names are compared with ODataClient.EqualsIgnoreCase; if Type appears more than
				// once, the last value wins.
				if (ODataClient.EqualsIgnoreCase(attributeName, "Type"))
				{
					this.Comment3 = attributeValue;
				}
				else if (ODataClient.EqualsIgnoreCase(attributeName, "Nullable"))
				{
					// Any value other than true turns nullability off, so Nullable="false" and
					// Nullable="no" both give false, while Nullable="TRUE" gives true if the
					// comparison ignores case.
					flags.enabled = ODataClient.EqualsIgnoreCase(attributeValue, "true");
				}
			}
		}
		public override System.Object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
