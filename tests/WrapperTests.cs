/*
 * Tests the runtime's start and stop and a start that fails inside DllMain. It also tests adding,
 * removing and disposing items in MDisposableResources' list, pixel attribute comparison, and
 * NativeBlock text copies. The tests share static state, so they run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Attribute = DvtkData.Dimse.Attribute;
using Wrappers;
using Xunit;

// The runtime tests share the module's static state and MDisposableResources' list.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WrapperTests
{
    class Recorder : IDisposable
    {
        readonly List<string> log;
        readonly string name;

        public Recorder(List<string> log, string name)
        {
            this.log = log;
            this.name = name;
        }

        public void Dispose() => log.Add(name);
    }

    [Fact]
    public void StartAndStopRunTheModuleAndItsExitCleanup()
    {
        var log = new List<string>();
        MDisposableResources.AddDisposable(new Recorder(log, "a"));
        // An item registered before start survives minitialize and is disposed by mterminate.
        Assert.Equal(0, CrtWrapper.minitialize());
        Assert.Empty(log);
        Assert.Equal(0, CrtWrapper.mterminate());
        Assert.Equal(new[] { "a" }, log);
    }

    [Fact]
    public void StartInsideDllMainReportsTheDefaultAppDomainStage()
    {
        // ke is saved to show that the failed start leaves the appdomain count unchanged.
        int domains = Module1.ke;
        TextWriter console = Console.Out;
        var output = new StringWriter();
        // With this reason set, minitialize returns 1 and prints the stage message; the finally
        // restores the unset value so later tests start normally.
        Module1.__native_dllmain_reason = 1;
        try
        {
            // Output is captured here and the console is restored in the finally, even if the
            // assertion fails.
            Console.SetOut(output);
            Assert.Equal(1, CrtWrapper.minitialize());
        }
        finally
        {
            Console.SetOut(console);
            Module1.__native_dllmain_reason = uint.MaxValue;
        }
        Assert.Contains("initialize the default appdomain", output.ToString());
        Assert.Equal(domains, Module1.ke);
    }

    [Fact]
    public void DisposeDisposesTheRemainingItemsOnceInOrder()
    {
        var log = new List<string>();
        var removed = new Recorder(log, "b");
        MDisposableResources.AddDisposable(new Recorder(log, "a"));
        MDisposableResources.AddDisposable(removed);
        MDisposableResources.AddDisposable(new Recorder(log, "c"));
        // The removed item is never disposed, and the second Dispose adds nothing, so each
        // remaining item is disposed once, in registration order.
        MDisposableResources.RemoveDisposable(removed);
        MDisposableResources.Dispose();
        MDisposableResources.Dispose();
        Assert.Equal(new[] { "a", "c" }, log);
    }

    [Fact]
    public void ComparePixelAttributesComparesTagVrAndValueBytes()
    {
        var pixels = new Attribute(0x7FE00010, "OB", new byte[] { 1, 2, 3 });
        Assert.True(MAttributeUtilities.ComparePixelAttributes(pixels, new Attribute(0x7FE00010, "OB", new byte[] { 1, 2, 3 })));
        Assert.False(MAttributeUtilities.ComparePixelAttributes(pixels, new Attribute(0x7FE00010, "OB", new byte[] { 1, 2, 4 })));
        // A shorter value fails on its length before any bytes are compared.
        Assert.False(MAttributeUtilities.ComparePixelAttributes(pixels, new Attribute(0x7FE00010, "OB", new byte[] { 1, 2 })));
        Assert.False(MAttributeUtilities.ComparePixelAttributes(pixels, new Attribute(0x7FE00011, "OB", new byte[] { 1, 2, 3 })));
        Assert.False(MAttributeUtilities.ComparePixelAttributes(pixels, new Attribute(0x7FE00010, "OW", new byte[] { 1, 2, 3 })));
        // A null value is reported as equal, while a null attribute throws.
        Assert.True(MAttributeUtilities.ComparePixelAttributes(pixels, new Attribute(0x7FE00010, "OB", null)));
        Assert.Throws<ArgumentNullException>(() => MAttributeUtilities.ComparePixelAttributes(pixels, null));
    }

    [Fact]
    public unsafe void NativeBlockAssignmentCopiesTheText()
    {
        std.NativeBlock s = default, t = default;
        Module1.AssignAnsiString("pixel", &s);
        std.NativeBlock.Assign(&t, &s);
        // Assigning a block to itself must leave its text intact.
        std.NativeBlock.Assign(&t, &t);
        // s is destroyed before t is read, which shows that t holds its own copy of the text.
        std.NativeBlock.Destroy(&s);
        Assert.Equal("pixel", new string(*(sbyte**) ((byte*) &t + 4)));
        std.NativeBlock.Destroy(&t);
        // A destroyed block is zeroed, so its length reads 0.
        Assert.Equal(0, *(int*) ((byte*) &t + 20));
    }
}
