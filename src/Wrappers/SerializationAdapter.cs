using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Wrappers
{
    /// <summary>
    /// Keeps the GCHandles of its serialization target at offset 0x1c and its counting target at 0x20.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=0x24), NativeCppClass]
    internal struct SerializationAdapter
    {
    }

    public interface ISerializationTarget
    {
        bool Paused { get; set; }
    }

    public interface ICountingTarget
    {
        void Init();
    }
}
