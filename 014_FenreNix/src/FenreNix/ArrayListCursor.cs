/*
 * Walks forward through an ArrayList one element at a time. The cursor keeps a read position that
 * starts at 0, and the list is held in a PathNode.NodeBucket. NextItem hands out the element at
 * that position and advances it. It throws NoMoreElementsException once the list is null or the
 * position is no longer below the value from NativeHelpers.CountList.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Collections;
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;

using uri = global::System.Uri;

namespace FenreNix
{
    class ArrayListCursor : System.Object
    {
        internal int Index;
        private int position;
        internal string Tag;
        internal bool IsValid;
        internal char Marker;
        private PathNode.NodeBucket bucket;

        /// <summary>
        /// With no list the bucket holds null, so every NextItem call on this cursor throws.
        /// </summary>
        internal ArrayListCursor()
        {
            position=0;
            bucket=new PathNode.NodeBucket();
            bucket.Items=null;
        }

        internal ArrayListCursor(System.Collections.ArrayList list)
        {
            position=0;
            bucket=new PathNode.NodeBucket();
            bucket.Items=(System.Collections.ArrayList)list;
        }

        /// <summary>
        /// The position is passed to Ob.K and then incremented, so successive calls pass 0, 1, 2
        /// and so on. With a count of 3, the fourth call throws.
        /// </summary>
        public virtual object NextItem()
        {
            if((bucket.Items != null) && (position < NativeHelpers.CountList<System.Collections.ArrayList>(bucket.Items,469,'ǫ')))
            {
                return Ob.K<System.Collections.ArrayList>(bucket.Items,position++,185,175);
            }
            throw new NoMoreElementsException();
        }

        public virtual bool AtEnd()
        {
            if((bucket.Items == null) || (!(position < NativeHelpers.CountList<System.Collections.ArrayList>(bucket.Items,310,'Ĉ'))))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// check1 and check2 are unused, and the cast means name must be a string at run time.
        /// </summary>
        internal static System.IO.FileStream OpenWrite<T0>(T0 name,short check1,int check2) where T0 : class
        {
            return System.IO.File.OpenWrite((string)(object)name);
        }
    }
}
