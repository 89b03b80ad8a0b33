/*
 * Tests run the compiled BmpExtract program as a separate process on a byte file holding padding,
 * two valid 24-bit BMPs and three broken "BM" signatures. They then compare its exact console
 * output, and the BMP files it writes next to the input, against the bytes the test built. A
 * second test checks the usage text when no argument is given.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class BmpExtractTests
{
    // run the built program as its own process and return what it printed
    private static string Run(params string[] args)
    {
        // The program is launched through dotnet with its dll from the test output folder, so it
        // must be built alongside the tests.
        ProcessStartInfo info = new ProcessStartInfo("dotnet");
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "BmpExtract.dll"));
        foreach (string arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;

        using (Process process = Process.Start(info))
        {
            // Output is read to the end before WaitForExit, so the child cannot stall on a full
            // output pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    [Fact]
    public void ExtractsEachBmpWhoseSizeFits()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        MemoryStream input = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(input);
        writer.Write(new byte[12] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 });

        // two 24-bit BMPs, 2x2 and 1x1, each with its real size
        byte[][] images = new byte[2][];
        string[] names = new string[2];
        for (int n = 0; n < 2; n++)
        {
            int width = 2 - n;
            // Each row is padded to a multiple of four bytes: width 2 gives 6 bytes rounded up to
            // 8, times 2 rows is 16; width 1 gives 3 rounded up to 4.
            int pixelBytes = (width * 3 + 3) / 4 * 4 * width;
            int start = (int)input.Position;
            writer.Write(new byte[2] { 0x42, 0x4D });
            writer.Write(54 + pixelBytes);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(width);
            writer.Write(width);
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);
            writer.Write(pixelBytes);
            // The 16 zeros complete the 40-byte info header, which makes the 54-byte pixel offset
            // true.
            writer.Write(new byte[16 + pixelBytes]);
            // Nothing follows this image yet, so slicing from start captures exactly its bytes.
            images[n] = input.ToArray()[start..];
            // Names are the hex start and end offsets: the first image spans 0xC to 0x52, the
            // second 0x52 to 0x8C.
            names[n] = "0x" + start.ToString("X") + " to 0x" + input.Position.ToString("X") + ".bmp";
        }

        // a size past the end, a negative size, and too few bytes for a size
        writer.Write(new byte[2] { 0x42, 0x4D });
        writer.Write(1000);
        writer.Write(new byte[2] { 0x42, 0x4D });
        writer.Write(-5);
        // Only two bytes follow this signature, short of the four-byte size field.
        writer.Write(new byte[4] { 0x42, 0x4D, 0, 0 });
        string file = Path.Combine(folder, "file.bin");
        File.WriteAllBytes(file, input.ToArray());

        string output = Run(file);

        // the size checks skip the last three without an error
        string nl = Environment.NewLine;
        Assert.Equal("Extracting: " + names[0] + nl + "Extracting: " + names[1] + nl + nl + "Press any key . . ." + nl, output);
        Assert.Equal(2, Directory.GetFiles(folder, "*.bmp").Length);
        for (int n = 0; n < 2; n++)
        {
            Assert.Equal(images[n], File.ReadAllBytes(Path.Combine(folder, names[n])));
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void PrintsUsageWithoutArgument()
    {
        Assert.Contains("Usage: BmpExtract file.bin", Run());
    }
}
