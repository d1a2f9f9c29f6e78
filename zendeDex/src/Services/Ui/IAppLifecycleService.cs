/*
 * Declares app-wide restart and shutdown calls, both synchronous with no result.
 */
namespace zendeDex.Services.Ui;

public interface IAppLifecycleService
{
    void RestartApplication();

    void ShutdownApplication();
}
