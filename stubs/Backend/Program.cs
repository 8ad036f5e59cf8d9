// Stand-in for the organisation's web API: starts the server on 127.0.0.1 at the port given on the
// command line (a plain port or --urls http://127.0.0.1:PORT) and maps the token endpoint, the
// device settings hub, the push server and the data endpoints.
using Backend;

var arguments = args.Length == 1 && int.TryParse(args[0], out var port) ? new[] { "--urls", "http://127.0.0.1:" + port } : args;
var builder = WebApplication.CreateBuilder(arguments);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var api = new Api();
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Backend listening on " + string.Join(", ", app.Urls)));
app.MapPost("/Token", (Delegate)api.Token);
DeviceHub.Map(app, api);
api.MapPush(app);
app.Map("/{**path}", api.Handle);
app.Run();
