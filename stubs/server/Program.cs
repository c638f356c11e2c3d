// Stand-in for the game's server (not rebuilt): serves a folder's files and stores deals sent
// with PUT ?cmd=send.
// Usage: GameServer PORT [FOLDER]   (FOLDER defaults to the www folder next to the program)
using System;
using System.IO;
using System.Net;
using System.Text;

public static class Program
{
    public static int Main(string[] args)
    {
        int port;
        if (args.Length < 1 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
        {
            Console.Error.WriteLine("usage: GameServer PORT [FOLDER]");
            return 2;
        }
        string folder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "www"));
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
        Console.Out.Flush();
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                Handle(context, folder);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
            finally
            {
                context.Response.Close();
            }
        }
    }

    private static void Handle(HttpListenerContext context, string folder)
    {
        HttpListenerRequest request = context.Request;
        string rawPath = request.RawUrl.Split('?')[0];
        string method = request.HttpMethod;
        if ((method == "GET" || method == "HEAD") && request.QueryString["cmd"] == null)
        {
            // The raw path is used, so dot segments are resolved here and checked against the folder.
            string file = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(rawPath).TrimStart('/')));
            bool inside = file.StartsWith(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
            if (!inside || !File.Exists(file))
            {
                Console.WriteLine(method + " " + rawPath + " 404");
                Answer(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string type = ext == ".json" ? "application/json" : ext == ".md5" ? "text/plain" : "application/octet-stream";
            Console.WriteLine(method + " " + rawPath + " 200");
            Answer(context, 200, type, File.ReadAllBytes(file));
            return;
        }
        if (method == "PUT" && request.QueryString["cmd"] == "send")
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            byte[] json;
            try
            {
                json = Convert.FromBase64String(body.Trim());
            }
            catch (FormatException)
            {
                Console.WriteLine("PUT " + request.RawUrl + " 400 (body is not Base64)");
                Answer(context, 400, "text/plain", Encoding.UTF8.GetBytes("body is not Base64"));
                return;
            }
            string dir = Path.Combine(folder, "received");
            Directory.CreateDirectory(dir);
            int n = 1;
            while (File.Exists(Path.Combine(dir, "deal-" + n + ".json")))
            {
                n++;
            }
            File.WriteAllBytes(Path.Combine(dir, "deal-" + n + ".json"), json);
            Console.WriteLine("received deal -> received/deal-" + n + ".json (" + json.Length + " bytes)");
            Answer(context, 200, "text/plain", Encoding.UTF8.GetBytes("ok"));
            return;
        }
        Console.WriteLine(method + " " + request.RawUrl + " 400");
        Answer(context, 400, "text/plain", Encoding.UTF8.GetBytes("bad request"));
    }

    private static void Answer(HttpListenerContext context, int status, string type, byte[] body)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = type;
        context.Response.ContentLength64 = body.Length;
        if (context.Request.HttpMethod != "HEAD")
        {
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
