using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace b
{
  /// <summary>
  /// Holds the GCHandle of the current stage's error message as a 32-bit value at offset 0.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
  internal struct LanguageSupport
  {
  }

  [StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
  internal struct cw
  {
  }

  internal class ThisModule
  {
  }
}
