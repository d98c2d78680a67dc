// Stand-in for the VR management server, which commands the displays and the headsets and is not rebuilt
// here: a plain minimal API that answers the console's requests from data.json, as {"IsSuccess", "Message"}
// for each POST, and prints what it would pass on to the displays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

public static class VRServer
{
    public static JsonNode Data;
    public static readonly List<string> Passed = new List<string>();
    static readonly HashSet<string> loggedIn = new HashSet<string>();

    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://localhost:3000");
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "media")), RequestPath = "/media" });

        foreach (string mode in new[] { "waterfall", "vr", "live" })
            app.MapPost("/exe/" + mode, () => Reply(true, null, "start the " + mode + " mode"));

        app.MapGet("/slideshow", () => Json(Data["slideshow"]));
        app.MapPost("/slideshow", async (HttpRequest req) =>
        {
            try
            {
                Data["slideshow"] = JsonNode.Parse(await Body(req));
            }
            catch (JsonException)
            {
                return Reply(false, "輪播設定格式錯誤", null);
            }
            return Reply(true, null, "start the slideshow " + Data["slideshow"].ToJsonString());
        });

        app.MapGet("/urls", () => Json(Data["urls"]));
        app.MapPost("/urls/public", async (HttpRequest req) => Reply(true, null, "open the public sites " + await Body(req)));
        app.MapPost("/monitor", async (HttpRequest req) =>
        {
            var urls = Data["urls"]["privateUrls"].AsArray();
            bool ok = int.TryParse((await req.ReadFormAsync())["key"], out int i) && i >= 0 && i < urls.Count;
            return Reply(ok, "沒有這個網站", ok ? "open the private site " + urls[i] : null);
        });
        app.MapPost("/login", async (HttpRequest req) =>
        {
            var form = await req.ReadFormAsync();
            bool ok = Data["users"].AsArray().Any(u => (string)u["username"] == form["username"].ToString() && (string)u["password"] == form["password"].ToString());
            if (ok) loggedIn.Add(form["key"]);
            return Reply(ok, "帳號或密碼錯誤", "log " + form["username"] + " in to private site " + form["key"] + " with code " + form["code"]);
        });
        app.MapPost("/logout", async (HttpRequest req) =>
        {
            string key = (await req.ReadFormAsync())["key"];
            return Reply(loggedIn.Remove(key), "尚未登入", "log out of private site " + key);
        });

        app.MapGet("/infos/{list}", (string list) => Data["infos"][list] is JsonNode infos ? Json(infos) : Results.NotFound());
        app.MapPost("/infos/set", async (HttpRequest req) => Reply(true, null, "show the info " + (string)JsonNode.Parse(await Body(req))["Title"]));
        app.MapPost("/infos/ctrl", async (HttpRequest req) =>
        {
            int m = (int)JsonNode.Parse(await Body(req))["mode"];
            return Reply(m == 0 || m == 1, "沒有這個畫面模式", "info screen mode " + m);
        });

        app.MapGet("/vr/files", (HttpRequest req) =>
        {
            var files = Data["vr"].DeepClone();
            foreach (var file in files["Files"].AsArray()) file["path"] = req.Scheme + "://" + req.Host + "/" + (string)file["path"];
            return Json(files);
        });
        app.MapPost("/vr/control", async (HttpRequest req) => Reply(true, null, "headsets " + await Body(req)));
        return app;
    }

    static async Task<string> Body(HttpRequest req) => await new StreamReader(req.Body).ReadToEndAsync();

    static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

    static IResult Reply(bool ok, string refusal, string passed)
    {
        if (ok)
        {
            Passed.Add(passed);
            Console.WriteLine("-> displays: " + passed);
        }
        return Results.Text(JsonSerializer.Serialize(new { IsSuccess = ok, Message = ok ? "OK" : refusal }), "application/json");
    }
}
