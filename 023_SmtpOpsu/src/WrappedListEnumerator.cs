using System;
using System.Collections;
using System.Collections.Generic;

namespace SmtpOpsu
{
	public class WrappedListEnumerator<T> : IEnumerator<T>, IDisposable, IEnumerator
	{
		private WrappedList<T> _list;

		private int _position;

		private T _current;

		public WrappedListEnumerator(WrappedList<T> list)
		{
			_list = list;
			_position = -1;
			_current = default(T);
		}

		public bool MoveNext()
		{
			_position = _position + 1;
			if (_position < _list.GetCount())
			{
				_current = _list[_position];
				return true;
			}
			return false;
		}

		public void Reset()
		{
			_position = -1;
		}

		void IDisposable.Dispose()
		{
		}

		public T Current => _current;

		object IEnumerator.Current => Current;
	}
}
