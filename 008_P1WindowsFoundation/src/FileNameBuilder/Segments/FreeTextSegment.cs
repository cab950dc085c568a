/*
 * Free text is stored exactly as given, spaces included, and also serves as its display name; it
 * starts empty.
 */
namespace P1WindowsFoundation.FileNameBuilder.Segments
{
    public class FreeTextSegment<T> : MutableSegmentBase<T>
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
