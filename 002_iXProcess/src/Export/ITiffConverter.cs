using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace iXProcess.Export
{
    /// <summary>
    /// An engine that works through a job's images (TIFF/JPEG conversion or the IIQ list export),
    /// as ProcessJobManager starts and follows it.
    /// </summary>
    public interface ITiffConverter
    {
        delegate void ImageBeginProcessing(IProcessItem item);
        delegate void ImageEndProcessing(IProcessItem item);

        event ImageBeginProcessing OnImageBeginProcessing;
        event ImageEndProcessing OnImageEndProcessing;
        event Action<string, BitmapSource> OnCreateThumbnail;

        ExportStatistics Statistics { get; }
        EtaEstimator Estimator { get; }
        Task Ended { get; }
        bool ContinueOnError { get; set; }
        bool OverwriteDestinationFiles { get; set; }
        bool Start();
    }
}
