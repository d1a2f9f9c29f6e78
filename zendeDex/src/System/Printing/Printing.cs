namespace System.Printing;

/// <summary>
/// LocalPrintServer compat WPF — chưa liệt kê printer, trả về danh sách rỗng.
/// </summary>
public sealed class LocalPrintServer
{
    /// <summary>
    /// Always empty, so code enumerating queues finds no printers.
    /// </summary>
    public IEnumerable<PrintQueue> GetPrintQueues()
    {
        return Array.Empty<PrintQueue>();
    }
}

/// <summary>
/// Print queue compat WPF.
/// </summary>
public sealed class PrintQueue
{
    public string Name { get; init; } = string.Empty;
}

/// <summary>
/// PrintDialog compat WPF — hộp thoại chọn printer.
/// </summary>
public sealed class PrintDialog
{
    public PrintQueue? PrintQueue { get; set; }

    /// <summary>
    /// Always false, so print flows behave as if the user cancelled. PrintQueue is never set here.
    /// </summary>
    public bool? ShowDialog()
    {
        return false;
    }
}

/// <summary>
/// PrintTicket compat WPF — tùy chọn in (paper/orientation).
/// </summary>
public sealed class PrintTicket
{
}
