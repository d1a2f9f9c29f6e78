namespace zendeDex.Services.Reminders;

/// <summary>
/// Event args raised when SMS delivery has no available prepaid credit.
/// </summary>
public sealed class SmsOutOfCreditEventArgs : EventArgs
{
    /// <summary>
    /// Both values are stored exactly as given. They are read-only after construction.
    /// </summary>
    public SmsOutOfCreditEventArgs(string purchaseUrl, string message)
    {
        PurchaseUrl = purchaseUrl;
        Message = message;
    }

    public string PurchaseUrl { get; }
    public string Message { get; }
}
