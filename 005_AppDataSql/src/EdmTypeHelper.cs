/*
 * Answers small questions about Entity Framework command-tree metadata: whether a type usage is a
 * row type, which primitive kind a type has, and what a named metadata property holds. The two
 * visitors in this assembly call these helpers while translating expression trees into SQL.
 */
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;

namespace App.Data.Sql
{
    internal static class EdmTypeHelper
    {
        internal static readonly int MaxStringLength = 1073741823;
        internal static readonly int MaxBinaryLength = 2147483647;
        internal static readonly int UnlimitedLength = 2147483647;

        public static readonly string MaxLength = "MaxLength";
        public static readonly string Unicode = "Unicode";
        public static readonly string FixedLength = "FixedLength";
        public static readonly string PreserveSeconds = "PreserveSeconds";
        public static readonly string Precision = "Precision";
        public static readonly string Scale = "Scale";
        public static readonly string DefaultValue = "DefaultValue";

        internal static bool IsRowTypeUsage(TypeUsage typeUsage)
        {
            bool result = IsRowType(typeUsage.EdmType);
            return result;
        }

        internal static bool IsRowType(EdmType type)
        {
            bool result = (BuiltInTypeKind.RowType == type.BuiltInTypeKind);
            return result;
        }

        internal static bool TryGetPrimitiveKind(TypeUsage typeUsage, out PrimitiveTypeKind kind)
        {
            bool result;
            // Returns false for a null usage, a null EdmType, or any non-primitive type such as a
            // row or entity type.
            if (typeUsage != null && typeUsage.EdmType != null && typeUsage.EdmType.BuiltInTypeKind == BuiltInTypeKind.PrimitiveType)
            {
                kind = ((PrimitiveType)typeUsage.EdmType).PrimitiveTypeKind;
                result = true;
            }
            else
            {
                // Binary is only a placeholder, because an out parameter must be assigned; callers
                // must check the return value before using kind.
                kind = PrimitiveTypeKind.Binary;
                result = false;
            }

            return result;
        }

        internal static T GetMetadata<T>(MetadataItem item, string name)
        {
            MetadataProperty property;
            T result;
            // The second argument makes the name lookup ignore case, so "table" and "Table" find
            // the same property.
            bool value = item.MetadataProperties.TryGetValue(name, true, out property);
            if (value == false)
            {
                // A missing property yields default(T), for example null for string, which callers
                // treat as "not set".
                T r = default(T);
                result = r;
            }
            else
            {
                // The cast throws if the stored value is not a T.
                result = (T)property.Value;
            }
            return result;
        }
    }
}
