using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Reports;

/// <summary>
/// Keeps a screen's detail or overlay area in step with its view model: whenever the binding
/// context changes or raises a property change, the selector picks the panel's view model (null
/// for none) and the host shows the view ModuleOverlayViewFactory makes for it. Callers need not
/// keep the instance; the view's event keeps it alive as long as the view.
/// </summary>
public sealed class ReportDetailOverlayBehavior
{
    private readonly Layout _host;
    private readonly BindableObject _view;
    private readonly Func<object?, object?> _selectOverlay;
    private INotifyPropertyChanged? _context;

    public ReportDetailOverlayBehavior(Layout host, BindableObject view, Func<object?, object?> selectOverlay)
    {
        _host = host;
        _view = view;
        _selectOverlay = selectOverlay;
        view.BindingContextChanged += (_, _) => Attach();
        Attach();
    }

    private void Attach()
    {
        if (_context is not null)
        {
            _context.PropertyChanged -= OnContextPropertyChanged;
        }

        _context = _view.BindingContext as INotifyPropertyChanged;
        if (_context is not null)
        {
            _context.PropertyChanged += OnContextPropertyChanged;
        }

        Sync();
    }

    private void OnContextPropertyChanged(object? sender, PropertyChangedEventArgs e) => Sync();

    /// <summary>View models may raise changes from a worker thread; the host is changed on the main thread.</summary>
    private void Sync()
    {
        if (MainThread.IsMainThread)
        {
            Mount();
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(Mount);
        }
    }

    private void Mount() => UiViewMountHelper.Mount(_host, _selectOverlay(_view.BindingContext), ModuleOverlayViewFactory.CreateView);
}
