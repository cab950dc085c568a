/*
 * Carries one conversion result: the ConvertConfig it was made with, fixed at construction, plus
 * the bitmap and histogram, which are assigned afterwards.
 */
using P1.ImageSdk;
using System.Windows.Media.Imaging;

namespace iXProcess.ImageAdjustment
{
    class ConvertedImage
    {
        public readonly ConvertConfig Config;
        public BitmapSource Image;
        public Histogram Histogram;

        public ConvertedImage(ConvertConfig config)
        {
            Config = config;
        }
    }
}
