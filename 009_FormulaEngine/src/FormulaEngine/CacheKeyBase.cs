/*
 * Empty abstract base; its protected constructor lets only subclasses create instances.
 */
namespace FormulaEngine
{
	internal abstract class CacheKeyBase
	{
		protected CacheKeyBase()
		{
		}
	}
}
