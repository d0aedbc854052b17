namespace BelbeVo
{
    /// <summary>
    /// Keeps the last Capacity items; index 0 is the oldest.
    /// </summary>
    public class CyclicBuffer<T>
    {
        private readonly T[] _items;
        private int _start;

        public int Size { get; private set; }

        public CyclicBuffer(int capacity)
        {
            _items = new T[capacity];
        }

        public T this[int index] => _items[(_start + index) % _items.Length];

        /// <summary>
        /// Returns true once the buffer is full.
        /// </summary>
        public bool Add(T item)
        {
            if (Size < _items.Length)
            {
                _items[Size++] = item;
            }
            else
            {
                _items[_start] = item;
                _start = (_start + 1) % _items.Length;
            }

            return Size == _items.Length;
        }
    }
}
