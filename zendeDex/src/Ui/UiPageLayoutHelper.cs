namespace zendeDex.Ui;

/// <summary>
/// Layout defaults shared by hosted pages and module views.
/// </summary>
public static class UiPageLayoutHelper
{
    /// <summary>
    /// Lets the view take the whole width its parent gives it.
    /// </summary>
    public static void ApplyFullWidth(View view)
    {
        view.HorizontalOptions = LayoutOptions.Fill;
    }
}
