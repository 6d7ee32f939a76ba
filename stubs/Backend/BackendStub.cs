// Stand-in for the game's servers: the mediation config server and the analytics event endpoint, as one small
// HttpListener on a free loopback port. POST .../mediation answers the config in Backend/mediation.json (mediation
// events, posted to the same path, are logged too); POST .../event logs each event of the batch and answers 200;
// anything else 404.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Start binds a TcpListener to port 0 only to learn a free loopback port, then serves that port
/// with HttpListener. Requests are handled one at a time on a background task, because Serve awaits
/// each context and answers it before asking for the next. Stop closes the listener, which makes
/// the pending GetContextAsync fail and ends the loop. Calling Start again before Stop returns the
/// same URL without opening a second listener.
/// </summary>
public static class BackendStub
{
    private static HttpListener listener;
    private static string baseUrl;

    /// <summary>Starts listening (once) and returns the base URL, e.g. http://127.0.0.1:PORT.</summary>
    public static string Start()
    {
        if (listener == null)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            baseUrl = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            Task.Run(() => Serve(listener));
            Debug.Log("[Backend] listening on " + baseUrl);
        }

        return baseUrl;
    }

    public static void Stop()
    {
        if (listener != null)
        {
            listener.Close();
            listener = null;
            baseUrl = null;
            Debug.Log("[Backend] stopped");
        }
    }

    private static async Task Serve(HttpListener server)
    {
        while (server.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await server.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }

            Answer(context);
        }
    }

    private static void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath.TrimEnd('/');
        string body;
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }

        int status = 404;
        string answer = string.Empty;
        if (context.Request.HttpMethod == "POST" && path.EndsWith("/mediation"))
        {
            JObject request = Parse(body);
            if (request != null && request["type"] != null)
            {
                Debug.Log("[Backend] mediation event " + request["type"] + " advertiser=" + request["advertiser"] + " value=" + request["value"]);
            }
            else
            {
                Debug.Log("[Backend] mediation config for " + (request == null ? "?" : (string)request["app_id"]));
            }

            status = 200;
            answer = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Backend", "mediation.json"));
        }
        else if (context.Request.HttpMethod == "POST" && path.EndsWith("/event"))
        {
            JObject request = Parse(body);
            JArray events = request == null ? null : request["events"] as JArray;
            foreach (JToken e in events ?? new JArray())
            {
                Debug.Log("[Backend] event " + e["event_type"] + " value=" + e["value"] + " online=" + e["online"]);
            }

            status = 200;
        }
        else
        {
            Debug.Log("[Backend] " + context.Request.HttpMethod + " " + path + " -> 404");
        }

        byte[] bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    private static JObject Parse(string body)
    {
        try
        {
            return JObject.Parse(body);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
