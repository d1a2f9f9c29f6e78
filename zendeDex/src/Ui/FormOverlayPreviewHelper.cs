/*
 * Builds a form overlay preview spec for the form preview view models it recognizes, or returns
 * null for anything else. For W-2, W-3, 1099-NEC, 1099-MISC and 1096 previews it reads the overlay
 * service and model out of the view model's private fields. The 941 and field-value previews take
 * the service from the running app's service provider instead.
 */
using zendeDex.Services;
using zendeDex.ViewModels.Reports;
using zendeDex.ViewModels.YearEnd;

namespace zendeDex.Ui;

public static class FormOverlayPreviewHelper
{
    /// <summary>
    /// Reads the private _overlayService, _model and _company fields (of the view model's class or
    /// its base) by reflection, so renaming those fields breaks this at run time with an
    /// InvalidOperationException.
    /// </summary>
    public static FormOverlayRenderSpec? Resolve(object? viewModel)
    {
        if (viewModel is null)
            return null;

        // W-2 and both 1099 forms pass the selected copy; W-3 and 1096 build from the model alone.
        return viewModel switch
        {
            W2PreviewViewModel vm => GetField<IFormOverlayService>(vm, "_overlayService").BuildW2Overlay(
                GetField<Models.YearEnd.W2Model>(vm, "_model"), vm.SelectedCopy),
            W3PreviewViewModel vm => GetField<IFormOverlayService>(vm, "_overlayService").BuildW3Overlay(
                GetField<Models.YearEnd.W3Model>(vm, "_model")),
            NEC1099PreviewViewModel vm => GetField<IFormOverlayService>(vm, "_overlayService").Build1099NecOverlay(
                GetField<Models.YearEnd.NEC1099Model>(vm, "_model"), vm.SelectedCopy),
            MISC1099PreviewViewModel vm => GetField<IFormOverlayService>(vm, "_overlayService").Build1099MiscOverlay(
                GetField<Models.YearEnd.MISC1099Model>(vm, "_model"), vm.SelectedCopy),
            Form1096PreviewViewModel vm => GetField<IFormOverlayService>(vm, "_overlayService").Build1096Overlay(
                GetField<Models.YearEnd.Form1096Model>(vm, "_model")),
            Form941PreviewViewModel vm => ResolveOverlayService().BuildForm941Overlay(
                vm.Report, GetField<Models.Company>(vm, "_company")),
            OfficialFormPreviewViewModel vm when vm.PdfFieldValues is { Count: > 0 } =>
                ResolveOverlayService().BuildPreviewFromFieldValues(vm.FormFieldMapKey, vm.PdfFieldValues),
            _ => null
        };
    }

    /// <summary>
    /// Throws when there is no current application, handler or MAUI context, as well as when the
    /// service is missing, because each step uses a null-conditional and ends in the same throw.
    /// </summary>
    private static IFormOverlayService ResolveOverlayService() =>
        Microsoft.Maui.Controls.Application.Current?.Handler?.MauiContext?.Services.GetService(typeof(IFormOverlayService)) as IFormOverlayService
        ?? throw new InvalidOperationException($"{nameof(IFormOverlayService)} is not registered.");

    private static TField GetField<TField>(object target, string name)
    {
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        // Looks only on the object's own type and then its direct base type, so a field declared
        // two levels up is reported as not found.
        var field = target.GetType().GetField(name, flags) ?? target.GetType().BaseType?.GetField(name, flags);
        if (field is null)
            throw new InvalidOperationException($"Field '{name}' was not found on {target.GetType().Name}.");
        return (TField)field.GetValue(target)!;
    }
}
