/*
 * Holds editable text and returns it as content for any parameter. The setter drops invalid
 * values, normalises the rest and ignores unchanged text. It then runs OnSetMutableContent before
 * notifying. By default that hook marks the segment in use whenever the text is non-empty.
 */
namespace P1WindowsFoundation.FileNameBuilder.Segments
{
    using Caliburn.Micro;    

    public abstract class MutableSegmentBase<T> : SegmentBase<T> , IMutableSegment
    {
        private string _content;

        public MutableSegmentBase()
        {            
            ConvertFunc = o => MutableContent;
        }

        public override string Example => MutableContent;

        public string MutableContent
        {
            get => _content;
            set
            {
                if (!IsValidContent(value))
                {
                    return;
                }

                var content = ValidateContent(value);

                if (_content == content)
                {
                    return;
                }

                _content = content;

                OnSetMutableContent();                
                NotifyOfPropertyChange(()=> MutableContent);
            }
        }

        public virtual bool IsValidContent(string newContent)
        {
            return true;
        }

        protected virtual string ValidateContent(string newContent)
        {
            // Null stays null, and only space characters are trimmed, not tabs.
            return newContent?.Trim(' ');
        }

        protected virtual void OnSetMutableContent()
        {
            IsInUse = MutableContent != "";
        }
    }
}
