using System.Runtime.InteropServices;

namespace Dorsabex.CommonDotnet
{
    /// <summary>
    /// An unmanaged buffer of a fixed byte size that native calls write into; Dispose frees it.
    /// </summary>
    internal sealed class MemoryPointer : IDisposable
    {
        private readonly nint _pointer;

        public MemoryPointer(int size)
        {
            _pointer = Marshal.AllocHGlobal(size);
        }

        public static implicit operator nint(MemoryPointer memoryPointer) => memoryPointer._pointer;

        /// <summary>
        /// Reads the NUL-terminated text in the buffer.
        /// </summary>
        public string GetString()
        {
            return Marshal.PtrToStringAnsi(_pointer) ?? string.Empty;
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(_pointer);
        }
    }
}
