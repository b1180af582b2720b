/*
 * Concrete public subclass of TableColumnsBase that adds only an empty parameterless constructor.
 */
namespace MelmeTro.ExceladoOps
{
    using System.Xml.Serialization;
    using App.Archiving;

    public class GetTableColumns : TableColumnsBase
    {
        public GetTableColumns()
        {
        }
    }
}
