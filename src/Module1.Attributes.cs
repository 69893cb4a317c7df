using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
  /// <summary>
  /// Returns a new native attribute filled from a, or null when a holds no value.
  /// </summary>
  internal static unsafe DCM_ATTRIBUTE_CLASS* ll(DvtkData.Dimse.Attribute a)
  {
    byte[] s = a.Value;
    if (s == null || s.Length == 0)
    {
      return null;
    }
    byte* i = (byte*) Marshal.AllocHGlobal(sizeof(DCM_ATTRIBUTE_CLASS));
    *(uint*) i = a.Tag;
    *(ushort*) (i + 4) = (ushort) (a.VR[0] | a.VR[1] << 8);
    *(int*) (i + 8) = s.Length;
    IntPtr t = Marshal.AllocHGlobal(s.Length);
    Marshal.Copy(s, 0, t, s.Length);
    *(IntPtr*) (i + 16) = t;
    return (DCM_ATTRIBUTE_CLASS*) i;
  }

  /// <summary>
  /// Returns 0 when both attributes have the same tag, VR and value bytes, and 1 otherwise.
  /// </summary>
  internal static unsafe int se(ATTRIBUTE_CLASS* i, int options, ATTRIBUTE_CLASS* reference)
  {
    byte* s = (byte*) i;
    byte* t = (byte*) reference;
    int length = *(int*) (s + 8);
    if (*(uint*) s != *(uint*) t || *(ushort*) (s + 4) != *(ushort*) (t + 4) || length != *(int*) (t + 8))
    {
      return 1;
    }
    byte* sv = *(byte**) (s + 16);
    byte* tv = *(byte**) (t + 16);
    for (int k = 0; k < length; k++)
    {
      if (sv[k] != tv[k])
      {
        return 1;
      }
    }
    return 0;
  }
}
