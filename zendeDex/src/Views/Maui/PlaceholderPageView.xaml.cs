/*
 * Compiled-XAML content view whose optional constructor argument becomes the text of its title
 * label.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaceholderPageView : ContentView
    {
        public PlaceholderPageView()
        {
            InitializeComponent();
        }

        public PlaceholderPageView(string pageTitle)
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates the label defined in the markup.
            PageTitleLabel.Text = pageTitle;
        }
    }
}
