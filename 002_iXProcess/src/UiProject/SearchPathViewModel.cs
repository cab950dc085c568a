/*
 * Backs a titled folder field. Path raises change notifications when set. OnBrowse opens a Windows
 * Forms folder dialog that starts at the current Path.
 */
using System.Windows.Forms;

namespace iXProcess.UiProject
{
    class SearchPathViewModel : Caliburn.Micro.PropertyChangedBase
    {
        string _path;
        public SearchPathViewModel(string title, string path)
        {
            Title = title;
            Path = path;
        }

        public string Title { get; private set; }
        public string Path
        {
            get { return _path; }
            set { Set(ref _path, value); }
        }
        public void OnBrowse()
        {
            using (FolderBrowserDialog browser = new FolderBrowserDialog())
            {
                browser.SelectedPath = Path;
                // Path changes only when the user confirms with OK. Cancelling keeps the previous
                // folder.
                if (browser.ShowDialog() == DialogResult.OK)
                {
                    Path = browser.SelectedPath;
                }
            }
        }
    }
}
