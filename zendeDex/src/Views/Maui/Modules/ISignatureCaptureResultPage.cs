namespace zendeDex.Views.Maui.Modules;

/// <summary>Result page created by dialog shell; parent injects callback before push.</summary>
public interface ISignatureCaptureResultPage
{
    /// <summary>Sets the callback invoked when the result page completes.</summary>
    /// <param name="callback">True = Yes, false = No.</param>
    void SetResultCallback(Action<bool> callback);
}
