/*
 * Checks a token-based name builder: DeserializeBlocks restores blocks separated by '|',
 * GetResolvedString resolves them against an input value, and SerializeUsedBlocks writes them
 * back.
 */
using P1WindowsFoundation.FileNameBuilder;
using P1WindowsFoundation.FileNameBuilder.Segments;

namespace P1WindowsFoundation.Tests;

public class FileNameBuilderTests
{
    private sealed class NameService : BaseTokenPathBuildingService<string>
    {
        public NameService() : base("test")
        {
            SetTokens(new ISegment[]
            {
                new Segment<string>("[Camera]", s => s, "CAM", "NONE"),
                new CounterSegment<string>("[Counter]", this)
            });
        }
    }

    [Fact]
    public void NamesAreBuiltFromTokensTextAndACounterThatMovesOnEachName()
    {
        var service = new NameService();
        // CNT_000007 restores the counter at 7 with six digits; each resolved name uses the
        // counter and then moves it on, so the saved block holds the next value, 9.
        service.DeserializeBlocks("img_|[Camera]|-|CNT_000007|");

        Assert.Equal("img_[Camera]-[Counter]", service.TokenExample);
        Assert.Equal("img_A-000007", service.GetResolvedString("A"));
        Assert.Equal("img_B-000008", service.GetResolvedString("B"));
        Assert.Equal("img_|[Camera]|-|CNT_000009||", service.SerializeUsedBlocks());
    }

    [Fact]
    public void UnknownTokensAreDroppedAndAFailingTokenGivesItsFallback()
    {
        var service = new NameService();
        service.DeserializeBlocks("[Missing]|x|[Camera]|");

        // [Missing] is no known token and is dropped; [Camera] returns its input unchanged, here
        // null, so its fallback NONE is used.
        Assert.Equal("xNONE", service.GetResolvedString(null!));
    }

    [Fact]
    public void TextStartingWithCntIsRestoredAsText()
    {
        var service = new NameService();
        service.DeserializeBlocks("CNTRY|[Camera]|");

        Assert.Equal("CNTRYA", service.GetResolvedString("A"));
    }
}
