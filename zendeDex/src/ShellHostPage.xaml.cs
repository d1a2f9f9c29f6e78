using System.ComponentModel;
using zendeDex.Ui;
using zendeDex.ViewModels;

namespace zendeDex;

/// <summary>
/// The main window's page: the shell menu and toolbar of <see cref="MainWindowViewModel"/>, and
/// the view of its current view model.
/// </summary>
public partial class ShellHostPage : ContentPage
{
    private readonly MainWindowViewModel _viewModel;

    public ShellHostPage(MainWindowViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
        ShowCurrentView();
    }

    /// <summary>The view now shown for the current view model, or null.</summary>
    public View? CurrentView => ContentHost.Children.FirstOrDefault() as View;

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(MainWindowViewModel.CurrentViewModel))
            return;

        if (MainThread.IsMainThread)
            ShowCurrentView();
        else
            MainThread.BeginInvokeOnMainThread(ShowCurrentView);
    }

    private void ShowCurrentView() =>
        UiViewMountHelper.Mount(ContentHost, _viewModel.CurrentViewModel, ViewModelViewFactory.CreateView);
}
