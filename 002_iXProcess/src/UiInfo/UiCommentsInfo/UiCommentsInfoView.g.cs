#pragma warning disable CS1591

namespace iXProcess.UiInfo.UiCommentsInfo {
    
    
    /// <summary>
    /// UiCommentsInfoView
    /// </summary>
    public partial class UiCommentsInfoView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 12 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCommentsInfo\UiCommentsInfoView.xaml"
        internal System.Windows.Controls.ItemsControl Comments;
        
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
            System.Uri resourceLocater = new System.Uri("/iXProcess;V3.0.49;component/uiinfo/uicommentsinfo/uicommentsinfoview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCommentsInfo\UiCommentsInfoView.xaml"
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
            this.Comments = ((System.Windows.Controls.ItemsControl)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore CS1591
