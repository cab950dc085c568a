#pragma warning disable CS1591

namespace iXProcess.UiInfo.UiCommentsInfo {
    
    
    /// <summary>
    /// GeoCommentView
    /// </summary>
    public partial class GeoCommentView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 23 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCommentsInfo\GeoCommentView.xaml"
        internal System.Windows.Controls.TextBox Title;
        
        #line default
        #line hidden
        
        
        #line 33 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCommentsInfo\GeoCommentView.xaml"
        internal System.Windows.Controls.TextBox Comment;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCommentsInfo\GeoCommentView.xaml"
        internal System.Windows.Controls.ContentControl ColorPicker;
        
        #line default
        #line hidden
        
        
        #line 47 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCommentsInfo\GeoCommentView.xaml"
        internal System.Windows.Controls.Button OnDelete;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCommentsInfo\GeoCommentView.xaml"
        internal System.Windows.Controls.Button OnShowOneMap;
        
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
            System.Uri resourceLocater = new System.Uri("/iXProcess;V3.0.49;component/uiinfo/uicommentsinfo/geocommentview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\..\Geospatial\iXProcess\V3\UiInfo\UiCommentsInfo\GeoCommentView.xaml"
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
            this.Title = ((System.Windows.Controls.TextBox)(target));
            return;
            case 2:
            this.Comment = ((System.Windows.Controls.TextBox)(target));
            return;
            case 3:
            this.ColorPicker = ((System.Windows.Controls.ContentControl)(target));
            return;
            case 4:
            this.OnDelete = ((System.Windows.Controls.Button)(target));
            return;
            case 5:
            this.OnShowOneMap = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore CS1591
