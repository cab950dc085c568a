using System.Collections.Generic;

namespace iXProcess.Project
{
    /// <summary>
    /// Selects images in the image tree by their unique ids: ImageSelection hands its selections
    /// on to the implementer (UiImageTreeViewModel).
    /// </summary>
    internal interface ISelectImage
    {
        void SelectImages(List<string> imageIdList);

        void SelectCapturePoint(List<string> imageIdList);
    }
}
