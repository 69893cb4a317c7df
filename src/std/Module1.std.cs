using System;
using System.Runtime.InteropServices;

// The std::string members. A NativeBlock keeps a pointer to its NUL-terminated text in unmanaged
// memory at offset 4, the text's length at 20 and its capacity at 24; a zeroed block is empty.
internal partial class Module1
{
  internal static unsafe void ry(std.NativeBlock* i, std.NativeBlock* s)
  {
    if (i != s)
    {
      AssignText(i, *(sbyte**) ((byte*) s + 4), *(int*) ((byte*) s + 20));
    }
  }

  internal static unsafe void sa(std.NativeBlock* i)
  {
    Marshal.FreeHGlobal(*(IntPtr*) ((byte*) i + 4));
    *i = default;
  }

  internal static unsafe void AssignFromString(std.NativeBlock* os, sbyte* i)
  {
    int s = 0;
    while (i[s] != 0)
    {
      s++;
    }
    AssignText(os, i, s);
  }

  internal static unsafe void AssignText(std.NativeBlock* os, sbyte* i, int length)
  {
    // The text is copied before the old one is freed.
    IntPtr t = Marshal.AllocHGlobal(length + 1);
    Buffer.MemoryCopy(i, (void*) t, length, length);
    ((byte*) t)[length] = 0;
    sa(os);
    *(IntPtr*) ((byte*) os + 4) = t;
    *(int*) ((byte*) os + 20) = length;
    *(int*) ((byte*) os + 24) = length;
  }
}
