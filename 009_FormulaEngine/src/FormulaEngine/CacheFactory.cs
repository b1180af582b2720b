/*
 * Returns the first entry of a static list of cache key instances, or null when the list is empty.
 */
using System.Data.Common;

namespace FormulaEngine
{
	internal sealed class CacheFactory
	{

		static ListWrapper<CacheKeyBase> instances = new ListWrapper<CacheKeyBase>();

		public static CacheKeyBase Create()
		{	
			CacheKeyBase f = instances.GetCount()>0 ? instances.ElementAt(0): null;
			return f;
		}

	}
}
