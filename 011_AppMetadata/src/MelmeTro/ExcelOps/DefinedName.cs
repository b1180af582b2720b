/*
 * Plain holder for a defined name and its value text, both public fields.
 */
namespace MelmeTro.ExcelOps
{
	namespace calc
	{
		public class DefinedName
		{
			public string Name;
			public string Value;

			public DefinedName()
			{
			}
		}
	}
}
