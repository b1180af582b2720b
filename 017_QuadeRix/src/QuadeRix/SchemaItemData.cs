namespace QuadeRix
{
	/// <summary>Holder of the fields of a named schema item (SchemaItem).</summary>
	internal sealed class SchemaItemData
	{
		internal sealed class RelationshipData
		{
			/// <summary>Name.</summary>
			internal string Name;
			/// <summary>Title.</summary>
			internal string Title;
			/// <summary>Description.</summary>
			internal string Description;
			/// <summary>Active: true while the description is empty.</summary>
			internal bool Active;
			/// <summary>Path.</summary>
			internal string Path;
		}
	}
}
