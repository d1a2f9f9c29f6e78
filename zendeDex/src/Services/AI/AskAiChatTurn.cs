namespace zendeDex.Services.AI;

/// <summary>One message of an AskAI conversation: "user" or "assistant", and its text.</summary>
public sealed class AskAiChatTurn
{
    public string Role { get; init; } = "user";
    public string Content { get; init; } = string.Empty;
}
