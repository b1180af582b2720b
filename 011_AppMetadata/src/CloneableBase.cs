using System;

namespace App.Metadata
{
	/// <summary>
	/// Inherits TextConstants so subclasses can use its static fields without qualifying them.
	/// Equals and GetHashCode keep reference semantics.
	/// </summary>
	internal abstract class CloneableBase : TextConstants, ICloneable
    {
        protected CloneableBase()
        {
        }

        /// <summary>
        /// Retrurns a clone (copy) of this object.
        /// </summary>
        /// <returns>The cloned (copied) object.</returns>
        public virtual Object Clone()
        {
            return MemberwiseClone();
        }

		public override bool Equals(Object q)
		{
			bool N = base.Equals(q);
			return N;
		}
		
		public override int GetHashCode()
		{
			int q = base.GetHashCode();
			return q;
		}
    } // *** Final of Class CloneableBase ***
}
