namespace zendeDex.Views.Maui
{
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Views/Maui/ClientConsolePageView.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Skip)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen, Version=10.0.0.0, Culture=neutral, PublicKeyToken=null", "10.0.0.0")]
    public partial class ClientConsolePageView : global::zendeDex.Ui.MacSafeContentView
    {

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::zendeDex.Ui.MacSafeContentView PageRoot;

        public ClientConsolePageView()
        {
            InitializeComponent();
        }
    }
}
