/*
 * Shared base for segments: holds the conversion functions, fallback text and in-use flag, and
 * turns a parameter into text in Content.
 */
namespace P1WindowsFoundation.FileNameBuilder.Segments
{
    using Caliburn.Micro;

    using DalveRix.DataEvents;
    using DalveRix.Logging;

    using System;

    public abstract class SegmentBase<T>: PropertyChangedBase, ISegment
    {
        private bool _isInUse;

        public virtual string DisplayName { get; protected set; }
        
        public virtual string ToolTip { get; set; }        
        
        public string FallBackValue { get; set; } = string.Empty;

        public Func<T, string> ConvertFunc { get; protected set; }

        public Func<T, string> ConstantLengthConvertFunc { get; protected set; }

        protected DataEvent<bool> ConstantLengthContentEvent { get; set; }
        
        /// <summary>
        /// The parameter is cast to T. A wrong type, a missing function or any conversion exception
        /// is logged and yields FallBackValue, which is empty by default. Every NUL character is
        /// removed, not only a trailing one.
        /// </summary>
        public string Content(object param)
        {
            try
            {
                //We need to trim to remove the strange \0 character at the end of string
                string cont;
                // The constant-length path needs the event, its function and a true event value;
                // otherwise ConvertFunc is used.
                if (ConstantLengthContentEvent != null && ConstantLengthConvertFunc != null && ConstantLengthContentEvent.Data)
                {
                    cont = ConstantLengthConvertFunc((T)param).Replace("\0", string.Empty);
                }
                else
                {
                    cont = ConvertFunc((T)param).Replace("\0", string.Empty);
                }

                return cont;
            }
            catch (Exception e)
            {
                Logger.LogError("SegmentBase: " + e.Message);
                return FallBackValue;
            }
        }

        public bool IsInUse
        {
            get => _isInUse;
            set
            {
                // Unchanged values raise no notification.
                if (value == _isInUse)
                {
                    return;
                }

                _isInUse = value;
                NotifyOfPropertyChange(() => IsInUse);
            }
        }   

        /// <summary>
        /// Placeholder used when a subclass gives no example.
        /// </summary>
        public virtual string Example => "NO EXAMPLE!";
    }
}
