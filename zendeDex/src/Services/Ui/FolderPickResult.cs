namespace zendeDex.Services.Ui;

/// <summary>A picked folder: its path and, on macOS, the security-scoped bookmark that reopens it.</summary>
public sealed record FolderPickResult(string Path, string? BookmarkBase64);
