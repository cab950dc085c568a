/*
 * Presents a raw pointer and a length as Memory<T>, so native buffers can be handed out as Memory
 * and Span. It owns nothing, because Unpin and Dispose do nothing, so the pointed-to memory must
 * outlive every Memory or Span taken from it.
 */
using System;
using System.Buffers;
using System.Runtime.InteropServices;

namespace ImageEngine
{
    internal sealed unsafe class UnmanagedMemoryManager<T> : MemoryManager<T>
        where T : unmanaged
    {
        private readonly T* _pointer;
        private readonly Int32 _length;

        public UnmanagedMemoryManager(Span<T> span)
        {
            fixed (T* pointer = &MemoryMarshal.GetReference(span))
            {
                _pointer = pointer;
                _length = span.Length;
            }
        }

        public UnmanagedMemoryManager(T* pointer, Int32 length)
        {
            if (length < 0) {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            _pointer = pointer;
            _length = length;
        }

        public override Span<T> GetSpan()
        {
            return new Span<T>(_pointer, _length);
        }
        
        public override MemoryHandle Pin(Int32 elementIndex = 0)
        {
            // An index equal to the length is refused, so a zero-length buffer cannot be pinned at
            // all; the returned handle only carries the offset pointer.
            if(elementIndex < 0 || elementIndex >= _length) {
                throw new ArgumentOutOfRangeException(nameof(elementIndex));
            }

            return new MemoryHandle(_pointer + elementIndex);
        }

        public override void Unpin() { }

        protected override void Dispose(Boolean disposing) { }
    }
}
