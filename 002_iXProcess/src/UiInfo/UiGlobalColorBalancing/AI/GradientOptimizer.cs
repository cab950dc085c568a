using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DalveRix.Logging;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.AI;

/// <summary>
/// Tunes per image gains by finite difference gradient descent so that overlapping images match in
/// brightness.
/// </summary>
internal class GradientOptimizer
{
    private AIDataSet _dataSet;
    
    // the last iteration's errors to calculate the improvement rate
    private List<double> _errorList = new List<double>();

    // the values that define accuracy for the optimization and can be changed in the ui
    private double _delta = 0.01;
    private double _learningRate = 0.00002;
    private double _tolerance = 0.00025;
    private double _gradientLimit = 800;
    private double _regularizationStrength = 0.1;

    // when we get the data set we don't instantiate the limits
    public GradientOptimizer(AIDataSet dataSet)
    {
        _dataSet = dataSet;
    }

    /// <summary>
    /// Tolerance, learning rate and gradient limit are tuned in this order, and each search uses
    /// the values already chosen before it.
    /// </summary>
    public void OptimizeModel(int maxIterations=3)
    {
        // not every combination of the values may be a good option, so we test each value to see which one is the best
        _tolerance = OptimizeTolerance(maxIterations);
        _learningRate = OptimizeLearningRate(maxIterations);
        _gradientLimit = OptimizeGradientLimits(maxIterations);
        Logger.LogDebug($"LearningRate:{_learningRate:F6} Tolerance:{_tolerance:F6} GradientLimit:{_gradientLimit:F2}");
    }
    
    // here we optimize the learning rate
    private double OptimizeLearningRate(int maxIterations)
    {
        // at first, we save the initial gains, because we need to retest the same data
        var gains = new double[_dataSet.Images.Count];
        var count=0;
        foreach (var img in _dataSet.Images)
        {
            gains[count++] = img.Gain;
        }
        var original = _learningRate;
        
        // we save every tested value and the corresponding improvement rate
        Dictionary<double, double> improvementRates = new Dictionary<double, double>();
        OptimizeGains(maxIterations);
        improvementRates.Add(_learningRate, ImprovementRate);
        
        // first we go up a little bit
        for(int i=0;i<4;i++)
        {
            _learningRate *= 2;
            RestoreGains(gains);
            OptimizeGains(maxIterations);
            improvementRates.Add(_learningRate, ImprovementRate);
        }
        _learningRate = original;
        // then we go down
        for(int i=0;i<4;i++)
        {
            _learningRate /= 2;
            RestoreGains(gains);
            OptimizeGains(maxIterations);
            improvementRates.Add(_learningRate, ImprovementRate);
        }
        _learningRate = original;

        double result=_learningRate;
        double improvementRate = double.MinValue;
        
        foreach (var result1 in improvementRates)
        {
            if (result1.Value > improvementRate)
            {
                result = result1.Key;
                improvementRate = result1.Value;
            }
            Logger.LogDebug($"LearningRate: {result1.Key:F6} {result1.Value:F2}");
        }
        
        // restore original data
        _learningRate = original;
        count=0;

        foreach (var img in _dataSet.Images)
        {
            img.Gain = gains[count++];
        }

        return result;
    }
    
    // this is just the same procedure again -> because we can't do it parallel this way we have this huge amount of functions
    private double OptimizeTolerance(int maxIterations)
    {
        var gains = new double[_dataSet.Images.Count];
        var count=0;
        foreach (var img in _dataSet.Images)
        {
            gains[count++] = img.Gain;
        }
        var original = _tolerance;

        Dictionary<double, double> improvementRates = new Dictionary<double, double>();
        OptimizeGains(maxIterations);
        improvementRates.Add(_tolerance, ImprovementRate);
        
        for(int i=0;i<4;i++)
        {
            _tolerance *= 2;
            RestoreGains(gains);
            OptimizeGains(maxIterations);
            improvementRates.Add(_tolerance, ImprovementRate);
        }
        _tolerance = original;

        for(int i=0;i<4;i++)
        {
            _tolerance /= 2;
            RestoreGains(gains);
            OptimizeGains(maxIterations);
            improvementRates.Add(_tolerance, ImprovementRate);
        }
        _tolerance = original;

        double result=_tolerance;
        double improvementRate = double.MinValue;
        
        foreach (var result1 in improvementRates)
        {
            if (result1.Value > improvementRate)
            {
                result = result1.Key;
                improvementRate = result1.Value;
            }
            Logger.LogDebug($"Tolerance: {result1.Key:F6} {result1.Value:F2}");
        }
        
        // restore original data
        _tolerance = original;
        count=0;

        foreach (var img in _dataSet.Images)
        {
            img.Gain = gains[count++];
        }

        return result;
    }
    
    // this is just the same procedure again
    private double OptimizeGradientLimits(int maxIterations)
    {
        var gains = new double[_dataSet.Images.Count];
        var count=0;
        foreach (var img in _dataSet.Images)
        {
            gains[count++] = img.Gain;
        }
        var original = _gradientLimit;

        Dictionary<double, double> improvementRates = new Dictionary<double, double>();
        OptimizeGains(maxIterations);
        improvementRates.Add(_gradientLimit, ImprovementRate);
        
        for(int i=0;i<4;i++)
        {
            _gradientLimit *= 2;
            RestoreGains(gains);
            OptimizeGains(maxIterations);
            improvementRates.Add(_gradientLimit, ImprovementRate);
        }
        _gradientLimit = original;

        for(int i=0;i<4;i++)
        {
            _gradientLimit /= 2;
            RestoreGains(gains);
            OptimizeGains(maxIterations);
            improvementRates.Add(_gradientLimit, ImprovementRate);
        }
        _gradientLimit = original;

        double result=_gradientLimit;
        double improvementRate = double.MinValue;
        
        foreach (var result1 in improvementRates)
        {
            if (result1.Value > improvementRate)
            {
                result = result1.Key;
                improvementRate = result1.Value;
            }
            Logger.LogDebug($"GradientLimit: {result1.Key:F6} {result1.Value:F2}");
        }
        
        // restore original data
        _gradientLimit = original;
        count=0;

        foreach (var img in _dataSet.Images)
        {
            img.Gain = gains[count++];
        }

        return result;
    }

    // puts the saved gains back on the images so every candidate starts from the same data
    private void RestoreGains(double[] gains)
    {
        var count = 0;
        foreach (var img in _dataSet.Images)
        {
            img.Gain = gains[count++];
        }
    }

    // this function is used to Adjust the actual gains on the images
    public void OptimizeGains(int maxIterations=1000)
    {
        // reset the improvement rate
        _errorList.Clear();
        
        //copy the values at the beginning
        double learningRate = _learningRate;
        
        // calculate the current error
        double previousError = _dataSet.CalculateError();

        int i = 0;

        var result = new Dictionary<AIImage, double>();

        foreach (var img in _dataSet.Images)
        {
            result[img] = 0;
        }

        for (; i < maxIterations; i++)
        {
            var stopWatch = Stopwatch.StartNew();
            
            // at the start of each iteration we calculate the average luminosity
            var average = _dataSet.CalculateAverage(out var variance);

            var gradientList = new ConcurrentDictionary<AIImage, double>();

            // For every image we calculate the partial with respect to the overlaps
            foreach (var img in _dataSet.Images)
            {
                var numerator = 0d;
                var denominator = 0d;
                // We temporarily increase the image's gain by delta and then calculate the new error
                // we do that to see how a bigger or smaller gain effect the rectangle itself and the overlaps with other images around
                
                foreach (var overlap in img.Overlaps)
                {
                    // original value
                    numerator += overlap.Error;

                    // value after delta multiplication
                    denominator += (overlap.CalculateDeltaError(_delta, img));
                }

                // The difference is used in the numerator to estimate how the total error would change if the gain changed
                // the total error in the actual data set is divided by the count of images -> therefore we need to multiply the original error by the number of images and add/subtract the error difference and divide it by the count
                int n = _dataSet.Images.Count;
                // Recomputes the total with the changed overlaps, then divides by delta for a
                // finite difference slope. The network error is a mean over overlaps, yet n here
                // is the image count.
                double improvement = (((previousError * n - numerator + denominator) / n - previousError) / _delta);
                gradientList[img] = improvement;
            }

            // now we can update the gains using the now calculated partials
            foreach (var img in _dataSet.Images)
            {
                var originalGain = img.Gain;
                var partial = gradientList[img];
                // Pulls gains toward 1; e.g. gain 1.2 adds 0.02 to the partial.
                partial += _regularizationStrength*(originalGain - 1);
                // Limits the step size when a gradient is extreme.
                partial=Math.Clamp(partial, -_gradientLimit, _gradientLimit);
                img.Gain = originalGain - learningRate*partial;
            }
            
            // lower the lr after each iteration
            learningRate = _learningRate / (1 + i * 0.001);

            //we calculate the error once again to measure the efficiency of the update
            var newError = _dataSet.CalculateError();

            //here we check if there is not much improvement or no improvement at all
            if (Math.Abs(newError - previousError) < _tolerance)
            {
                Logger.LogDebug($"Stop. Error: {previousError:F4}->{newError:F4} Tolerance={_tolerance}");
                break;
            }
            
            // if the error becomes bigger
            if (newError > previousError)
            {
                Logger.LogDebug($"Error becomes bigger - we stop. Error: {previousError:F4}->{newError:F4}");
                break;
            }
            
            if (i % 100 == 0)
            {
                Logger.LogDebug($"Iteration {i}. Error: {previousError:F4}->{newError:F4} ({previousError - newError:F4})");
            }

            // we recalculate the average luminosity
            var newAverage = _dataSet.CalculateAverage(out variance);

            // the difference between the start average and the current is calculated
            var adjustment = average / newAverage;

            // all gains of the model are multiplied by this value to minimize the average luminosity error
            foreach (var img in _dataSet.Images)
            {
                img.Gain *= adjustment;
            }
            
            //in the last step we can also lower the learning rate, if the error gets big or big enough
            if (newError > previousError * 1.1)
            {
                learningRate /= 2;
                Logger.LogDebug("Error jump detected. Reducing learning rate.");
            }
            
            // Stores per iteration improvement; ImprovementRate averages these, or returns 0 when
            // the first iteration already stops.
            _errorList.Add(previousError-newError);
            
            OnEveryIteration?.Invoke($"Error: {previousError:F4}->{newError:F4}");
            
            stopWatch.Stop();
            
            // for the next iteration
            previousError = newError;
        }

        Logger.LogDebug($"Optimization completed in {i} iterations with final error: {previousError}");
        
        OnCompleted?.Invoke();
    }
    
    // events:
    public event Action<string>? OnEveryIteration;
    public event Action? OnCompleted;

    
    // properties:
    public double LearningRate
    {
        get => _learningRate;
        set => _learningRate = value;
    }
    public double Tolerance
    {
        get => _tolerance;
        set => _tolerance = value;
    }
    public double GradientLimit
    {
        get => _gradientLimit;
        set => _gradientLimit = value;
    }
    public double Delta
    {
        get => _delta;
        set => _delta = value;
    }

    public double ImprovementRate
    {
        get
        {
            if (_errorList.Count==0)
                return 0;
            
            return _errorList.Average();
        }
    }
}
