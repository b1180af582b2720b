/*
 * Abstract base that adds ICloneable through a shallow MemberwiseClone copy; Equals and
 * GetHashCode fall through to object, so equality stays reference identity.
 */
using System;

namespace App.Archiving
{
	internal abstract class CloneableBase : TextConstants, System.ICloneable
	{
		public virtual object Clone()
		{
			object b = MemberwiseClone();
			return b;
		}

		public override bool Equals(object obj)
		{
			bool b = base.Equals(obj);
			return b;
		}

		public override int GetHashCode()
		{
			int b = base.GetHashCode();
			return b;
		}

		protected CloneableBase()
		{
		}
	}
}
