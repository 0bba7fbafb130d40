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
        private readonly int _offset;
        private readonly int _count;

        public ReadOnlyArray(TValue[] array)
        {
            _array = array;
            _offset = 0;
            _count = array == null ? 0 : array.Length;
        }

        public ReadOnlyArray(TValue[] array, int index, int length)
        {
            _array = array;
            _offset = index;
            _count = length;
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

        public int IndexOf(Predicate<TValue> predicate)
        {
            for (int i = 0; i < _count; i++)
            {
                if (predicate(_array[_offset + i]))
                    return i;
            }
            return -1;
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

        public static implicit operator ReadOnlyArray<TValue>(TValue[] array)
        {
            return new ReadOnlyArray<TValue>(array);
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

    public static class ReadOnlyArrayExtensions
    {
        public static bool Contains<TValue>(this ReadOnlyArray<TValue> array, TValue value) where TValue : IEquatable<TValue>
        {
            for (int i = 0; i < array.Count; i++)
            {
                if (array[i].Equals(value))
                    return true;
            }
            return false;
        }

        public static bool ContainsReference<TValue>(this ReadOnlyArray<TValue> array, TValue value) where TValue : class
        {
            return IndexOfReference(array, value) != -1;
        }

        public static int IndexOfReference<TValue>(this ReadOnlyArray<TValue> array, TValue value) where TValue : class
        {
            for (int i = 0; i < array.Count; i++)
            {
                if (ReferenceEquals(array[i], value))
                    return i;
            }
            return -1;
        }
    }
}
