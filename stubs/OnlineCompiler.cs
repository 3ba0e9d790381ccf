// Replacement for the online compiler that the battles PUT to (not that service): an HTTP server on
// 127.0.0.1, on a port picked when it starts, that runs each script with runghc (Debian's ghc) in a
// fresh temporary folder and answers what the run printed, as the game's Response reads it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class OnlineCompiler : IDisposable
{
    static readonly TimeSpan timeLimit = TimeSpan.FromSeconds(20);
    static readonly object oneRunAtATime = new object();
    readonly HttpListener listener = new HttpListener();

    /// <summary>The address to PUT Request's JSON to.</summary>
    public string Url { get; }

    public OnlineCompiler()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Url = "http://127.0.0.1:" + port + "/execute";
        _ = Serve();
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    static void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        int status = 200;
        object answer;
        if (request.Url.AbsolutePath != "/execute" || (request.HttpMethod != "PUT" && request.HttpMethod != "POST"))
        {
            status = 404;
            answer = new { error = "Only PUT or POST /execute is served" };
        }
        else
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            var body = JObject.Parse(reader.ReadToEnd());
            if ((string)body["language"] != "haskell")
            {
                status = 400;
                answer = new { error = "Unsupported language: " + body["language"] };
            }
            else
            {
                answer = Run((string)body["script"] ?? "");
            }
        }
        var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    /// <summary>
    /// Runs the script with runghc; output holds all that it printed, compile errors included.
    /// cpuTime is the CPU seconds of runghc and its children; memory the peak resident set, in
    /// kilobytes, of the largest child run so far (getrusage counts no finer).
    /// </summary>
    static object Run(string script)
    {
        lock (oneRunAtATime)
        {
            var folder = Directory.CreateTempSubdirectory("execute");
            try
            {
                File.WriteAllText(Path.Combine(folder.FullName, "main.hs"), script);
                var output = new StringBuilder();
                var start = new ProcessStartInfo("runghc", "main.hs")
                {
                    WorkingDirectory = folder.FullName,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                var before = ChildrenUsage();
                using (var process = Process.Start(start))
                {
                    DataReceivedEventHandler print = (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                    process.OutputDataReceived += print;
                    process.ErrorDataReceived += print;
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.StandardInput.Close();
                    if (!process.WaitForExit(timeLimit))
                    {
                        process.Kill(true);
                        lock (output) output.AppendLine("Time limit of " + timeLimit.TotalSeconds + " s exceeded");
                    }
                    process.WaitForExit();
                }
                var after = ChildrenUsage();
                double cpuSeconds = after[0] + after[2] - before[0] - before[2] + (after[1] + after[3] - before[1] - before[3]) / 1e6;
                return new { output = output.ToString(), statusCode = 200, memory = after[4].ToString(), cpuTime = cpuSeconds.ToString("0.00") };
            }
            finally
            {
                folder.Delete(true);
            }
        }
    }

    [DllImport("libc", SetLastError = true)]
    static extern int getrusage(int who, long[] usage);

    /// <summary>RUSAGE_CHILDREN: user seconds, microseconds, system seconds, microseconds, max RSS.</summary>
    static long[] ChildrenUsage()
    {
        var usage = new long[18];
        getrusage(-1, usage);
        return usage;
    }

    public void Dispose() => listener.Close();
}
