// Replacement for the app's content server: registers devices, hands out the settings and the
// endpoint names, serves the modes, infos and videos changed since a sync date, takes token
// updates and serves files, all from the JSON data file named first on the command line
// (README.md gives its form). Registered devices are kept beside it in NAME.devices.json. Each
// request served prints one line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

var dataPath = Path.GetFullPath(args[0]);
var data = JsonNode.Parse(File.ReadAllText(dataPath)).AsObject();
var filesDir = Path.Combine(Path.GetDirectoryName(dataPath), (string)data["Files"] ?? "files");
var devicesPath = Path.ChangeExtension(dataPath, ".devices.json");
var devices = File.Exists(devicesPath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(devicesPath)) : new Dictionary<string, string>();

var builder = WebApplication.CreateBuilder(args.Skip(1).ToArray());
builder.Logging.ClearProviders();
var app = builder.Build();
app.Lifetime.ApplicationStarted.Register(() =>
    Print("listening on " + string.Join(" ", app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses)));

app.MapPost("/base/api/{name}", async (string name, HttpRequest request) =>
{
    var body = await JsonNode.ParseAsync(request.Body);
    var deviceId = (string)body?["DeviceId"];
    if (name == "cricket")
    {
        if (string.IsNullOrEmpty(deviceId))
        {
            Print("register refused: no device id");
            return Results.Json(new { Status = false });
        }
        var token = (string)body["DeviceToken"];
        lock (devices)
        {
            Print($"register {deviceId} ({(devices.ContainsKey(deviceId) ? "known" : "new")}): type {body["DeviceType"]}, version {body["DeviceVersion"]}, token {token ?? "unchanged"}");
            devices[deviceId] = token ?? devices.GetValueOrDefault(deviceId);
            File.WriteAllText(devicesPath, JsonSerializer.Serialize(devices));
        }
        var settings = data["Settings"]?.DeepClone().AsObject();
        if (settings != null)
        {
            foreach (var counter in new[] { "ModeCounter", "InfoCounter", "VideoCounter" })
                settings[counter] = (string)data[counter];
        }
        var site = $"{request.Scheme}://{request.Host}/base/api/";
        return Results.Text(new JsonObject { ["Url"] = site, ["ServerDate"] = DateTime.Now, ["DeviceId"] = deviceId, ["Status"] = true, ["Response"] = settings }.ToJsonString(), "application/json");
    }
    if (name == "updatetoken")
    {
        bool known;
        lock (devices)
        {
            known = devices.ContainsKey(deviceId ?? "");
            if (known)
            {
                devices[deviceId] = (string)body["DeviceToken"];
                File.WriteAllText(devicesPath, JsonSerializer.Serialize(devices));
            }
        }
        Print($"updatetoken {deviceId}: {body["DeviceToken"]}{(known ? "" : " refused, unknown device")}");
        return Results.Json(new { Message = known ? "Token updated" : "Unknown device", Status = known });
    }
    var table = name == (string)data["ModeCounter"] ? "Modes" : name == (string)data["InfoCounter"] ? "Infos" : name == (string)data["VideoCounter"] ? "Videos" : null;
    if (table == null)
        return Results.NotFound();
    var since = body?["SyncDate"] is JsonNode syncDate ? (DateTime)syncDate : DateTime.MinValue;
    var rows = data[table].AsArray().Where(r => (DateTime)r["Changed"] > since).Select(r => r.DeepClone()).ToArray();
    Print($"{name} {deviceId}: {rows.Length} rows changed since {(since == DateTime.MinValue ? "ever" : since.ToString("s"))}");
    return Results.Text(new JsonArray(rows).ToJsonString(), "application/json");
});

app.MapGet("/{**path}", (string path) =>
{
    var file = Path.Combine(filesDir, path ?? "");
    var found = File.Exists(file);
    Print($"get /{path}: {(found ? "sent" : "not found")}");
    return found ? Results.Bytes(File.ReadAllBytes(file), "application/octet-stream") : Results.NotFound();
});

app.Run();

static void Print(string line)
{
    Console.WriteLine(line);
    Console.Out.Flush();
}
