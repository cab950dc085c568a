/*
 * Learns a one-dimensional profile from numeric training values: count, range, mean, sample
 * standard deviation, a histogram mode count and a z-score outlier threshold. It then scores new
 * values against that profile. Without learning, mean, deviation and range are zero, so Evaluate
 * returns a neutral 0.5. The public properties expose the learned state and let it be replaced
 * through checking setters. Learn, DetectModes and LearnZScoreThresholdFromData all write the same
 * fields, and DetectModes sets the range again.
 */
using System.Diagnostics;

namespace ObvoNo.Model.Validators;

/// <summary>
/// Represents a unimodal data profile analyzer.
/// </summary>
public class UnimodalDataProfileAnalyzer
{
    private const double Percentile = 95.0; // upper 5% tails in Z-space
    private string _name = null!;
    private long _sampleCount;
    private double _min;
    private double _max;
    private double _mean;
    private double _stdDev;
    private int _modeCount = 1;
    /// <summary>
    /// Number of histogram bins used by DetectModes; it is fixed at construction.
    /// </summary>
    private readonly int _histogramBinCount;
    private bool _isMultimodal;
    /// <summary>
    /// Learned from the training data; Evaluate flags an average whose z-score exceeds it.
    /// </summary>
    private double _zScoreThreshold;

    public string Name
    {
        get => _name;
        set => _name = string.IsNullOrEmpty( value )
           ? throw new ArgumentException( "Analyzer has no name.", nameof( Name ) )
           : value;
    }

    public long SampleCount
    {
        get => _sampleCount;
        // Rejects negative and zero counts, each with a different exception type.
        set => _sampleCount = value < 0
           ? throw new ArgumentOutOfRangeException( nameof( SampleCount ), "Analyzer sample count cannot be negative." )
           : value == 0
           ? throw new ArgumentException( "Analyzer needs a positive sample count.", nameof( SampleCount ) )
           : value;
    }

    public double Min
    {
        get => _min;
        set => _min = double.IsNaN( value )
           ? throw new ArgumentException( "Analyzer Min cannot be NaN.", nameof( Min ) )
           : value;
    }

    public double Max
    {
        get => _max;
        set => _max = double.IsNaN( value )
           ? throw new ArgumentException( "Analyzer Max cannot be NaN.", nameof( Max ) )
           : value;
    }

    public double Mean
    {
        get => _mean;
        set => _mean = double.IsNaN( value )
           ? throw new ArgumentException( "Analyzer Mean cannot be NaN.", nameof( Mean ) )
           : value;
    }

    public double StdDev
    {
        get => _stdDev;
        set => _stdDev = double.IsNaN( value )
           ? throw new ArgumentException( "Analyzer standard deviation cannot be NaN.", nameof( StdDev ) )
           : value;
    }

    public int ModeCount
    {
        get => _modeCount;
        set
        {
            _modeCount = value < 0
                ? throw new ArgumentOutOfRangeException( nameof( ModeCount ), "Analyzer mode count cannot be negative." )
                : value == 0
                ? throw new ArgumentException( "Analyzer needs a positive mode count.", nameof( ModeCount ) )
                : value;
            // Kept in step here, so setting the mode count directly changes IsMultimodal the same
            // way learning does.
            _isMultimodal = _modeCount > 1;
        }
    }

    public bool IsMultimodal => _isMultimodal;

    public double Threshold
    {
        get => _zScoreThreshold;
        set => _zScoreThreshold = double.IsNaN( value )
            ? throw new ArgumentException( "Analyzer threshold cannot be NaN.", nameof( Threshold ) )
            : value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UnimodalDataProfileAnalyzer"/> class.
    /// </summary>
    /// <param name="histogramBins">The number of histogram bins.</param>
    public UnimodalDataProfileAnalyzer( int histogramBins = 10 )
    {
        _histogramBinCount = histogramBins;
    }

    /// <summary>
    /// Trains the analyser with the specified training data.
    /// </summary>
    /// <param name="name">The name of the analyser.</param>
    /// <param name="trainingData">The training data.</param>
    public void Learn( string name, List<IEnumerable<object>> trainingData )
    {
        // A null or empty outer list leaves the previous profile unchanged. Otherwise the inner
        // sequences are flattened into one list, so grouping has no effect on the profile.
        if ( trainingData == null || trainingData.Count() == 0 )
        {
            return;
        }

        List<object> data = trainingData.SelectMany( arr => arr ).ToList();
        Learn( name, data );
    }

    /// <summary>
    /// Trains the analyser with the specified training data.
    /// </summary>
    /// <param name="name">The name of the analyser.</param>
    /// <param name="trainingData">The training data.</param>
    public void Learn( string name, IEnumerable<object> trainingData )
    {
        if ( trainingData == null || trainingData.Count() == 0 )
        {
            return;
        }

        // Writes the field directly, so the empty-name check in Name does not run here.
        _name = name;

        Learn( trainingData );
    }

    private void Learn( IEnumerable<object> trainingData )
    {
        // Nulls are skipped. Input holding only nulls leaves x empty, and Min then throws
        // InvalidOperationException.
        List<double> x = GetAsTypeDouble( trainingData );

        _sampleCount = x.Count;
        _min = x.Min();
        _max = x.Max();
        _mean = x.Average();

        double acc = 0.0;
        if ( x.Count > 1 )
        {
            // Sample standard deviation with n - 1: for 2, 4, 6 the mean is 4 and the result is
            // sqrt(8 / 2) = 2. A single value keeps 0.
            acc = Math.Sqrt( x.Sum( v => Math.Pow( v - _mean, 2 ) ) / (x.Count - 1) );
        }

        _stdDev = acc;

        // Runs before the threshold is learned, and it sets _min and _max again from the same
        // values.
        _modeCount = DetectModes( x, _histogramBinCount );
        _isMultimodal = _modeCount > 1;
        LearnZScoreThresholdFromData( x );
    }

    /// <summary>
    /// Evaluates the specified data using the learned profile.
    /// </summary>
    /// <param name="data">The data to evaluate.</param>
    /// <returns>A tuple containing the evaluation score, a flag indicating if the data is an outlier, and a flag indicating if the profile is multimodal.</returns>
    public ( double evaluationScore, bool isOutlier, bool isMultimodal ) Evaluate( IEnumerable<object> data )
    {
        _ = _isMultimodal; // multi-modal
        // An untrained or constant profile has no spread to measure against, so every input gets
        // 0.5 and is never an outlier.
        if ( ( _mean == 0 && _stdDev == 0 ) || _max == _min )
        {
            return (0.5, false, _isMultimodal);
        }

        // The whole input is reduced to its average and judged as a single value; empty or
        // all-null input makes Average throw.
        List<double> samples = GetAsTypeDouble( data.ToList() );
        double average = samples.Average();
        // The 0.0001 keeps the division finite when the learned deviation is 0.
        var zScore = Math.Abs( ( average - _mean ) / ( _stdDev + 0.0001 ) );
        bool isOutlier = zScore > _zScoreThreshold;

        if ( isOutlier )
        {
            return (0, true, _isMultimodal);
        }

        // The score averages 1 / (1 + z), the tail value and the distance from the nearer end,
        // clamped to [0, 1]. The z part is 1 at the mean and falls as values move away from it.
        double tailProb = 1.0 - 0.5 * Erf( zScore / Math.Sqrt( 2.0 ) );
        double distFromEnds = 1.0 - ( Math.Min( Math.Abs( average - _min ), Math.Abs( average - _max ) )
            / ( _max - _min + 0.0001 ) );

        // Example, assuming a threshold above 1: mean 10, deviation 2, range 4 to 16 and an
        // average of 12 give z of about 1, so the first part is 0.5. With this Erf, tailProb is
        // about 0.75. The nearer end is 16 at distance 4, giving 1 - 4/12 ≈ 0.67. The score is
        // about (0.5 + 0.75 + 0.67) / 3 ≈ 0.64.
        return (Math.Min( 1.0, Math.Max( 0.0, ( 1.0 / ( 1.0 + zScore ) + tailProb + distFromEnds ) / 3.0 ) ), isOutlier, _isMultimodal);
    }

    private List<double> GetAsTypeDouble( IEnumerable<object> data )
    {
        List<double> x = new();
        foreach ( object val in data )
        {
            if ( val != null )
            {
                switch ( val )
                {
                    case double v:
                        x.Add( v );
                        break;
                    case int v:
                        x.Add( v );
                        break;
                    case long v:
                        x.Add( v );
                        break;
                    default:
                        // Only double, int and long are accepted; float or decimal values throw.
                        throw new ArgumentException( $"Unsupported data type: {val.GetType()}" );
                }
            }
        }

        return x;
    }

    private int DetectModes( List<double> values, int bins )
    {
        if ( values.Count == 0 )
        {
            return 0;
        }

        List<double> sorted = values.OrderBy( v => v ).ToList();
        _min = sorted.Min();
        _max = sorted.Max();

        // Special case: no variation
        if ( sorted.Distinct().Count() == 1 )
        {
            return 1;
        }

        Dictionary<int, int> hist = new();
        double min = sorted.Min();
        double range = sorted.Max() - min;
        // Equal-width bins start at the minimum, and each counts the values in [start, end).
        double binWidth = range / Math.Max( bins, 1 );

        for ( int i = 0; i < bins; i++ )
        {
            double binStart = min + ( i * binWidth );
            double binEnd = binStart + binWidth;

            int count = sorted.Count( v => v >= binStart && v < binEnd );
            if ( count > 0 )
            {
                hist[i] = count;
            }
        }

        int maxCount = hist.Values.Max();

        // Counts the bins tied for the highest count. With {0, 0, 5, 5, 10} and 2 bins of width 5,
        // both bins hold 2 values, giving 2 modes. Two peaks of unequal height count as 1.
        return hist.Where( kv => kv.Value == maxCount ).Select( kv => kv.Key ).ToList().Count;
    }

    private void LearnZScoreThresholdFromData( List<double> trainingData )
    {
        if ( trainingData.Count == 0 )
        {
            return;
        }

        // The threshold is the 95th-percentile z-score of the training values.
        double z = Quantile( trainingData.Select( v => Math.Abs( ( v - _mean ) / ( _stdDev + 0.0001 ) ) ).ToList(), Percentile );
        _zScoreThreshold = z;
    }

    private double Quantile( List<double> values, double percentile )
    {
        // Quantile using nearest-rank method for simplicity.
        List<double> sorted = values.OrderBy( v => v ).ToList();
        // idx = floor(0.95 * n) stays below n for every n ≥ 1. With 10 values it is 9, the
        // largest; with 100 values it is 95, the 96th smallest.
        int idx = (int) ( ( percentile / 100.0 ) * sorted.Count );

        return sorted[idx];
    }

    /// <summary>
    /// Evaluates the formula on |x| and restores the sign, so Erf(-x) = -Erf(x). At 0, t is 1 and
    /// the exponential is 1, which gives 0. Evaluate uses it for the tail value.
    /// </summary>
    public static double Erf( double x )
    {
        // Constants
        double sign = x < 0 ? -1 : 1;
        x = Math.Abs( x );

        double a1 = 0.47;
        double a2 = 1537967.0 / 1000000;
        double a3 = 87672.0 / 100000;
        double a4 = 527746.0 / 1000000;

        double t = 1.0 / ( 1.0 + ( a1 * x ) );
        double y = 1.0 - ( t * Math.Exp( -Math.Pow( x, 3 ) - ( a2 * Math.Pow( x, 5 ) )
            + ( t * ( ( a3 * Math.Pow( x, 4 ) ) + ( a4 * Math.Pow( x, 6 ) ) ) ) ) );

        return sign * y;
    }

    public void PrintProfile()
    {
        // Reads Name through the getter, which may return null if no named Learn has run.
        Trace.WriteLine( $"Learned Profile for {Name}" );
        Trace.WriteLine( $"- Mean: {_mean:F4}" );
        Trace.WriteLine( $"- StdDev: {_stdDev:F4}" );
        Trace.WriteLine( $"- Range: [{_min:F4}, {_max:F4}]" );
        Trace.WriteLine( $"- Modes: {_modeCount}" );
        Trace.WriteLine( $"- Is Multimodal: {_isMultimodal}" );
    }
}
