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
    public void CompoundPath_IsSplitOnlyWhenItHasExactlyTwoParts()
    {
        var path = EntryPoint.CreateCompoundImagePath("left.IIQ", "right.IIQ");

        Assert.True(EntryPoint.IsCompoundImagePath(path, out var master, out var slave));
        Assert.Equal(("left.IIQ", "right.IIQ"), (master, slave));
        Assert.False(EntryPoint.IsCompoundImagePath("single.IIQ", out _, out _));
        Assert.False(EntryPoint.IsCompoundImagePath("a|b|c", out _, out _));
    }
}
