/*
 * Writes a byte buffer to a new file on Windows through CreateFile and WriteFile with
 * write-through and no buffering, which bypasses the system file cache. Callers get a buffer from
 * Allocate, fill its Memory, pass it to WriteToFile and then dispose it. The aligned path writes
 * the whole 2 MB-rounded length in one call, then reopens the file with FileStream and trims it to
 * the requested size. A pool-backed buffer takes a plain FileStream write instead.
 */
using System;
using System.Buffers;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Linq;

namespace EngineUtils
{
    /// <summary>
    /// Sets up and performs the fastest write to disk possible
    /// Writes faster than FileStream.Write or File.WriteAllBytes
    /// </summary>
    public class FastFileWriterWin
    {
        /// <summary>
        /// The class keeps no instance state, so this one instance can serve all callers.
        /// </summary>
        public static FastFileWriterWin Shared = new FastFileWriterWin();

        // Explicitly discourage a user of allocating a buffer different from current class
        //  Instance member class type is narrower than the factory method argument type 
        public interface IBuffer : IDisposable
        {
            /// <summary>
            /// Holds exactly the requested bytes; for an aligned buffer this is shorter than
            /// AlignedLength unless the size is a 2 MB multiple.
            /// </summary>
            Memory<byte> Memory { get; }
            /// <summary>
            /// Number of bytes the aligned write sends to disk: the requested size rounded up to
            /// whole 2 MB blocks.
            /// </summary>
            int AlignedLength { get; }
        }
        /// <summary>
        /// The caller owns the returned buffer and must dispose it to free its unmanaged block.
        /// </summary>
        public IBuffer Allocate(int size)
        {
            return new AlignedBuffer(size);
        }

        /// <summary>
        /// Chooses the write path by the buffer's concrete type; any other IBuffer implementation
        /// is rejected with ArgumentException.
        /// </summary>
        public void WriteToFile(string filename, IBuffer buffer)
        {
            if (buffer is AlignedBuffer aligned)
            {
                WriteAlignedBufferToFile(filename, aligned);
            }
            else if (buffer is MemoryPoolBuffer pooled)
            {
                WritePoolBufferToFile(filename, pooled);
            }
            else
            {
                throw new ArgumentException("Unsupported buffer type " + buffer.GetType().Name, nameof(buffer));
            }
        }

        private void WritePoolBufferToFile(string filename, MemoryPoolBuffer buffer)
        {
            using (var file = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // TryGetArray fails unless the memory is backed by a managed array.
                if (!MemoryMarshal.TryGetArray<byte>(buffer.Memory, out var segment))
                    throw new ArgumentException("Failed to obtain array of image file data.", nameof(buffer));

                // Writes segment.Count bytes, which is the full rented length and can exceed the
                // size passed to the constructor.
                file.Write(segment.Array, 0, segment.Count);
            }
        }

        private unsafe void WriteAlignedBufferToFile(string filename, AlignedBuffer alignedBuffer)
        {
            // New makes CreateFile fail if the file already exists, which surfaces as the
            // IOException below; NoBuffering needs sector-aligned buffers, which the 2 MB rounding
            // satisfies.
            using (SafeFileHandle fileHandle =  PInvokes.CreateFile(filename,
                    PInvokes.EFileAccess.GenericWrite,
                    PInvokes.EFileShare.Write,
                    IntPtr.Zero,
                    PInvokes.ECreationDisposition.New,

                    // WriteThrough is important. It tells Windows not to cache file data in system memory.
                    PInvokes.EFileAttributes.Write_Through | PInvokes.EFileAttributes.NoBuffering,

                    IntPtr.Zero))
            {
                // CreateFile reports failure as an invalid handle, so the Win32 error is read
                // right after the call.
                if (fileHandle.IsInvalid)
                    throw new IOException($"Failed to create {filename}. Error {Marshal.GetLastWin32Error()}", Marshal.GetHRForLastWin32Error());

                // This Memory comes from AlignedBuffer.GetSpan, so its span starts at the aligned
                // pointer and has the requested length.
                Memory<byte> memory = alignedBuffer.Memory;
                // The block is unmanaged and never moves; fixed only yields a raw pointer for the
                // padding clear and WriteFile.
                fixed (byte* ptrToMemory = &memory.Span.GetPinnableReference())
                {
                    // NoBuffering requires sector-aligned address and length, so the whole aligned
                    // length is written with zeroed padding; the file is cut back to the requested
                    // size afterwards.
                    var nNumberOfBytesToWrite = alignedBuffer.AlignedLength;
                    new Span<byte>(ptrToMemory + memory.Length, nNumberOfBytesToWrite - memory.Length).Clear();
                    // the use of the ALIGNED size - filesystem wants any multiple of 512 bytes( but can be configured up to 4096)
                    bool written = PInvokes.WriteFile(fileHandle.DangerousGetHandle(),
                        new IntPtr(ptrToMemory),
                        nNumberOfBytesToWrite,
                        out var numBytesWrittenTemp,
                        IntPtr.Zero);
                    if (!written || nNumberOfBytesToWrite != numBytesWrittenTemp)
                        throw new IOException($"Failed to write data to {filename} (isWritten = {written}). Error {Marshal.GetLastWin32Error()}", Marshal.GetHRForLastWin32Error());
                }
            }
            // Runs only after the unbuffered handle is closed, because opening with FileShare.None
            // while it is open would be a sharing violation. For example, 4,194,304 written bytes
            // are cut back to the 3,000,000 requested.
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Write, FileShare.None))
                file.SetLength(alignedBuffer.Memory.Length);
        }

        /// <summary>
        /// Memory manager over unmanaged memory with a 2 MB-aligned start; Memory exposes only the
        /// requested length of the larger block.
        /// </summary>
        private sealed class AlignedBuffer: MemoryManager<byte>, IBuffer
        {
            private readonly IntPtr _allocatedPointer;
            private unsafe readonly byte* _alignedPointer;
            private readonly int _length;
            private readonly int _alignedLength;

            private const int BytesPerSector = 2097152;// 2048 * 1024; For SDHC cards 2MB cluster is the most optimal

            public unsafe AlignedBuffer(int size)
            {
                // Example: size 3,000,000 rounds up to 4,194,304, which is two whole 2 MB blocks.
                _alignedLength = RoundUpSize(size, BytesPerSector);

                // One extra block is allocated because rounding the start up can skip up to 2 MB -
                // 1 bytes, and the aligned length must still fit after that.
                _allocatedPointer = Marshal.AllocHGlobal(_alignedLength + BytesPerSector);
                _alignedPointer = (byte*)RoundUpPtr(_allocatedPointer, BytesPerSector).ToPointer();
                _length = size; // Actual size
            }

            public int AlignedLength => _alignedLength;

            /// <summary>
            /// Only the first _length bytes are exposed; the padding stays outside every span until
            /// the write clears it.
            /// </summary>
            public override unsafe Span<byte> GetSpan()
            {
                return new Span<byte>(_alignedPointer, _length);
            }

            /// <summary>
            /// No GCHandle is needed because unmanaged memory never moves; indexes outside the
            /// requested length are rejected.
            /// </summary>
            public override unsafe MemoryHandle Pin(int elementIndex = 0)
            {
                if (elementIndex < 0 || elementIndex >= _length)
                    throw new ArgumentOutOfRangeException(nameof(elementIndex));

                return new MemoryHandle(_alignedPointer + elementIndex);
            }

            public override void Unpin()
            {
                // NOP
            }

            /// <summary>
            /// FreeHGlobal must get the pointer that AllocHGlobal returned, not the aligned one.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                Marshal.FreeHGlobal(_allocatedPointer);
            }

        }

        /// <summary>
        /// Pool-backed buffer rented from MemoryPool&lt;byte&gt;.Shared; disposing it returns the
        /// memory to the pool.
        /// </summary>
        private sealed class MemoryPoolBuffer: IBuffer
        {
            private readonly IMemoryOwner<byte> _memoryOwner;

            public MemoryPoolBuffer(int size)
            {
                // Rent can hand out more than size bytes, so Memory and AlignedLength both report
                // the rented length.
                _memoryOwner = MemoryPool<byte>.Shared.Rent(size);
            }
            public Memory<byte> Memory => _memoryOwner.Memory;
            public int AlignedLength => _memoryOwner.Memory.Length;

            public void Dispose()
            {
                _memoryOwner.Dispose();
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The finalizer returns the rented memory if the owner never disposed the buffer.
            /// </summary>
            ~MemoryPoolBuffer()
            {
                Dispose();
            }
        }
        
        private static class PInvokes
        {
            /// <summary>
            /// CharSet.Auto selects the Unicode CreateFile on current Windows, and SetLastError
            /// lets Marshal.GetLastWin32Error read the failure.
            /// </summary>
            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern SafeFileHandle CreateFile(string lpFileName, EFileAccess dwDesiredAccess, EFileShare dwShareMode, IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition, EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool WriteFile(IntPtr hFile, IntPtr lpBuffer, int nNumberOfBytesToWrite, out int lpNumberOfBytesWritten, IntPtr lpOverlapped);

            public enum ECreationDisposition : uint
            {
                New = 1,
                CreateAlways = 2,
                OpenExisting = 3,
                OpenAlways = 4,
                TruncateExisting = 5
            }

            [Flags]
            public enum EFileAccess : uint
            {
                //
                // Standart Section
                //

                AccessSystemSecurity = 0x1000000,   // AccessSystemAcl access type
                MaximumAllowed = 0x2000000,     // MaximumAllowed access type

                Delete = 0x10000,
                ReadControl = 0x20000,
                WriteDAC = 0x40000,
                WriteOwner = 0x80000,
                Synchronize = 0x100000,

                StandardRightsRequired = 0xF0000,
                StandardRightsRead = ReadControl,
                StandardRightsWrite = ReadControl,
                StandardRightsExecute = ReadControl,
                StandardRightsAll = 0x1F0000,
                SpecificRightsAll = 0xFFFF,

                FILE_READ_DATA = 0x00000001,    // file & pipe
                FILE_LIST_DIRECTORY = 0x00000001,   // directory

                FILE_WRITE_DATA = 0x00000002,   // file & pipe
                FILE_ADD_FILE = 0x00000002,     // directory

                FILE_APPEND_DATA = 0x00000004,  // file
                FILE_ADD_SUBDIRECTORY = 0x00000004, // directory
                FILE_CREATE_PIPE_INSTANCE = 0x00000004, // named pipe

                FILE_READ_EA = 0x00000008,  // file & directory
                FILE_WRITE_EA = 0x00000010, // file & directory

                FILE_EXECUTE = 0x00000020,  // file
                FILE_TRAVERSE = 0x00000020, // directory

                FILE_DELETE_CHILD = 0x00000040, // directory

                FILE_READ_ATTRIBUTES = 0x00000080,  // all

                FILE_WRITE_ATTRIBUTES = 0x00000100, // all

                //
                // Generic Section
                //

                GenericRead = 0x80000000,
                GenericWrite = 0x40000000,
                GenericExecute = 0x20000000,
                GenericAll = 0x10000000,

                SPECIFIC_RIGHTS_ALL = 0x0000FFFF,
                FILE_ALL_ACCESS =
                StandardRightsRequired |
                Synchronize |
                0x1FF,

                FILE_GENERIC_READ =
                StandardRightsRead |
                FILE_READ_DATA |
                FILE_READ_ATTRIBUTES |
                FILE_READ_EA |
                Synchronize,

                FILE_GENERIC_WRITE =
                StandardRightsWrite |
                FILE_WRITE_DATA |
                FILE_WRITE_ATTRIBUTES |
                FILE_WRITE_EA |
                FILE_APPEND_DATA |
                Synchronize,

                FILE_GENERIC_EXECUTE =
                StandardRightsExecute |
                FILE_READ_ATTRIBUTES |
                FILE_EXECUTE |
                Synchronize
            }

            [Flags]
            public enum EFileShare : uint
            {
                None = 0x00000000,
                Read = 0x00000001,
                Write = 0x00000002,
                Delete = 0x00000004
            }

            /// <summary>
            /// Low members are file attributes and high members are CreateFile flags; both share
            /// the dwFlagsAndAttributes argument.
            /// </summary>
            [Flags]
            public enum EFileAttributes : uint
            {
                Readonly = 0x00000001,
                Hidden = 0x00000002,
                System = 0x00000004,
                Directory = 0x00000010,
                Archive = 0x00000020,
                Device = 0x00000040,
                Normal = 0x00000080,
                Temporary = 0x00000100,
                SparseFile = 0x00000200,
                ReparsePoint = 0x00000400,
                Compressed = 0x00000800,
                Offline = 0x00001000,
                NotContentIndexed = 0x00002000,
                Encrypted = 0x00004000,
                Write_Through = 0x80000000,
                Overlapped = 0x40000000,
                /// <summary>
                /// Bypasses the system cache, so the buffer address, write length and file offset
                /// must be sector multiples.
                /// </summary>
                NoBuffering = 0x20000000,
                RandomAccess = 0x10000000,
                SequentialScan = 0x08000000,
                DeleteOnClose = 0x04000000,
                BackupSemantics = 0x02000000,
                PosixSemantics = 0x01000000,
                OpenReparsePoint = 0x00200000,
                OpenNoRecall = 0x00100000,
                FirstPipeInstance = 0x00080000
            }
        }

        /// <summary>
        /// Rounds up to the next multiple of a power of two by adding powOf2 - 1 and masking off
        /// the low bits; value + powOf2 - 1 must fit in an int.
        /// </summary>
        private static int RoundUpSize(int value, int powOf2)
        {
            return (value + powOf2 - 1) & ~(powOf2 - 1);
        }

        /// <summary>
        /// Same rounding applied to an address, done in ulong so the mask covers the full pointer
        /// width; for example, with 4096, address 5000 becomes 8192.
        /// </summary>
        private static unsafe IntPtr RoundUpPtr(IntPtr allocated, int powOf2)
        {
            var numVal = (ulong)allocated.ToPointer();
            var powOf2Mask = (ulong)powOf2 - 1;
            return new IntPtr((void*)((numVal + powOf2Mask) & ~powOf2Mask));
        }
    }
}
