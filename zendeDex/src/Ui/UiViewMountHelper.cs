namespace zendeDex.Ui;

/// <summary>
/// Mounts the view of a view model as the only child of a host layout.
/// </summary>
public static class UiViewMountHelper
{
    /// <summary>
    /// A host that already shows a view bound to the same view model is left as it is, so repeated
    /// syncs don't rebuild it. A null view model empties the host.
    /// </summary>
    public static void Mount(Layout host, object? viewModel, Func<object, View> createView)
    {
        if (viewModel is not null
            && host.Children.Count == 1
            && host.Children[0] is BindableObject { BindingContext: var current }
            && ReferenceEquals(current, viewModel))
            return;

        host.Children.Clear();
        if (viewModel is null)
            return;

        var view = createView(viewModel);
        view.BindingContext = viewModel;
        UiPageLayoutHelper.ApplyFullWidth(view);
        host.Children.Add(view);
        ApplyPlatformTextFix(view);
    }

    public static void ApplyPlatformTextFix(IView? root) => MacUIKitTextFix.ApplyTo(root);
}
