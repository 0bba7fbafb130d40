// Engine stand-in: UnityEngine.InputSystem.Utilities.ReadOnlyArray<T> (the Input System's read-only view of an
// array, returned by PlayerInput.all, devices, allControls, bindings and the like).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] _array;
        /// <summary>
        /// This is always 0 here, because the stub has only the whole-array constructor. The Input
        /// System's ReadOnlyArray can also view a slice of an array, given a start index and a
        /// length.
        /// </summary>
        private readonly int _offset;
        private readonly int _count;

        public ReadOnlyArray(TValue[] array)
        {
            _array = array;
            _offset = 0;
            _count = array == null ? 0 : array.Length;
        }

        public int Count
        {
            get { return _count; }
        }

        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= _count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return _array[_offset + index];
            }
        }

        public TValue[] ToArray()
        {
            var result = new TValue[_count];
            if (_count > 0)
                Array.Copy(_array, _offset, result, 0, _count);
            return result;
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(_array, _offset, _count);
        }

        IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return "ReadOnlyArray<" + typeof(TValue).Name + ">[" + _count + "]";
        }

        public struct Enumerator : IEnumerator<TValue>
        {
            private readonly TValue[] _array;
            private readonly int _offset;
            private readonly int _count;
            private int _index;

            internal Enumerator(TValue[] array, int offset, int count)
            {
                _array = array;
                _offset = offset;
                _count = count;
                _index = -1;
            }

            public bool MoveNext()
            {
                if (_index < _count)
                    _index++;
                return _index < _count;
            }

            public void Reset()
            {
                _index = -1;
            }

            public TValue Current
            {
                get { return _array[_offset + _index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public void Dispose()
            {
            }
        }
    }
}
