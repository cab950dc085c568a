/*
 * Exercises EntryPoint, which turns a path into an image: a plain path opens one file, and a path
 * built by CreateCompoundImagePath from two files opens them as one compound image. The tests
 * write throwaway files to the temp folder and open them. They check the id, pixel size and system
 * serial the image reports, then delete the files in finally blocks so a failed assertion leaves
 * nothing behind. Once its file is gone, CreateImage gives null rather than throwing.
 */
using System.IO;
using ImageEngine.Contract;

namespace ImageEngine.Tests;

public class EntryPointTests
{
    [Fact]
    public void CreateImage_OpensExistingFile_AndGivesNullForMissingFile()
    {
        var path = Path.Combine(Path.GetTempPath(), $"img{Path.GetRandomFileName()}.IIQ");
        File.WriteAllBytes(path, new byte[16]);
        try
        {
            // The using declaration ends with the try block, so the image is disposed before the
            // finally block deletes its file.
            using var image = EntryPoint.CreateImage(path);
            Assert.Equal(Path.GetFileNameWithoutExtension(path), image.UniqueId);
        }
        finally
        {
            File.Delete(path);
        }

        Assert.Null(EntryPoint.CreateImage(path));
    }

    [Fact]
    public void CreateImage_OpensCompoundPath_WithCompoundSizeAndSystemSerialFromXmp()
    {
        // Two TIFF-structured halves of 9000 x 11000 whose XMP names the pixel size and system serial.
        string WriteHalf()
        {
            var path = Path.Combine(Path.GetTempPath(), $"img{Path.GetRandomFileName()}.IIQ");
            using var writer = new BinaryWriter(File.Create(path));
            // Little-endian TIFF header; the next write puts the first directory at byte offset 8,
            // right after these four bytes.
            writer.Write("II*\0"u8);
            writer.Write(8u);
            // Two directory entries, ImageWidth (256) and ImageLength (257), each of type LONG (4)
            // with a count of one, so each value sits inline in its entry.
            writer.Write((ushort)2);
            foreach (var (tag, value) in new[] { (256, 9000u), (257, 11000u) })
            {
                writer.Write((ushort)tag);
                writer.Write((ushort)4);
                writer.Write(1u);
                writer.Write(value);
            }
            writer.Write("<x:xmpmeta><metriccalibration:H>0.0046</metriccalibration:H><multiheadcamera:SystemSerialNumber>SYS42</multiheadcamera:SystemSerialNumber></x:xmpmeta>"u8);
            return path;
        }
        var (left, right) = (WriteHalf(), WriteHalf());
        try
        {
            using var image = EntryPoint.CreateImage(EntryPoint.CreateCompoundImagePath(left, right));
            Assert.NotNull(image);
            // 75.764 x 53.084 mm at 0.0046 mm per pixel.
            Assert.Equal((16470, 11540, "SYS42"), (image.Metadata.Width, image.Metadata.Height, image.Metadata.SystemSerialNumber));
            // The left half, opened on its own, carries the system serial too.
            using var leftHalf = EntryPoint.CreateImage(left);
            Assert.Equal("SYS42", leftHalf.Metadata.SystemSerialNumber);
        }
        finally
        {
            File.Delete(left);
            File.Delete(right);
        }
    }

    [Fact]
    public void CompoundPath_IsSplitOnlyWhenItHasExactlyTwoParts()
    {
        var path = EntryPoint.CreateCompoundImagePath("left.IIQ", "right.IIQ");

        Assert.True(EntryPoint.IsCompoundImagePath(path, out var master, out var slave));
        Assert.Equal(("left.IIQ", "right.IIQ"), (master, slave));
        Assert.False(EntryPoint.IsCompoundImagePath("single.IIQ", out _, out _));
        Assert.False(EntryPoint.IsCompoundImagePath("a|b|c", out _, out _));
    }
}
