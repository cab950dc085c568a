/*
 * Describes one tab of the create-project window: its header, tooltip, fixed tab number, enabled
 * state, and which of the info, help and create controls apply. OnVisible and OnInvisible forward
 * to the content only when it implements ITabViewModel; other content is ignored. The virtual
 * ClearData, OnInfo, OnHelp and OnCreate do nothing unless a derived tab overrides them.
 */
using iXProcess.UiInfo;
using Caliburn.Micro;

namespace iXProcess.UiProject
{
    internal class CreateProjectTab : PropertyChangedBase
    {
        public string Header { get; set; }
        public string ToolTip { get; set; }

        public void OnVisible()
        {
            if (Content is ITabViewModel viewModel)
                viewModel.OnVisible();
        }

        public void OnInvisible()
        {
            if (Content is ITabViewModel viewModel)
                viewModel.OnInvisible();
        }

        public virtual void ClearData()
        {
        }

        public virtual void OnInfo()
        {
        }

        public virtual void OnHelp()
        {
        }

        public virtual void OnCreate()
        {
        }

        /// <summary>
        /// The control shown in this tab.
        /// </summary>
        public PropertyChangedBase Content { get; set; }

        bool _isEnabled = true;
        public bool TabEnabled
        {
            get { return _isEnabled; }
            set {
                Set(ref _isEnabled, value, nameof(TabEnabled));
            }
        }

        /// <summary>
        /// Set once in the constructor and never changed.
        /// </summary>
        public int TabNo { get; }          // The tab number (begin at 0)

        protected bool _enableCreateProject;
        public bool EnableCreateProject
        {
            get { return _enableCreateProject; }
            // Only derived tabs can change whether project creation is allowed.
            protected set { Set(ref _enableCreateProject, value, nameof(EnableCreateProject)); }
        }

        protected bool _showInfoButton;
        public bool ShowInfoButton
        {
            get { return _showInfoButton; }
            set { Set(ref _showInfoButton, value, nameof(ShowInfoButton)); }
        }

        /// <summary>
        /// The help button shows by default, while the info button does not.
        /// </summary>
        protected bool _showHelpButton=true;
        public bool ShowHelpButton
        {
            get { return _showHelpButton; }
            set { Set(ref _showHelpButton, value, nameof(ShowHelpButton)); }
        }

        public CreateProjectTab(int no)
        {
            TabNo = no;
        }
    }
}
