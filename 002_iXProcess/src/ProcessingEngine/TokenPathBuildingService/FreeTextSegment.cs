/*
 * Editable text segment that starts empty, uses its current text as its display name and accepts
 * any content unchanged.
 */
using P1WindowsFoundation.FileNameBuilder.Segments;

namespace iXProcess.ProcessingEngine.TokenPathBuildingService
{
    class FreeTextSegment : MutableSegmentBase<IProcessImageParams>
    {
        public FreeTextSegment()
        {
            MutableContent = string.Empty;
        }

        public override string DisplayName => MutableContent;

        protected override string ValidateContent(string newContent)
        {
            return newContent;
        }
    }
}
