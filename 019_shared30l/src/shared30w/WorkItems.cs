using System.Data.SqlClient;
using System.Web;
using System.Web.Mail;
using System.Resources;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using MelmeTro;
using MelmeTro.FeedOps;
using MelmeTro.FileOps;

namespace shared30w
{
    ///////////////////////////////////////////////////////////////////////////   
    internal sealed class ObjectStack
    {
        /////////////////////////////////////////////////////// PUBLIC ///////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////////////////////
        public void Push(object obj)
        {
            alMixed.Add(obj);
            _count++;
        }
        ///////////////////////////////////////////////////////////////////////////
        public object Pop()
        {
            object obj = alMixed[_count - 1];
            alMixed.RemoveAt(_count - 1);
            _count--;

            return obj;
        }
        ///////////////////////////////////////////////////////////////////////////
        public int Depth() { return _count; }
        ///////////////////////////////////////////////////////////////////////////
        public object Peek()
        {
            return alMixed[_count - 1];
        }
        ///////////////////////////////////////////////////////////////////////////
        public object ItemAt(int idx)
        {
            return alMixed[idx];
        }
        ///////////////////////////////////////////////////////////////////////////
        public void SetAt(object obj, int idx)
        {
            alMixed.RemoveAt(idx);
            alMixed.Insert(idx, obj);
        }
        ///////////////////////////////////////////////////////////////////////////
        public object GetAt(int idx)
        {
            return alMixed[idx];
        }
        ///////////////////////////////////////////////////////////////////////////
        public void Replace(int idx, object obj)
        {
            alMixed[idx] = obj;
        }
        ///////////////////////////////////////////////////////////////////////////
        public void Clear() 
        {
            alMixed.Clear();
            _count = 0;
        }

        /////////////////////////////////////////////////////// PRIVATE ///////////////////////////////////////////////////////

        // container
        private ArrayList alMixed = new ArrayList();

        private int _count = 0;

        ///////////////////////////////////////////////////////////////////////////
        internal sealed class SourceInfo
        {
            internal int Line;
            internal int Column;
            internal int Position;
            internal int Length;
            internal string Name;
            internal string Value;

            internal SourceInfo()
            {
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        [StructLayout(LayoutKind.Auto)]
        internal struct TokenValue
        {
            internal char Kind;
            internal string Text;
        }
    }
    
    internal class TypedStack<T>
    {
        /////////////////////////////////////////////////////// PUBLIC ///////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////////////////////
        public void Push(T obj)
        {
            alMixed.Add(obj);
            _count++;
        }
        ///////////////////////////////////////////////////////////////////////////
        public T Pop()
        {
            T obj = alMixed[_count - 1];
            alMixed.RemoveAt(_count - 1);
            _count--;

            return obj;
        }
        ///////////////////////////////////////////////////////////////////////////
        public int Size() { return _count; }
        ///////////////////////////////////////////////////////////////////////////
        public T Peek()
        {
            return alMixed[_count - 1];
        }
        ///////////////////////////////////////////////////////////////////////////
        public T GetAt(int idx)
        {
            return alMixed[idx];
        }
        ///////////////////////////////////////////////////////////////////////////
        public void SetAt(T obj, int idx)
        {
            alMixed[idx] = obj;
        }
        ///////////////////////////////////////////////////////////////////////////
        public void Replace(int idx, T obj)
        {
            alMixed[idx] = obj;
        }
        ///////////////////////////////////////////////////////////////////////////
        public void Clear()
        {
            alMixed.Clear();
            _count = 0;
        }
        ///////////////////////////////////////////////////////////////////////////
        public bool IsEmpty()
        {
            return alMixed.Count == 0;
        }

        /////////////////////////////////////////////////////// PRIVATE ///////////////////////////////////////////////////////

        // container
        private List<T> alMixed = new List<T>();

        private int _count = 0;
    }
    /////////////////////////////////////////////////////////////////////////////////
}
