// Stand-in for the salon-management system's payroll export API (see SalonServer.cs).
// Usage: zendeDex.SalonServer --appointments FILE.json [--port 5095] [--key STAFF_API_KEY]
// FILE.json: {"technicians":[{"id":7,"name":"Ana Souza","commissionRate":0.4}],
//             "appointments":[{"technicianId":7,"start":"2026-03-02T09:00","end":"2026-03-02T11:30",
//                              "serviceAmount":120,"tipCash":20,"tipCheck":0}]}
// In the program, set the company's salon-management URL to http://127.0.0.1:5095 and the same key.
string Arg(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var port = int.Parse(Arg("--port", "5095"));
var app = zendeDex.SalonServer.SalonServer.Create(port, Arg("--key", "local-staff-key"), Arg("--appointments", "appointments.json"));
Console.WriteLine($"Salon-management stand-in listening on http://127.0.0.1:{port}/api/payroll/export");
await app.RunAsync();
