/*
 * Content view whose controls come from its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui
{
    public partial class SettingsPageView : ContentView
    {
        public SettingsPageView()
        {
            // Builds those XAML controls; without it the view stays empty.
            InitializeComponent();
        }
    }
}
