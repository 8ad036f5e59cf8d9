// Stand-in for the organisation's device settings hub (ASP.NET SignalR 2, not Core): enough of the
// protocol for Microsoft.AspNet.SignalR.Client's HubConnection to negotiate, connect over
// server-sent events, start, invoke hub methods and receive hub invocations; plus the HTTP call that
// sends a device a command (asking it by push to connect first, when it is not on the hub).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Microsoft.AspNetCore.WebUtilities;

namespace Backend
{
    class HubClient
    {
        public string Token;
        public Guid? UserId, ProfileId;
        public string Hub;
        public JsonNode Device;
        /// <summary>Open event streams: a device whose stream has closed is gone.</summary>
        public int Streams;
        public readonly Channel<string> Out = Channel.CreateUnbounded<string>();
        /// <summary>Completed by the next CurrentDeviceSettings the device sends.</summary>
        public TaskCompletionSource<JsonNode> Settings = new TaskCompletionSource<JsonNode>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    static class DeviceHub
    {
        static readonly ConcurrentDictionary<string, HubClient> clients = new ConcurrentDictionary<string, HubClient>();
        static int cursor;

        static HubClient Client(HttpContext c) => clients.TryGetValue(c.Request.Query["connectionToken"].ToString(), out var h) ? h : null;

        static async Task Send(HttpContext c, string data)
        {
            await c.Response.WriteAsync("data: " + data + "\n\n");
            await c.Response.Body.FlushAsync();
        }

        public static void Map(WebApplication app, Api api)
        {
            app.MapGet("/signalr/negotiate", (HttpContext c) =>
            {
                // The hub name is the one the client asks for in connectionData ([{"Name":hub}]).
                var hubs = JsonNode.Parse(c.Request.Query["connectionData"].ToString() is { Length: > 0 } d ? d : "[]") as JsonArray;
                var client = new HubClient { Token = Guid.NewGuid().ToString("N"), Hub = Store.Str(hubs?.FirstOrDefault() as JsonObject, "Name") };
                lock (api.S.Gate)
                {
                    var session = api.Auth(c, out _);
                    client.UserId = session?.UserId;
                    client.ProfileId = session?.ProfileId;
                }
                clients[client.Token] = client;
                var protocol = c.Request.Query["clientProtocol"].ToString();
                return Api.J(new JsonObject
                {
                    ["Url"] = "/signalr", ["ConnectionToken"] = client.Token, ["ConnectionId"] = client.Token, ["KeepAliveTimeout"] = null,
                    ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0, ["TryWebSockets"] = false,
                    ["ProtocolVersion"] = protocol == "" ? "1.5" : protocol, ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0
                });
            });
            app.MapGet("/signalr/connect", (HttpContext c) => Stream(c, true));
            app.MapGet("/signalr/reconnect", (HttpContext c) => Stream(c, false));
            app.MapGet("/signalr/start", () => Api.J(new JsonObject { ["Response"] = "started" }));
            app.MapGet("/signalr/ping", () => Api.J(new JsonObject { ["Response"] = "pong" }));
            app.MapPost("/signalr/abort", (HttpContext c) =>
            {
                if (clients.TryRemove(c.Request.Query["connectionToken"].ToString(), out var gone))
                    gone.Out.Writer.TryComplete();
                return Results.Ok();
            });
            app.MapPost("/signalr/send", async (HttpContext c) =>
            {
                var client = Client(c);
                // The client posts "data=<json>" form-encoded but without a content type, so the body is read as it is.
                var form = QueryHelpers.ParseQuery(await new StreamReader(c.Request.Body).ReadToEndAsync());
                if (client == null || !form.TryGetValue("data", out var data) || JsonNode.Parse(data.ToString()) is not JsonObject call)
                    return Results.BadRequest();
                var method = Store.Str(call, "M");
                var argument = (Store.Prop(call, "A") as JsonArray)?.FirstOrDefault()?.DeepClone();
                lock (api.S.Gate)
                {
                    if (string.Equals(method, "DeviceConnected", StringComparison.OrdinalIgnoreCase))
                        client.Device = argument;
                    else if (string.Equals(method, "CurrentDeviceSettings", StringComparison.OrdinalIgnoreCase) && client.UserId != null)
                    {
                        api.DeviceSettings[client.UserId.Value] = argument;
                        Interlocked.Exchange(ref client.Settings, new TaskCompletionSource<JsonNode>(TaskCreationOptions.RunContinuationsAsynchronously)).TrySetResult(argument?.DeepClone());
                    }
                }
                return Api.J(new JsonObject { ["I"] = Store.Str(call, "I") });
            });

            // The command call: POST /devices/{user or profile id}/commands/{hub method}?value=N[&senderId=S].
            // With a value the device gets (senderId, value), as the brightness and volume commands take; without, no arguments.
            // A device not on the hub is first asked by push to connect. GetCurrentSettings answers with what the device sends back.
            app.MapPost("/devices/{id}/commands/{command}", async (string id, string command, int? value, string senderId) =>
            {
                var sent = 0;
                var targets = Targets(id);
                if (targets.Count == 0 && api.PushHubConnect(id))
                    for (var tries = 0; tries < 100 && targets.Count == 0; tries++)
                    {
                        await Task.Delay(200);
                        targets = Targets(id);
                    }
                var answers = targets.Select(h => h.Settings.Task).ToList();
                foreach (var client in targets)
                {
                    var args = value == null ? new JsonArray() : new JsonArray(senderId ?? "backend", value.Value);
                    var invocation = new JsonObject { ["H"] = client.Hub, ["M"] = command, ["A"] = args };
                    var message = new JsonObject { ["C"] = Interlocked.Increment(ref cursor).ToString(), ["M"] = new JsonArray(invocation) };
                    if (client.Out.Writer.TryWrite(message.ToJsonString()))
                        sent++;
                }
                if (sent > 0 && string.Equals(command, "GetCurrentSettings", StringComparison.OrdinalIgnoreCase)
                    && await Task.WhenAny(Task.WhenAll(answers), Task.Delay(TimeSpan.FromSeconds(10))) is Task<JsonNode[]> all)
                    return Api.J(all.Result.Length == 1 ? all.Result[0] : new JsonArray(all.Result));
                return sent > 0 ? Api.J(new JsonObject { ["Sent"] = sent }) : Results.NotFound();
            });
            app.MapGet("/devices", () => Api.J(new JsonArray(clients.Values.Select(h => (JsonNode)new JsonObject
            {
                ["ConnectionId"] = h.Token, ["UserId"] = h.UserId, ["Hub"] = h.Hub, ["Device"] = h.Device?.DeepClone()
            }).ToArray())));
            app.MapGet("/devices/{id}/settings", (Guid id) =>
            {
                lock (api.S.Gate)
                    return api.DeviceSettings.TryGetValue(id, out var s) ? Api.J(s?.DeepClone()) : Results.NotFound();
            });
        }

        /// <summary>The hub clients of the user or profile id that have announced themselves (DeviceConnected).</summary>
        static List<HubClient> Targets(string id) => clients.Values.Where(h => h.Device != null && h.Streams > 0 && (Same(h.UserId?.ToString(), id) || Same(h.ProfileId?.ToString(), id)
            || Same(Store.Str(h.Device as JsonObject, "ProfileId"), id))).ToList();

        static bool Same(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The server-sent events stream: "initialized", the init message (S=1) on connect, then
        /// each queued hub invocation until the client goes away.
        /// </summary>
        static async Task Stream(HttpContext c, bool connect)
        {
            var client = Client(c);
            if (client == null || c.Request.Query["transport"] != "serverSentEvents")
            {
                c.Response.StatusCode = 400;
                return;
            }
            c.Response.ContentType = "text/event-stream";
            c.Response.Headers.CacheControl = "no-cache";
            await Send(c, "initialized");
            if (connect)
                await Send(c, new JsonObject { ["C"] = Interlocked.Increment(ref cursor).ToString(), ["S"] = 1, ["M"] = new JsonArray() }.ToJsonString());
            Interlocked.Increment(ref client.Streams);
            try
            {
                await foreach (var message in client.Out.Reader.ReadAllAsync(c.RequestAborted))
                    await Send(c, message);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                Interlocked.Decrement(ref client.Streams);
            }
        }
    }
}
