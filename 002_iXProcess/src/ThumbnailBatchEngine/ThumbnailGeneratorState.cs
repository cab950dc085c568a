namespace iXProcess.ThumbnailBatchEngine
{
    /// <summary>
    /// Values of the thumbnail generator's state, published on the int data event
    /// ProjectEventGroup.ThumbnailProcessingState (which starts at 0, Idle).
    /// </summary>
    public static class ThumbnailGeneratorState
    {
        public const int Idle = 0;
        public const int Running = 1;
        public const int Paused = 2;
    }
}
