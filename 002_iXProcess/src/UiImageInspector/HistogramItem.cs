/*
 * Holds a tab's header text, its Caliburn.Micro content view model, and a tab group that is fixed
 * when the item is constructed.
 */
using Caliburn.Micro;


namespace iXProcess.UiImageInspector
{
    internal class HistogramItem : PropertyChangedBase
    {
        public HistogramItem(TabGroup tabGroupNo)
        {
            TabGroupNo = tabGroupNo;
        }
        public string Header { get; set; }
        public PropertyChangedBase Content { get; set; }
        public TabGroup TabGroupNo { get; }
    }

}
