/*
 * Starts the wrapper runtime, builds two attributes from the hex arguments, and prints whether
 * they compare equal. It then registers a disposable and stops the runtime, printing each start
 * and stop result.
 */
using System;
using System.Linq;
using Wrappers;
using Attribute = DvtkData.Dimse.Attribute;

// Compares two pixel data attributes given as hex strings of their bytes: Example.exe 0a0b 0a0b
class Program
{
    class Resource : IDisposable
    {
        public void Dispose() => Console.WriteLine("resource disposed");
    }

    static Attribute PixelData(string hex)
    {
        // Each pair of hex digits becomes one byte, so "0a0b" gives {10, 11}. An odd last digit is
        // dropped because hex.Length / 2 rounds down.
        return new Attribute(0x7FE00010, "OB", Enumerable.Range(0, hex.Length / 2).Select(k => Convert.ToByte(hex.Substring(2 * k, 2), 16)).ToArray());
    }

    static void Main(string[] args)
    {
        Console.WriteLine("minitialize: " + CrtWrapper.minitialize());
        Console.WriteLine("equal: " + MAttributeUtilities.ComparePixelAttributes(PixelData(args[0]), PixelData(args[1])));
        MDisposableResources.AddDisposable(new Resource());
        Console.WriteLine("mterminate: " + CrtWrapper.mterminate());
    }
}
