/*
 * Extends ImageNode with the PasPana capture point of the image, passing the image data, overlap
 * info and preview to the base class and keeping the capture point read-only.
 */
using iXProcess.Project;
using iXProcess.MapManagement.Overlaps;
namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.PasPana
{
    internal class PasPanaImageNode : ImageNode
    {
        public PasPanaImageNode(ImageData imageData, IOverlapInfo overlapInfo, Preview preview, PasPanaCapturePointPass capturePoint)
            : base(imageData, overlapInfo, preview)
        {
            CapturePoint = capturePoint;
        }

        public PasPanaCapturePointPass CapturePoint { get; }
    }
}
