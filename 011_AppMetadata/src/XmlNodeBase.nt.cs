/*
 * Base for the XML node types: Clone gives a shallow MemberwiseClone copy, and Equals and
 * GetHashCode defer to ObjectBase. GetKey returns null here; the subclasses declare their own
 * GetKey rather than overriding it.
 */
namespace App.Metadata
{
    internal abstract class
    XmlNodeBase : ObjectBase, System.ICloneable
    {
        public virtual object
        Clone()
        {
            return MemberwiseClone();
        }

        public override bool
        Equals(object other)
        {
            return base.Equals(other);
        }

        public override int
        GetHashCode()
        {
            return base.GetHashCode();
        }

        public virtual string
        GetKey()
        {
            return null;
        }
    }
}
