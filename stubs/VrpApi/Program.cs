// Stand-in for the roleplay web service that src/Api.cs calls on 127.0.0.1:3333: starting data from data.json, writes kept in memory.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VrpApi;

/// <summary>
/// In-process HTTP stand-in. Each collection is locked on itself while it is read or written,
/// so a test reading one should do the same: lock (server.Whitelist) { ... }.
/// </summary>
public class Server : IDisposable
{
    public const string Prefix = "http://127.0.0.1:3333/";

    public List<JsonObject> Whitelist { get; }
    public List<JsonObject> Groups { get; }
    public List<JsonObject> Skills { get; }
    public List<JsonObject> Recipes { get; }
    public List<JsonObject> Pieces { get; }
    public List<JsonObject> Logs { get; } = new List<JsonObject>();

    private readonly HttpListener listener = new HttpListener();
    private int stopped;

    private Server(string dataFile)
    {
        JsonObject root = JsonNode.Parse(File.ReadAllText(dataFile)) as JsonObject
            ?? throw new InvalidDataException(dataFile + " must hold a JSON object");
        Whitelist = Load(root, "whitelist");
        Groups = Load(root, "groups");
        Skills = Load(root, "skills");
        Recipes = Load(root, "recipes");
        Pieces = Load(root, "pieces");
        listener.Prefixes.Add(Prefix);
    }

    public static Server Start(string dataFile = null)
    {
        Server server = new Server(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
        server.listener.Start();
        Task.Factory.StartNew(server.AcceptLoop, TaskCreationOptions.LongRunning);
        return server;
    }

    public void Stop()
    {
        if (Interlocked.Exchange(ref stopped, 1) == 0)
            listener.Close();
    }

    public void Dispose() => Stop();

    private static List<JsonObject> Load(JsonObject root, string key)
    {
        List<JsonObject> list = new List<JsonObject>();
        if (root[key] is JsonArray array)
            foreach (JsonNode item in array)
                if (item is JsonObject obj)
                    list.Add((JsonObject)obj.DeepClone());
        return list;
    }

    private void AcceptLoop()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) when (Volatile.Read(ref stopped) == 1) { return; }
            Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        int status;
        string body, type = "application/json";
        try
        {
            (status, body) = Route(context.Request);
            if (status != 200) type = "text/plain";
        }
        catch (Exception e)
        {
            (status, body, type) = (500, e.Message, "text/plain");
        }
        try
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
        catch (Exception) { } // client went away or the listener was stopped
    }

    private (int, string) Route(HttpListenerRequest request)
    {
        string path = request.Url.AbsolutePath.TrimEnd('/');
        List<JsonObject> list = path switch
        {
            "/whitelist" => Whitelist, "/groups" => Groups, "/skills" => Skills,
            "/recipes" => Recipes, "/pieces" => Pieces, _ => null,
        };
        if (list != null)
        {
            if (request.HttpMethod != "GET") return (404, "not found");
            lock (list) return (200, "[" + string.Join(",", list.Select(o => o.ToJsonString())) + "]");
        }
        if (request.HttpMethod != "POST" || path is not ("/whitelist/new" or "/whitelist/dead" or "/logs/add"))
            return (404, "not found");

        JsonObject body;
        try
        {
            using StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8);
            body = JsonNode.Parse(reader.ReadToEnd()) as JsonObject;
        }
        catch (JsonException) { body = null; }
        if (body == null) return (400, "body must be a JSON object");

        if (path == "/whitelist/new")
        {
            JsonObject entry = new JsonObject
            {
                ["pid"] = body["pid"]?.DeepClone(),
                ["cid"] = body["cid"]?.DeepClone(),
                ["steamid"] = body["steamid"]?.DeepClone(),
                ["charactername"] = body["charName"]?.DeepClone(),
                ["isnew"] = true,
                ["permadeath"] = false,
                ["season"] = "",
                ["admincharacter"] = 0,
            };
            lock (Whitelist) Whitelist.Add(entry);
            return (200, entry.ToJsonString());
        }
        if (path == "/whitelist/dead")
        {
            string steamid = body["steamid"]?.ToString(), name = body["charactername"]?.ToString();
            int updated = 0;
            lock (Whitelist)
                foreach (JsonObject entry in Whitelist)
                    if (entry["steamid"]?.ToString() == steamid && entry["charactername"]?.ToString() == name)
                    {
                        entry["permadeath"] = true;
                        updated++;
                    }
            return (200, new JsonObject { ["updated"] = updated }.ToJsonString());
        }
        lock (Logs) Logs.Add(body);
        Console.WriteLine("log: " + body.ToJsonString());
        return (200, "{}");
    }

    static void Main(string[] args)
    {
        using Server server = Start(args.Length > 0 ? args[0] : null);
        Console.WriteLine("VrpApi listening on " + Prefix);
        ManualResetEventSlim done = new ManualResetEventSlim(); // not disposed: ProcessExit may still set it
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
        done.Wait();
    }
}
