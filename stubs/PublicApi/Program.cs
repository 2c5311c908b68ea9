// Stand-in for the host program's PublicApi, which commands real Android devices and is not
// rebuilt here. It serves the endpoints that 002_Android calls under /api/v1, with devices read at
// start from a JSON file (PublicApi:DevicesFile, devices.json by default). PublicApi:Host is what
// /capabilities reports; with PublicApi:ApiKey set, every call needs "Authorization: Bearer <key>".
using System.Text.Json;
using System.Text.Json.Nodes;

WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
string host = builder.Configuration["PublicApi:Host"] ?? "projectmaker";
string apiKey = builder.Configuration["PublicApi:ApiKey"] ?? string.Empty;
string devicesFile = Path.Combine(AppContext.BaseDirectory, builder.Configuration["PublicApi:DevicesFile"] ?? "devices.json");
List<Device> devices = JsonSerializer.Deserialize<List<Device>>(File.ReadAllText(devicesFile), JsonSerializerOptions.Web) ?? [];

WebApplication app = builder.Build();

app.Use(async (context, next) =>
{
    if (apiKey.Length > 0 && context.Request.Headers.Authorization.ToString() != "Bearer " + apiKey)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        await context.Response.WriteAsJsonAsync(new { message = "The API key is missing or not valid." });
        return;
    }
    await next();
});

RouteGroupBuilder api = app.MapGroup("/api/v1");
api.MapGet("/capabilities", () => new { host });
api.MapGet("/android/devices", () => new { devices = devices.Select(Metadata) });
api.MapGet("/android/devices/{id:int}", (int id) => Find(id, device => Results.Ok(Metadata(device))));
api.MapPost("/android/devices/{id:int}/start", (int id) => Find(id, device =>
{
    device.Running = true;
    return Results.Ok(new { success = device.Running });
}));
api.MapGet("/android/devices/{id:int}/screen", (int id) => Running(id, device => Results.Ok(new { width = device.Width, height = device.Height })));
api.MapGet("/android/devices/{id:int}/source", (int id) => Running(id, device => Results.Ok(new { source = device.Source })));
api.MapGet("/android/devices/{id:int}/apps", (int id) => Find(id, device => Results.Ok(new { applications = device.Apps?.ToJsonString() ?? "[]" })));

app.Run();

object Metadata(Device device) => new { id = device.Id, name = device.Name, title = device.Title, isRunning = device.Running };

IResult Find(int id, Func<Device, IResult> answer)
{
    Device? device = devices.FirstOrDefault(d => d.Id == id);
    return device is null
        ? Results.Json(new { message = $"No device with id {id}." }, statusCode: StatusCodes.Status404NotFound)
        : answer(device);
}

IResult Running(int id, Func<Device, IResult> answer) => Find(id, device => device.Running
    ? answer(device)
    : Results.Json(new { message = $"Device {id} is not running; start it first." }, statusCode: StatusCodes.Status409Conflict));

internal sealed class Device
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public bool Running { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public string Source { get; set; } = string.Empty;
    public JsonArray? Apps { get; set; }
}
