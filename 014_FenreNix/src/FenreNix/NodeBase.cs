/*
 * Abstract base for tree nodes: it holds the child-list ends, a child count and a position used by
 * PathNode2, inherits the shared constants of EnvironmentInfo, and offers a shallow clone. Equals
 * and GetHashCode restate the inherited behaviour, which EnvironmentInfo leaves as object's
 * reference identity.
 */
using System;
using System.IO;
using System.Security.Principal;

namespace FenreNix
{

	internal abstract class NodeBase : EnvironmentInfo, ICloneable
	{
		internal PathNode2 firstChild;
		internal PathNode2 lastChild;
		internal int childCount;
		internal int position;
		internal PathNode nodeList;
		internal bool isRoot;
		internal QualifiedName owner;
		internal string nameText;
		internal int startIndex;
		internal int endIndex;
		internal string pathText;
		internal int depthValue;
		internal string valueText;
		internal bool isRelative;
		internal string rawText;
		public virtual object Clone()
		{
			// MemberwiseClone copies field values only, so a clone shares the same child nodes and
			// other referenced objects; PathNode2 overrides this to give its copy its own value
			// buffer.
			return MemberwiseClone();
		}
		public override bool Equals(object o)
		{
			return base.Equals(o);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		protected NodeBase()
		{
		}
		internal static void DeleteTemporaryFile<T0>(T0 path, int key, short salt) where T0 : class
		{
			// path is cast with as, so a non-string argument reaches File.Delete as null, which
			// throws ArgumentNullException.
			File.Delete(path as string);
		}
		internal static IntPtr GetAccessToken<T0>(T0 identity, int key, char salt) where T0 : WindowsIdentity
		{
			return identity.Token;
		}
	}
}
