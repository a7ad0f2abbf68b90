#pragma warning disable 1591

namespace Communicator {
    
    
    /// <summary>
    /// LoginWindow
    /// </summary>
    public partial class LoginWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 18 "..\..\Views\LoginWindow.xaml"
        internal Communicator.LoginWindow WindowLogin;
        
        #line default
        #line hidden
        
        
        #line 29 "..\..\Views\LoginWindow.xaml"
        internal System.Windows.Controls.TextBox txtUserName;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\Views\LoginWindow.xaml"
        internal System.Windows.Controls.PasswordBox txtPassword;
        
        #line default
        #line hidden
        
        
        #line 43 "..\..\Views\LoginWindow.xaml"
        internal System.Windows.Controls.TextBlock txtWatermark;
        
        #line default
        #line hidden
        
        
        #line 139 "..\..\Views\LoginWindow.xaml"
        internal System.Windows.Controls.TextBlock txtResetPassword;
        
        #line default
        #line hidden
        
        
        #line 156 "..\..\Views\LoginWindow.xaml"
        internal System.Windows.Controls.TextBlock txtForgotPassword;
        
        #line default
        #line hidden
        
        
        #line 174 "..\..\Views\LoginWindow.xaml"
        internal System.Windows.Controls.Button btnLogin;
        
        #line default
        #line hidden
        
        
        #line 189 "..\..\Views\LoginWindow.xaml"
        internal System.Windows.Controls.Button btnCancel;
        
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
            System.Uri resourceLocater = new System.Uri("/Communicator;component/views/loginwindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\Views\LoginWindow.xaml"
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
            this.WindowLogin = ((Communicator.LoginWindow)(target));
            return;
            case 2:
            this.txtUserName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 3:
            this.txtPassword = ((System.Windows.Controls.PasswordBox)(target));
            
            #line 37 "..\..\Views\LoginWindow.xaml"
            this.txtPassword.PasswordChanged += new System.Windows.RoutedEventHandler(this.txtPassword_PasswordChanged);
            
            #line default
            #line hidden
            return;
            case 4:
            this.txtWatermark = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            
            #line 49 "..\..\Views\LoginWindow.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.btnSynchronizeTime_Click);
            
            #line default
            #line hidden
            return;
            case 6:
            this.txtResetPassword = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 7:
            this.txtForgotPassword = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 8:
            this.btnLogin = ((System.Windows.Controls.Button)(target));
            
            #line 174 "..\..\Views\LoginWindow.xaml"
            this.btnLogin.Click += new System.Windows.RoutedEventHandler(this.btnLogin_Click);
            
            #line default
            #line hidden
            return;
            case 9:
            this.btnCancel = ((System.Windows.Controls.Button)(target));
            
            #line 189 "..\..\Views\LoginWindow.xaml"
            this.btnCancel.Click += new System.Windows.RoutedEventHandler(this.btnCancel_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
