#pragma warning disable CS1591

namespace iXProcess.UiInfo.UiCheckImagesInfo {
    
    
    /// <summary>
    /// UiCheckImagesInfoView
    /// </summary>
    public partial class UiCheckImagesInfoView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 109 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCheckImagesInfo\UiCheckImagesInfoView.xaml"
        internal System.Windows.Controls.ContentControl SettingsViewModel;
        
        #line default
        #line hidden
        
        
        #line 130 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCheckImagesInfo\UiCheckImagesInfoView.xaml"
        internal System.Windows.Controls.ProgressBar ProgressBar;
        
        #line default
        #line hidden
        
        
        #line 137 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCheckImagesInfo\UiCheckImagesInfoView.xaml"
        internal System.Windows.Controls.TextBlock ProgressText;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.8.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/iXProcess;V3.0.49;component/uiinfo/uicheckimagesinfo/uicheckimagesinfoview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCheckImagesInfo\UiCheckImagesInfoView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "8.0.8.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.SettingsViewModel = ((System.Windows.Controls.ContentControl)(target));
            return;
            case 2:
            this.ProgressBar = ((System.Windows.Controls.ProgressBar)(target));
            return;
            case 3:
            this.ProgressText = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore CS1591
