/*
 * Free text is accepted only when, after trimming spaces, it is empty or has at most six
 * characters including a digit. For example, "a1" passes, while "abc" is rejected and the old text
 * is kept.
 */
namespace P1WindowsFoundation.FileNameBuilder.Segments
{
    using System.Linq;

    public sealed class FreeTextCounterSegment<T> : FreeTextSegment<T>
    {
        public override bool IsValidContent(string newContent)
        {
            var content = ValidateContent(newContent);
            return (content.Length <= CounterConstants.CounterLength && content.Any(char.IsDigit)) || string.IsNullOrEmpty(content);
        }

        protected override string ValidateContent(string newContent)
        {
            return newContent.Trim(' ');
        }
    }
}
