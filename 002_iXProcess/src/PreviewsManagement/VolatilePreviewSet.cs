/*
 * Specializes the base preview set with a string type argument, adding nothing else.
 */
namespace iXProcess.PreviewsManagement
{
    internal class VolatilePreviewSet : BasePreviewSet<string>
    {
        public VolatilePreviewSet(string setId, string folderPath) : base(setId, folderPath) { }
    }
}
