using zendeDex.Bootstrap;

namespace zendeDex;

public static class MauiProgram
{
    /// <summary>
    /// Builds the app: the App class, the icon font the company menu names, and the payroll core
    /// and navigation services.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("FluentSystemIcons-Regular.ttf", "FluentIcons");
            });

        builder.Services.AddPayrollCoreServices();
        builder.Services.AddPayrollNavigationServices();

        return builder.Build();
    }
}
