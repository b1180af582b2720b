using System.Data.Common;
using System.Data.Metadata.Edm;
using System.IO;
using System.Xml;

namespace System.Data.RSSBus.Excel
{
    /// <summary>
    /// The Entity Framework provider manifest of the Excel provider: the store types a sheet's
    /// columns take, and how they map to and from the EDM primitive types.
    /// </summary>
    internal sealed class ExcelManifests : DbXmlEnabledProviderManifest
    {
        internal static readonly ExcelManifests Instance = new ExcelManifests();

        private const string Manifest = "<ProviderManifest Namespace=\"Excel\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>"
            + "<Type Name=\"int\" PrimitiveTypeKind=\"Int32\" /><Type Name=\"smallint\" PrimitiveTypeKind=\"Int16\" /><Type Name=\"tinyint\" PrimitiveTypeKind=\"Byte\" />"
            + "<Type Name=\"bigint\" PrimitiveTypeKind=\"Int64\" /><Type Name=\"real\" PrimitiveTypeKind=\"Single\" /><Type Name=\"float\" PrimitiveTypeKind=\"Double\" />"
            + "<Type Name=\"decimal\" PrimitiveTypeKind=\"Decimal\"><FacetDescriptions><Precision Minimum=\"1\" Maximum=\"38\" DefaultValue=\"18\" Constant=\"false\" /><Scale Minimum=\"0\" Maximum=\"38\" DefaultValue=\"0\" Constant=\"false\" /></FacetDescriptions></Type>"
            + "<Type Name=\"bit\" PrimitiveTypeKind=\"Boolean\" /><Type Name=\"datetime\" PrimitiveTypeKind=\"DateTime\" /><Type Name=\"uniqueidentifier\" PrimitiveTypeKind=\"Guid\" />"
            + "<Type Name=\"nvarchar\" PrimitiveTypeKind=\"String\"><FacetDescriptions><MaxLength Minimum=\"1\" Maximum=\"2147483647\" DefaultValue=\"2000\" Constant=\"false\" /><Unicode DefaultValue=\"true\" Constant=\"true\" /><FixedLength DefaultValue=\"false\" Constant=\"true\" /></FacetDescriptions></Type>"
            + "</Types></ProviderManifest>";

        private ExcelManifests() : base(XmlReader.Create(new StringReader(Manifest)))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToEdmPrimitiveType[storeType.EdmType.Name.ToLowerInvariant()]);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            PrimitiveType edm = edmType.EdmType as PrimitiveType;
            foreach (PrimitiveType type in GetStoreTypes())
                if (edm != null && type.PrimitiveTypeKind == edm.PrimitiveTypeKind)
                    return TypeUsage.CreateDefaultTypeUsage(type);
            throw new ProviderIncompatibleException("The Excel provider has no store type for " + edmType.EdmType.Name + ".");
        }

        /// <summary>A workbook has no store schema to discover with.</summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new ProviderIncompatibleException("The Excel provider does not give " + informationType + ".");
        }
    }
}
