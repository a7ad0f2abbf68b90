#pragma warning disable 1591

namespace Communicator {
    
    
    /// <summary>
    /// CalendarControl
    /// </summary>
    public partial class CalendarControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line 21 "..\..\Views\Treeview\Contact\CalendarControl.xaml"
        internal System.Windows.Controls.TextBlock lbl1;
        
        #line default
        #line hidden
        
        
        #line 22 "..\..\Views\Treeview\Contact\CalendarControl.xaml"
        internal System.Windows.Controls.TextBlock lbl2;
        
        #line default
        #line hidden
        
        
        #line 23 "..\..\Views\Treeview\Contact\CalendarControl.xaml"
        internal System.Windows.Controls.TextBlock lbl3;
        
        #line default
        #line hidden
        
        
        #line 24 "..\..\Views\Treeview\Contact\CalendarControl.xaml"
        internal System.Windows.Controls.TextBlock lbl4;
        
        #line default
        #line hidden
        
        
        #line 25 "..\..\Views\Treeview\Contact\CalendarControl.xaml"
        internal System.Windows.Controls.TextBlock lbl5;
        
        #line default
        #line hidden
        
        
        #line 28 "..\..\Views\Treeview\Contact\CalendarControl.xaml"
        internal System.Windows.Controls.Grid MainGrid;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Communicator;component/views/treeview/contact/calendarcontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\Views\Treeview\Contact\CalendarControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.lbl1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 2:
            this.lbl2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 3:
            this.lbl3 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.lbl4 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.lbl5 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 6:
            this.MainGrid = ((System.Windows.Controls.Grid)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
