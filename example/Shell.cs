/*
 * The web view's shell page, served on 127.0.0.1: it stands where the game's web UI would. It
 * defines window.vuplex.postMessage (each message comes back here and enters the web view), runs
 * the scripts the web view was given in order, each in its own try/catch, and holds the game's own
 * start button. A page that connects starts from the scripts queued after it did. The icons its
 * images name are served from the game's web folder.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using GameCore.HotUpdate.ReduxUI;
using UnityEngine;

namespace CookingHub.Example;

/// <summary>Serves the shell page, the web view's scripts, the page's messages and the web folder's icons.</summary>
public sealed class Shell(ExampleHost host, int port) : IDisposable
{
    private const string Page = """
        <!doctype html>
        <html>
        <head><meta charset="utf-8"><title>Cooking screen</title></head>
        <body style="font-family: sans-serif">
        <h2>Cooking screen (the game's web UI)</h2>
        <p>Open a stove at the example's console (<code>open &lt;stove id&gt;</code>); the plugin's panel appears here.</p>
        <button id="cooking-start">Start cooking</button>
        <script>
        window.vuplex = { postMessage: function (message) {
          fetch('/message', { method: 'POST', body: typeof message === 'string' ? message : JSON.stringify(message) });
        } };
        document.getElementById('cooking-start').onclick = function () { window.vuplex.postMessage('START'); };
        var next = -1;
        function pump() {
          fetch('/scripts?from=' + next).then(function (answer) { return answer.json(); }).then(function (batch) {
            next = batch.next;
            batch.scripts.forEach(function (script) { try { (0, eval)(script); } catch (error) { console.error(error); } });
          }).catch(function () {}).then(function () { setTimeout(pump, 150); });
        }
        pump();
        </script>
        </body>
        </html>
        """;

    private readonly HttpListener _listener = new();

    public string Address => $"http://127.0.0.1:{port}/";

    public void Start()
    {
        _listener.Prefixes.Add(Address);
        _listener.Start();
        _ = Task.Run(Serve);
    }

    public void Dispose() => _listener.Close();

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            try
            {
                Answer(context);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[shell] " + ex.Message);
            }
            finally
            {
                context.Response.Close();
            }
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        switch (request.HttpMethod, request.Url!.AbsolutePath)
        {
            case ("GET", "/"):
                Send(context, "text/html", Page.Replace("START", ReduxUISystem.StartMessage));
                break;
            case ("GET", "/scripts"):
                var from = int.TryParse(request.QueryString["from"], out var index) ? index : -1;
                var next = host.WebView.ScriptCount;
                var scripts = from < 0 ? [] : host.WebView.ScriptsFrom(from);
                Send(context, "application/json", JsonSerializer.Serialize(new { next = from < 0 ? next : from + scripts.Count, scripts }));
                break;
            case ("POST", "/message"):
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    host.Post(reader.ReadToEnd());
                }

                break;
            case ("GET", var path) when path.EndsWith(".png") && WebFile(path) is { } file:
                context.Response.ContentType = "image/png";
                context.Response.OutputStream.Write(File.ReadAllBytes(file));
                break;
            default:
                context.Response.StatusCode = 404;
                break;
        }
    }

    /// <summary>A file of the game's web folder, as the page's relative paths name it, or null.</summary>
    private static string? WebFile(string path)
    {
        var file = Path.Combine(Application.streamingAssetsPath, "WebUI", Uri.UnescapeDataString(path).TrimStart('/'));
        return File.Exists(file) ? file : null;
    }

    private static void Send(HttpListenerContext context, string type, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        context.Response.ContentType = type + "; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
    }
}
