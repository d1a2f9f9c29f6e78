/*
 * Code-behind whose tap handler copies a tapped row's queue item into the view model's selected
 * queue item.
 */
namespace zendeDex.Views.Maui.Modules;

public partial class CheckPrintingQueueListView : ContentView
{
    public CheckPrintingQueueListView()
    {
        InitializeComponent();
    }

    private void OnQueueRowTapped(object? sender, TappedEventArgs e)
    {
        // Taps are ignored unless the sender's binding context is a queue item, and the view's own
        // context must be the printing view model.
        if (sender is not BindableObject { } element || element.BindingContext is not ViewModels.Payroll.CheckPrintQueueItem item)
            return;
        if (BindingContext is ViewModels.Payroll.CheckPrintingViewModel vm)
            vm.SelectedQueueItem = item;
    }
}
