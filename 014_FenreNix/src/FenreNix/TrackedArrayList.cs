/*
 * Two ArrayList subclasses, one untyped and one generic over ca, add list operations under their
 * own names. These cover resizing to a length, inserting and appending, peeking at the last
 * element, removal by value or index, a cursor, a bracketed ToString and a Clone that keeps the
 * subclass type. Most route through static helpers rather than calling ArrayList members directly.
 * The generic version casts stored objects to ca on the way out, so an element of another type
 * added through ArrayList's own methods fails at that cast. NoMoreElementsException is what
 * ArrayListCursor throws when it runs out of items.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Collections;
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using uri = global::System.Uri;

namespace FenreNix
{
    class TrackedArrayList : System.Collections.ArrayList
    {
        public TrackedArrayList():base(){}

        public TrackedArrayList(System.Collections.ICollection col):base(col){}

        public TrackedArrayList(int num):base(num){}

        internal int CountItems(){return NativeHelpers.CountList<System.Collections.ArrayList>(this,607,'ɡ');}

        /// <summary>
        /// A target below the current count passes start i and length count minus i to
        /// DecryptorTransform.k, so count 5 and i 2 give (2, 3). A larger target appends nulls
        /// until Count reaches i, relying on each CollectionHelper.K call to raise Count. An i
        /// equal to Count changes nothing.
        /// </summary>
        internal void TrimTo(int i)
        {
            if(i < NativeHelpers.CountList<System.Collections.ArrayList>(this,255,'Á'))
            {
                DecryptorTransform.k<System.Collections.ArrayList>(this,i,NativeHelpers.CountList<System.Collections.ArrayList>(this,845,'ͳ') - i,293,'Ś');
            }
            else
            {
                while(i > Count)
                {
                    CollectionHelper.K<System.Collections.ArrayList,object>(this,null,961,946);
                }
            }
        }

        /// <summary>
        /// Takes the element before the index; InsertAt and InsertAtPosition take them in the other
        /// order and forward here or to InsertAtIndex.
        /// </summary>
        internal virtual void InsertItem(object element,int index)
        {
            HmacSha1.U<System.Collections.ArrayList,object>(this,index,element,637,571);
        }

        internal virtual void AppendItem(object element)
        {
            CollectionHelper.K<System.Collections.ArrayList,object>(this,element,705,690);
        }

        internal virtual void AppendRange(System.Collections.ICollection arg0)
        {
            AttributeSetOfValues.AddAll<System.Collections.ICollection,System.Collections.ArrayList>(this,arg0,2,86);
        }

        internal virtual void InsertAt(int index,object element){InsertItem(element,index);}

        internal virtual void InsertAtPosition(int index,object element){this.InsertAtIndex(element,index);}

        /// <summary>
        /// Goes through Pkcs12AttributeSet.InsertAt rather than the HmacSha1.U helper used by
        /// InsertItem.
        /// </summary>
        internal virtual void InsertAtIndex(object element,int index)
        {
            Pkcs12AttributeSet.InsertAt<System.Collections.ArrayList,object>(this,index,element,6,'\u0005');
        }

        /// <summary>
        /// An empty list throws a plain System.Exception instead of returning null. Otherwise the
        /// element at count minus one is returned without removal, for example index 2 when there
        /// are three elements.
        /// </summary>
        internal object PeekLast()
        {
            if(NativeHelpers.CountList<System.Collections.ArrayList>(this,500,'Ǌ') == 0)
            {
                throw new System.Exception();
            }
            return this[NativeHelpers.CountList<System.Collections.ArrayList>(this,972,'ϲ') - 1];
        }

        internal bool IsEmpty(){return NativeHelpers.CountList<System.Collections.ArrayList>(this,978,'Ϭ') == 0;}

        internal object ItemAt(int index){return Ob.K<System.Collections.ArrayList>(this,index,883,869);}

        internal object ValueAt(int index){return Ob.K<System.Collections.ArrayList>(this,index,60,42);}

        /// <summary>
        /// The index is looked up once to decide the result and again for the removal call. A
        /// result of -1 means nothing is removed and false is returned.
        /// </summary>
        internal virtual bool TryRemoveItem(object element)
        {
            int index=PacketBuffer.IndexOfItem<System.Collections.ArrayList,object>(this,element,644,683);
            bool result=!(index == -1);
            if(result)
            {
                YY.l<System.Collections.ArrayList>(this,PacketBuffer.IndexOfItem<System.Collections.ArrayList,object>(this,element,877,834),33,72);
            }
            return result;
        }

        internal virtual void RemoveIndex(int index)
        {
            YY.l<System.Collections.ArrayList>(this,index,803,842);
        }

        /// <summary>
        /// The cursor holds this list itself rather than a copy, so changes made while iterating
        /// affect what NextItem returns.
        /// </summary>
        public ArrayListCursor CreateCursor(){return new ArrayListCursor(this);}

        /// <summary>
        /// Elements are joined with ", " inside square brackets through Convert.ToString, which
        /// turns null into an empty string, so a null middle slot shows as "[a, , b]".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb=new System.Text.StringBuilder();
            ThreadSignaling.D<System.Text.StringBuilder>(sb,'[','͕','͙');for(int i=0; i < Count; i++)
            {
                BitInput.a<string,System.Text.StringBuilder>(sb,(i > 0?", ":"") + Convert.ToString(Ob.K<System.Collections.ArrayList>(this,i,658,644)),34,60);
            }
            sb.Append(']');
            return(string)(object)sb.ToString();
        }

        /// <summary>
        /// Uses the ICollection constructor, so the list is new but holds the same element
        /// references, and the result stays a TrackedArrayList.
        /// </summary>
        public override object Clone()
        {
            object clone=new TrackedArrayList(this);
            return clone;
        }

        /// <summary>
        /// Returns the algorithm's Key property; check1 and check2 are unused.
        /// </summary>
        internal static byte[] GetHashKey<T0>(T0 algorithm,int check1,int check2)
            where T0:System.Security.Cryptography.KeyedHashAlgorithm
        {
            return algorithm.Key;
        }

        /// <summary>
        /// Indexes the collection directly, so an index outside 0 to Count minus one throws from
        /// the indexer; check1 and check2 are unused.
        /// </summary>
        internal static System.Security.Cryptography.X509Certificates.X509Certificate2 GetCertificateAt<T0>(T0 certificates,
            int index,short check1,char check2)where T0:System.Security.Cryptography.X509Certificates.X509Certificate2Collection
        {
            return certificates[index];
        }

        /// <summary>
        /// Holder for two OidNameMap references with no behaviour of its own; both fields start
        /// null.
        /// </summary>
        internal sealed class Link
        {
            internal OidNameMap First;
            internal OidNameMap Second;

            internal Link(){}
        }
    }

    class TypedArrayList<ca>:System.Collections.ArrayList
    {
        public TypedArrayList():base(){}

        public TypedArrayList(System.Collections.ICollection col):base(col){}

        public TypedArrayList(int num):base(num){}

        /// <summary>
        /// Declared with new, so it hides the ArrayList.Count property; inside this class
        /// base.Count is written where the property is meant, as in TrimTo and ToString.
        /// </summary>
        internal new int Count(){return NativeHelpers.CountList<System.Collections.ArrayList>(this,725,'˫');}

        /// <summary>
        /// Same shrink-or-pad rule as TrackedArrayList.TrimTo. Padding stores null, so when ca is a
        /// value type, a later GetAt or ItemAt on such a slot throws at the cast.
        /// </summary>
        internal void TrimTo(int index)
        {
            if(index < NativeHelpers.CountList<System.Collections.ArrayList>(this,253,'Ã'))
            {
                DecryptorTransform.k<System.Collections.ArrayList>(this,index,NativeHelpers.CountList<System.Collections.ArrayList>(this,969,'Ϸ') - index,258,'Ž');
            }
            else
            {
                while(index > base.Count)
                {
                    CollectionHelper.K<System.Collections.ArrayList,object>(this,null,197,182);
                }
            }
        }

        internal virtual void InsertItem(ca element,int index)
        {
            HmacSha1.U<System.Collections.ArrayList,object>(this,index,element,520,590);
        }

        internal virtual void AppendItem(ca element)
        {
            CollectionHelper.K<System.Collections.ArrayList,object>(this,element,370,257);
        }

        internal virtual void AppendRange(System.Collections.ICollection arg0)
        {
            AttributeSetOfValues.AddAll<System.Collections.ICollection,System.Collections.ArrayList>(this,arg0,39,115);
        }

        internal virtual void InsertAt(int index,ca element){InsertItem(element,index);}

        /// <summary>
        /// Unlike TrackedArrayList.InsertAtPosition, this takes the element first and calls
        /// Pkcs12AttributeSet.InsertAt itself instead of forwarding.
        /// </summary>
        internal virtual void InsertAtPosition(ca element,int index)
        {
            Pkcs12AttributeSet.InsertAt<System.Collections.ArrayList,object>(this,index,element,652,'ʏ');
        }

        /// <summary>
        /// Throws a plain System.Exception on an empty list; otherwise casts the element at count
        /// minus one to ca without removing it.
        /// </summary>
        internal ca PeekLast()
        {
            if(NativeHelpers.CountList<System.Collections.ArrayList>(this,59,'\u0005') == 0)
            {
                throw new System.Exception();
            }
            return (ca)this[NativeHelpers.CountList<System.Collections.ArrayList>(this,407,'Ʃ') - 1];
        }

        internal bool IsEmpty(){return NativeHelpers.CountList<System.Collections.ArrayList>(this,266,'Ĵ') == 0;}

        internal ca GetAt(int index){return(ca)Ob.K<System.Collections.ArrayList>(this,index,998,1008);}

        internal ca ItemAt(int index){return(ca)Ob.K<System.Collections.ArrayList>(this,index,133,147);}

        internal virtual bool TryRemoveItem(ca element)
        {
            int index=PacketBuffer.IndexOfItem<System.Collections.ArrayList,object>(this,element,742,713);
            bool result=!(index == -1);
            if(result)
            {
                YY.l<System.Collections.ArrayList>(this,PacketBuffer.IndexOfItem<System.Collections.ArrayList,object>(this,element,729,758),164,205);
            }
            return result;
        }

        /// <summary>
        /// Declared new, so it replaces ArrayList.RemoveAt only when called through a
        /// TypedArrayList reference; TakeAt calls this version.
        /// </summary>
        internal new virtual void RemoveAt(int index){YY.l<System.Collections.ArrayList>(this,index,25,112);}

        public ArrayListCursor CreateCursor(){return new ArrayListCursor(this);}

        public override string ToString()
        {
            System.Text.StringBuilder sb=new System.Text.StringBuilder();
            ThreadSignaling.D<System.Text.StringBuilder>(sb,'[','ǀ','ǌ');for(int i=0; i < base.Count; i++)
            {
                BitInput.a<string,System.Text.StringBuilder>(sb,(i > 0?", ":"") + Convert.ToString(Ob.K<System.Collections.ArrayList>(this,i,1012,994)),979,973);
            }
            sb.Append(']');
            return(string)(object)sb.ToString();
        }

        public override object Clone()
        {
            object clone=new TypedArrayList<ca>(this);
            return clone;
        }

        /// <summary>
        /// Reads the element before removing that index, so if the read throws, nothing is removed.
        /// </summary>
        public ca TakeAt(int index){ca element=this.ItemAt(index);
            RemoveAt(index);return element;
        }
    }

    sealed class NoMoreElementsException:System.Exception
    {
        internal NoMoreElementsException():base("No more elements."){}

        /// <summary>
        /// Passes the item to ArrayList.Contains as object; check1 and check2 are unused.
        /// </summary>
        internal static bool ContainsItem<T0,T1>(T1 list,T0 item,short check1,char check2)where T1:System.Collections.ArrayList
        {
            return list.Contains((object)item);
        }
    }
}
