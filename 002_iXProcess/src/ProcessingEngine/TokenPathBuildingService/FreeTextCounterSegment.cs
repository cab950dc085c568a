/*
 * Free text that, after trimming spaces at both ends, accepts either empty text or up to five
 * characters that include at least one digit.
 */
using System.Linq;

namespace iXProcess.ProcessingEngine.TokenPathBuildingService
{
    sealed class FreeTextCounterSegment : FreeTextSegment
    {
        /// <summary>
        /// "  7 " trims to "7" and is valid, "12a" is valid, "abc" has no digit, and "123456" is
        /// too long.
        /// </summary>
        public override bool IsValidContent(string newContent)
        {
            string content = ValidateContent(newContent);
            return (content.Length <= CounterConstants.CounterLength && content.Any(char.IsDigit)) || string.IsNullOrEmpty(content);
        }

        protected override string ValidateContent(string newContent)
        {
            var result = newContent;
            return result.Trim(' ');   // spaces are allowed in the middle - removes leading and trailing
        }
    }
}
