namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    using System.Collections.Generic;
    using System.Threading;
    using iXProcess.Project;

    /// <summary>
    /// A job without images that only steps its progress bar, for trying the colour balance job
    /// queue (UiGlobalColorBalancingViewModel.OnTestJob).
    /// </summary>
    internal class TestJob : AnalysisJob
    {
        private const int Steps = 10;

        public TestJob(string name)
            : base(new List<ImageData>())
        {
            Name = name;
        }

        protected override void OnRun()
        {
            Progress?.SetMax(Steps);
            Progress?.SetTextAndProgress($"{Name}: testing", 0);
            for (int i = 0; i < Steps; i++)
            {
                CancellationToken.ThrowIfCancellationRequested();
                Thread.Sleep(100);
                Progress?.IncrementProgress();
            }
        }
    }
}
