// Stand-in for the salon-management system whose payroll export API a company connects in its
// settings (Company.SalonManagementBaseUrl and the staff API key). It listens on 127.0.0.1 only and
// computes the export from the appointments file it is given, read afresh on each call: for each
// technician, the hours of their completed appointments in the period, the service revenue, the
// commission at their rate, and the cash and check tips.
using System.Globalization;
using System.Text.Json;

namespace zendeDex.SalonServer;

public sealed class SalonBook
{
    public List<Technician> Technicians { get; set; } = new();
    public List<Appointment> Appointments { get; set; } = new();
}

public sealed class Technician
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public decimal CommissionRate { get; set; }
}

public sealed class Appointment
{
    public int TechnicianId { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public decimal ServiceAmount { get; set; }
    public decimal TipCash { get; set; }
    public decimal TipCheck { get; set; }
    public bool Cancelled { get; set; }
}

public static class SalonServer
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static WebApplication Create(int port, string staffApiKey, string appointmentsPath)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        var app = builder.Build();

        // The payroll export the program's import reads: ?start=yyyy-MM-dd&end=yyyy-MM-dd, both days included.
        app.MapGet("/api/payroll/export", async (HttpRequest request, string start, string end) =>
        {
            if (request.Headers["X-Staff-Api-Key"].ToString() != staffApiKey)
                return Results.Unauthorized();
            if (!DateTime.TryParseExact(start, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var from)
                || !DateTime.TryParseExact(end, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var to)
                || to < from)
                return Results.BadRequest("start and end must be yyyy-MM-dd, start on or before end");
            if (!File.Exists(appointmentsPath))
                return Results.NotFound("No appointments file at " + appointmentsPath);

            var book = JsonSerializer.Deserialize<SalonBook>(await File.ReadAllTextAsync(appointmentsPath), Json) ?? new SalonBook();
            return Results.Json(Export(book, from, to), Json);
        });

        return app;
    }

    public static object Export(SalonBook book, DateTime from, DateTime to)
    {
        var lastTick = to.Date.AddDays(1);
        var technicians = book.Technicians
            .Select(tech =>
            {
                var done = book.Appointments
                    .Where(a => a.TechnicianId == tech.Id && !a.Cancelled && a.Start >= from.Date && a.Start < lastTick && a.End > a.Start)
                    .ToList();
                var revenue = done.Sum(a => a.ServiceAmount);
                return new
                {
                    nailTechId = tech.Id,
                    name = tech.Name,
                    regularHours = Math.Round((decimal)done.Sum(a => (a.End - a.Start).TotalHours), 2),
                    serviceRevenueTotal = revenue,
                    commission = Math.Round(revenue * tech.CommissionRate, 2, MidpointRounding.AwayFromZero),
                    tipCash = done.Sum(a => a.TipCash),
                    tipCheck = done.Sum(a => a.TipCheck),
                    appointments = done.Count
                };
            })
            .Where(t => t.appointments > 0)
            .ToList();
        return new { periodStart = from.Date, periodEnd = to.Date, technicians };
    }
}
