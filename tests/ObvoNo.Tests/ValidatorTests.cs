/*
 * Checks UnimodalDataProfileAnalyzer after it learns twenty altitudes cycling from 1000 to 1004
 * with mean 1002: nearby values pass, 1100 is flagged, and the mean scores above the edge value
 * 1004.
 */
using ObvoNo.Model.Validators;

namespace ObvoNo.Tests;

public class ValidatorTests
{
    [Fact]
    public void Outlier_profile_flags_values_far_from_the_learned_spread_only()
    {
        var analyzer = new UnimodalDataProfileAnalyzer();
        analyzer.Learn("Altitude", Enumerable.Range(0, 20).Select(i => (object)(1000.0 + i % 5)));

        Assert.False(analyzer.Evaluate([1002.0]).isOutlier);
        Assert.True(analyzer.Evaluate([1100.0]).isOutlier);
    }

    [Fact]
    public void Outlier_profile_scores_a_value_at_the_mean_above_one_just_under_the_threshold()
    {
        var analyzer = new UnimodalDataProfileAnalyzer();
        analyzer.Learn("Altitude", Enumerable.Range(0, 20).Select(i => (object)(1000.0 + i % 5)));

        // 1004 lies at the edge of the learned values yet is not flagged.
        var far = analyzer.Evaluate([1004.0]);
        Assert.False(far.isOutlier);
        Assert.True(analyzer.Evaluate([1002.0]).evaluationScore > far.evaluationScore);
    }
}
