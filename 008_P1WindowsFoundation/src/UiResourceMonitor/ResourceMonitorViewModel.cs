/*
 * Measures the program's own process on a thread-pool timer. Each tick re-reads the process
 * counters, turns the processor time used since the previous tick into a share of all cores, and
 * records the working set and its highest value since construction or Reset. While the monitor is
 * hidden, a tick only refreshes IsVisible.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Caliburn.Micro;
using DalveRix.DataEvents;
using DalveRix.Logging;

namespace P1WindowsFoundation.UiResourceMonitor;

/// <summary>
/// Samples the program's processor load and memory once a second while the monitor is visible.
/// FailedToStart is set when the first sample cannot be read; Reset clears the peaks (a new project).
/// </summary>
public class ResourceMonitorViewModel : PropertyChangedBase
{
    private readonly DataEvent<bool> _visibility;
    /// <summary>
    /// Stays null when start-up failed; the field also keeps the timer referenced so it is not
    /// collected while sampling.
    /// </summary>
    private readonly Timer? _timer;
    private readonly Process _process = Process.GetCurrentProcess();
    private TimeSpan _lastCpuTime;
    private DateTime _lastSampleTime;
    private double _cpuPercent;
    private double _memoryMb;
    private double _peakMemoryMb;

    public ResourceMonitorViewModel(DataEvent<bool> visibility, bool isDebugMode)
    {
        _visibility = visibility;
        IsDebugMode = isDebugMode;
        try
        {
            // Baseline for the first tick's difference; this read is what can throw and set
            // FailedToStart.
            _lastCpuTime = _process.TotalProcessorTime;
            _lastSampleTime = DateTime.UtcNow;
            _timer = new Timer(_ => Sample(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }
        catch (Exception e)
        {
            Logger.LogWarning("Resource monitor failed to start: " + e.Message);
            FailedToStart = true;
        }
    }

    public bool FailedToStart { get; }
    public bool IsDebugMode { get; }
    public bool IsVisible => _visibility.Data && !FailedToStart;
    public double CpuPercent { get => _cpuPercent; private set => Set(ref _cpuPercent, value); }
    public double MemoryMb { get => _memoryMb; private set => Set(ref _memoryMb, value); }
    public double PeakMemoryMb { get => _peakMemoryMb; private set => Set(ref _peakMemoryMb, value); }

    public void Reset()
    {
        PeakMemoryMb = MemoryMb;
    }

    private void Sample()
    {
        NotifyOfPropertyChange(nameof(IsVisible));
        if (!_visibility.Data)
            return;
        // Process caches its counters, so without Refresh every tick would read the same values.
        _process.Refresh();
        var now = DateTime.UtcNow;
        var cpuTime = _process.TotalProcessorTime;
        // Wall time is multiplied by the core count so a fully busy machine gives 100: 2000 ms of
        // processor time over a 1000 ms tick on 4 cores is 100 * 2000 / 4000 = 50.
        var wall = (now - _lastSampleTime).TotalMilliseconds * Environment.ProcessorCount;
        CpuPercent = wall > 0 ? 100.0 * (cpuTime - _lastCpuTime).TotalMilliseconds / wall : 0;
        _lastCpuTime = cpuTime;
        _lastSampleTime = now;
        // Bytes to MiB: a working set of 524288000 bytes shows as 500.
        MemoryMb = _process.WorkingSet64 / (1024.0 * 1024.0);
        PeakMemoryMb = Math.Max(PeakMemoryMb, MemoryMb);
    }
}
