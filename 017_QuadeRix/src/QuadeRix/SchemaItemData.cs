namespace QuadeRix
{
	/// <summary>Holder of the fields of a named schema item (SchemaItem).</summary>
	internal sealed class SchemaItemData
	{
		internal sealed class RelationshipData
		{
			/// <summary>Name.</summary>
			internal string k;
			/// <summary>Title.</summary>
			internal string V;
			/// <summary>Description.</summary>
			internal string E;
			/// <summary>Active: true while the description is empty.</summary>
			internal bool j;
			/// <summary>Path.</summary>
			internal string p;
		}
	}
}
