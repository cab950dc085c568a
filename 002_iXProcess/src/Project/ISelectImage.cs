using System.Collections.Generic;

namespace iXProcess.Project
{
    /// <summary>What ImageSelection asks of the image tree: select images, or their capture points.</summary>
    internal interface ISelectImage
    {
        void SelectImages(List<string> imageIdList);
        void SelectCapturePoint(List<string> imageIdList);
    }
}
