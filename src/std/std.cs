/*
 * Declares fixed-size native structures. NativeBlock's assign and destroy operations forward to
 * Module1 routines, and NativeToken's Assign does nothing.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace std 
{
  /// <summary>
  /// Size=28 has to match the native layout, since these structs are handled only through pointers.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size=28)]
  [MiscellaneousBits(64), DebugInfoInPDB, NativeCppClass, UnsafeValueType]
  internal struct NativeBlock 
  {
    [SpecialName]
    public static unsafe void Assign(NativeBlock* i, NativeBlock* s)
    {
      Module1.ry(i, s);
    }

    [SpecialName]
    public static unsafe void Destroy(NativeBlock* i)
    {
      Module1.sa(i);
    }
  }

  [DebugInfoInPDB, MiscellaneousBits(64), NativeCppClass]
  internal struct NativeToken
  {
    [SpecialName]
    public static unsafe void Assign(NativeToken* i, NativeToken* s)
    {
    }
  }
}
