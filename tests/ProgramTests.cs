using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using QuanoLia;
using Xunit;

public class ProgramTests
{
    // The program's own entry point, as `EC_FlashKbNotify ARGS` runs it; returns what it printed.
    static string Run(params string[] args)
    {
        // Capturing Console output lets each test compare the exact text the program printed.
        var output = new StringWriter();
        Console.SetOut(output);
        // Main is non-public, so it is found by reflection through its assembly-qualified type
        // name and invoked with the argument array.
        Type.GetType("EcFlashNotify.Program, EC_FlashKbNotify")
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { args });
        return output.ToString();
    }

    [Fact]
    public void WritesTheValueIntoTheEcRegister()
    {
        // Deleting the backing file gives each test a register space that reads as zero.
        File.Delete("ec_ram.bin");
        // A valid pair prints nothing, and the write is confirmed by reading register 0x10 back.
        Assert.Equal("", Run("0x10", "0x5A"));
        Assert.Equal(0x5A, new VelvirexEcRw().EcReadByte(0x10));
    }

    // The stand-in EC stays busy while EC_BUSY is set in the process's native environment.
    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
    [DllImport("libc")] static extern int unsetenv(string name);

    [Fact]
    public void FailsWhenTheEcStaysBusy()
    {
        File.Delete("ec_ram.bin");
        var ec = new VelvirexEcRw();
        setenv("EC_BUSY", "1", 1);
        try
        {
            // While busy, the write reports failure and a read returns 0xFF.
            Assert.False(ec.EcWriteByte(0x10, 0x5A));
            Assert.Equal(0xFF, ec.EcReadByte(0x10));
        }
        finally { unsetenv("EC_BUSY"); }
        // Once the variable is cleared, register 0x10 still reads 0, so the failed write changed
        // nothing.
        Assert.Equal(0, ec.EcReadByte(0x10));
    }

    [Theory]
    [InlineData("Please pass in two hexadecimal integer arguments", "0x10")]
    [InlineData("The first argument should start with '0x' or '0X' to indicate a hexadecimal number", "10", "0x5A")]
    [InlineData("The second argument should start with '0x' or '0X' to indicate a hexadecimal number", "0X10", "5A")]
    [InlineData("The first argument is not a valid hexadecimal integer", "0x", "0x5A")]
    [InlineData("The second argument is not a valid hexadecimal integer", "0x10", "0xZZ")]
    public void RejectsBadArguments(string message, params string[] args)
    {
        // Each rejection prints exactly one line, which is the message.
        Assert.Equal(message + Environment.NewLine, Run(args));
    }
}
