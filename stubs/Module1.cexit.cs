// Stand-in for the C runtime's exit cleanup, which is outside code: it flushes the console streams.
using System;

internal partial class Module1
{
  internal static void _cexit()
  {
    Console.Out.Flush();
    Console.Error.Flush();
  }
}
