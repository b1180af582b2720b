/*
 * Concrete public subclass of TablesBase that adds only an empty parameterless constructor.
 */
namespace MelmeTro.ExceladoOps
{
    using System.Xml.Serialization;
    using App.Archiving;

    public class GetTables : TablesBase
    {
        public GetTables()
        {

        }
    }
}
