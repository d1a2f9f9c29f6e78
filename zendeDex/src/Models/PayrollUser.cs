namespace zendeDex.Models;

public class PayrollUser
{
    public Guid Id { get; set; }
    public string PasswordHash { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
}
