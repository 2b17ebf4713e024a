// Stand-in for the content server (CMS): the listing API at /api/index.php/page and the content files, from ./content.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public static class Program
{
    static string contentFolder;
    static JsonArray catalogue;
    static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("CMS_PORT") ?? "8765";
        contentFolder = FindContentFolder();
        catalogue = (JsonArray)JsonNode.Parse(File.ReadAllText(Path.Combine(contentFolder, "catalogue.json")));

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("CMS stand-in listening on http://127.0.0.1:" + port);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Handle(context));
        }
    }

    // The content folder sits beside the project (stubs/cms/content), above bin/ when run from the build output.
    static string FindContentFolder()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (string dir = start; dir != null; dir = Path.GetDirectoryName(dir))
            {
                if (File.Exists(Path.Combine(dir, "content", "catalogue.json")))
                    return Path.GetFullPath(Path.Combine(dir, "content"));
            }
        }
        throw new DirectoryNotFoundException("content/catalogue.json not found");
    }

    static void Handle(HttpListenerContext context)
    {
        HttpListenerResponse response = context.Response;
        string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
        try
        {
            if (path == "/api/index.php/page")
                Send(response, 200, "application/json", Encoding.UTF8.GetBytes(Listing(context.Request).ToJsonString(jsonOptions)));
            else if (path == "/")
                Send(response, 200, "text/html", Encoding.UTF8.GetBytes("<!DOCTYPE html><html><body>Brush Time CMS stand-in</body></html>"));
            else
                SendFile(response, path);
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
            try { Send(response, 500, "text/plain", Encoding.UTF8.GetBytes("error")); } catch (Exception) { }
        }
        Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + response.StatusCode);
    }

    // filter_field[]=F&filter_value[]=V pairs, all of which must match; page=-1 (all) is the only paging the game asks for.
    static JsonObject Listing(HttpListenerRequest request)
    {
        string[] fields = request.QueryString.GetValues("filter_field[]") ?? new string[0];
        string[] values = request.QueryString.GetValues("filter_value[]") ?? new string[0];
        JsonArray items = new JsonArray();
        foreach (JsonObject item in catalogue)
        {
            bool match = true;
            for (int i = 0; i < fields.Length; i++)
                match &= i < values.Length && item[fields[i]] != null && item[fields[i]].ToString() == values[i];
            if (!match)
                continue;
            JsonObject copy = (JsonObject)item.DeepClone();
            copy.Remove("lang");
            items.Add(copy);
        }
        return new JsonObject { ["status"] = "success", ["data"] = new JsonObject { ["data"] = items } };
    }

    static void SendFile(HttpListenerResponse response, string path)
    {
        string root = contentFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
        if (!file.StartsWith(root, StringComparison.Ordinal) || !File.Exists(file))
        {
            Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            return;
        }
        string type = Path.GetExtension(file) switch
        {
            ".png" => "image/png",
            ".wav" => "audio/wav",
            ".json" => "application/json",
            _ => "application/octet-stream"
        };
        Send(response, 200, type, File.ReadAllBytes(file));
    }

    static void Send(HttpListenerResponse response, int status, string type, byte[] body)
    {
        response.StatusCode = status;
        response.ContentType = type;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }
}
