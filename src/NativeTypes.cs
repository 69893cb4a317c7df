using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// co, cp and cs each hold a GCHandle as a 32-bit value.
[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
internal struct co
{
}

[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
internal struct cp
{
}

[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
internal struct cs
{
}

/// <summary>
/// A list: its head node pointer at offset 4 and its count at offset 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass]
internal struct at
{
}

/// <summary>
/// A list node: its next node pointer at offset 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=12), NativeCppClass]
internal struct av
{
}

/// <summary>
/// A native attribute: its tag at offset 0, the two letters of its VR at 4, its value's length
/// at 8 and a pointer to its value bytes in unmanaged memory at 16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass]
internal struct ATTRIBUTE_CLASS
{
}

/// <summary>
/// A data attribute, which begins with its ATTRIBUTE_CLASS.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass]
internal struct DCM_ATTRIBUTE_CLASS
{
}
