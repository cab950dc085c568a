/*
 * Maps a similarity score to one of five match bands, gives each band a fixed description, and
 * grades how well a score fits a band's nominal centre. DetermineMatch picks the band, and
 * GetMembership takes that band back together with the score.
 */
namespace ObvoNo.Model.Validators;

using System;

public class DataProfileFuzzyEvaluator
{
    /// <summary>
    /// Bands are checked from the top: 0.8 and above is VeryClose, 0.4 up to 0.8 is Close, 0.2 up
    /// to 0.4 is Neutral, above 0 and under 0.2 is Far. Zero, negatives and NaN all fall through to
    /// VeryFar.
    /// </summary>
    public DataProfileFuzzyMatch DetermineMatch( double score )
    {
        if ( score >= 0.8 )
        {
            return DataProfileFuzzyMatch.VeryClose;
        }

        if ( score >= 0.4 )
        {
            return DataProfileFuzzyMatch.Close;
        }

        if ( score >= 0.2 )
        {
            return DataProfileFuzzyMatch.Neutral;
        }

        if ( score > 0 )
        {
            return DataProfileFuzzyMatch.Far;
        }

        return DataProfileFuzzyMatch.VeryFar;
    }

    public string GetMatchDescription( DataProfileFuzzyMatch match )
    {
        return match switch
        {
            DataProfileFuzzyMatch.VeryClose => "Very close to learned data profile",
            DataProfileFuzzyMatch.Close => "Close to learned data profile",
            DataProfileFuzzyMatch.Neutral => "Neutral — partially matches data profile",
            DataProfileFuzzyMatch.Far => "Far from learned data profile",
            DataProfileFuzzyMatch.VeryFar => "Very far from learned data profile",
            _ => "Unknown"
        };
    }

    // Returns a pseudo-membership grade in [0,1] for the given match and score.
    // This is a heuristic mapping from the score to the nominal membership for the provided match.
    // If isOutlier is true, the result is 1.0.
    public double GetMembership( DataProfileFuzzyMatch match, double score, bool isOutlier )
    {
        if ( isOutlier )
        {
            return 1.0;
        }

        switch ( match )
        {
            case DataProfileFuzzyMatch.VeryClose:
                return score >= 0.8 ? 1.0 : 0.0;

            case DataProfileFuzzyMatch.Close:
                // Falls off linearly by 1 per unit from a centre of 0.6, so a score of 0.5 gives
                // 0.9. The Neutral and Far centres of 0.2 and 0.05 work the same way.
                return Clamp( 1.0 - Math.Abs( score - 0.6 ), 0.0, 1.0 );

            case DataProfileFuzzyMatch.Neutral:
                return Clamp( 1.0 - Math.Abs( score - 0.2 ), 0.0, 1.0 );

            case DataProfileFuzzyMatch.Far:
                return Clamp( 1.0 - Math.Abs( score - 0.05 ), 0.0, 1.0 );

            case DataProfileFuzzyMatch.VeryFar:
                return 0.0;

            default:
                return 0.0;
        }
    }

    private double Clamp( double value, double min, double max )
    {
        return Math.Max( min, Math.Min( max, value ) );
    }
}
