/*
 * Enumerates a JavaArrayList by index so it can be used with foreach.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MelmeTro.core.j2cs {
    public class JavaArrayListEnum<T> : IEnumerator<T>
    {
        JavaArrayList<T> _list;
        int curIndex = -1;
        T cur = default(T);

        public JavaArrayListEnum(JavaArrayList<T> item)
        {
            _list = item;
            Reset();
        }

        public bool MoveNext()
        {
            // Size() is read on every call, so items added during enumeration are still visited.
            // After the end, Current keeps the last element.
            if (++curIndex >= _list.Size())
                return false;
            else
                cur = _list[curIndex];

            return true;
        }

        public void Reset()
        {
            // Only the index is reset; Current keeps its old value until the next MoveNext.
            curIndex = -1;
        }

        void IDisposable.Dispose() { }

        object IEnumerator.Current
        {
            get { return this.Current; }
        }

        public T Current
        {
            get { return cur; }
        }
    }
}
