using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
/// Runs the back end replacement and the program as child processes, as the README starts them: the program reaches
/// the server through HTTP_PROXY and keeps its files in its own persistent folder. Commands are typed as a user
/// would; each answers the screen printed after it.
/// </summary>
public sealed class AppRun : IDisposable
{
    static readonly string Bin = AppContext.BaseDirectory;
    public readonly string Root = Path.Combine(Path.GetTempPath(), "app-test-" + Guid.NewGuid().ToString("N"));
    public string PersistentPath => Path.Combine(Root, "persistent");
    public readonly int Port;
    Process server, app;
    readonly StringBuilder serverOut = new StringBuilder();
    readonly List<string> appLines = new List<string>();
    readonly Dictionary<string, string> env = new Dictionary<string, string>();
    public string Screen { get; private set; }

    public AppRun(bool withServer = true)
    {
        Directory.CreateDirectory(PersistentPath);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        if (withServer) StartServer();
    }

    /// <summary>Starts the back end replacement, serving tests/data/content or the given folder.</summary>
    public void StartServer(string content = null)
    {
        server = Launch("Server.dll", "--port " + Port + " --content \"" + (content ?? Path.Combine(Bin, "data", "content")) + "\" --data \"" + Path.Combine(Root, "server") + "\"", new Dictionary<string, string>());
        DataReceivedEventHandler read = (s, e) => { if (e.Data != null) lock (serverOut) serverOut.AppendLine(e.Data); };
        server.OutputDataReceived += read;
        server.ErrorDataReceived += read;
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
        WaitServer("Listening on port");
    }

    /// <summary>Copies tests/data/content into this run's folder, for a test that changes what the server serves.</summary>
    public string CopyContent()
    {
        string content = Path.Combine(Bin, "data", "content"), web = Path.Combine(Root, "content");
        foreach (string f in Directory.GetFiles(content, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(web, Path.GetRelativePath(content, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        return web;
    }

    public void StopServer()
    {
        server.Kill(true);
        server.WaitForExit();
    }

    /// <summary>Starts the program (again, keeping its persistent folder) and answers the first screen.</summary>
    public string Start(params string[] settings)
    {
        var vars = new Dictionary<string, string>(env) { ["HTTP_PROXY"] = "http://127.0.0.1:" + Port, ["PERSISTENT_DATA_PATH"] = PersistentPath };
        foreach (string s in settings) { int i = s.IndexOf('='); vars[s.Substring(0, i)] = s.Substring(i + 1); }
        lock (appLines) appLines.Clear();
        app = Launch("Start.dll", "", vars);
        DataReceivedEventHandler read = (s, e) => { if (e.Data != null) lock (appLines) { appLines.Add(e.Data); Monitor.PulseAll(appLines); } };
        // Errors and exceptions the program logs show among the lines before the screen.
        app.OutputDataReceived += read;
        app.ErrorDataReceived += read;
        app.BeginOutputReadLine();
        app.BeginErrorReadLine();
        return Screen = ReadScreen();
    }

    /// <summary>Types one command and answers the screen printed after it (with the log lines before it).</summary>
    public string Do(string command)
    {
        app.StandardInput.WriteLine(command);
        app.StandardInput.Flush();
        return Screen = ReadScreen();
    }

    /// <summary>Types each command in turn and answers the last screen.</summary>
    public string Do(params string[] commands)
    {
        foreach (string c in commands) Do(c);
        return Screen;
    }

    public void Quit()
    {
        app.StandardInput.WriteLine("quit");
        if (!app.WaitForExit(20000)) app.Kill(true);
        app.WaitForExit();
    }

    /// <summary>Waits for a line of the server's console that matches, and answers the match.</summary>
    public Match WaitServer(string pattern)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < 30)
        {
            Match m;
            lock (serverOut) m = Regex.Match(serverOut.ToString(), pattern, RegexOptions.RightToLeft);
            if (m.Success) return m;
            Thread.Sleep(50);
        }
        throw new TimeoutException("server printed no " + pattern + ":\n" + serverOut);
    }

    public string ServerLog { get { lock (serverOut) return serverOut.ToString(); } }

    string ReadScreen()
    {
        var text = new StringBuilder();
        var clock = Stopwatch.StartNew();
        lock (appLines)
        {
            while (true)
            {
                while (appLines.Count > 0)
                {
                    string line = appLines[0];
                    appLines.RemoveAt(0);
                    text.AppendLine(line);
                    if (line == "== end ==") return text.ToString();
                }
                if (clock.Elapsed.TotalSeconds > 90) throw new TimeoutException("no screen:\n" + text);
                if (app.HasExited && appLines.Count == 0) throw new InvalidOperationException("the program ended:\n" + text);
                Monitor.Wait(appLines, 200);
            }
        }
    }

    static Process Launch(string dll, string args, Dictionary<string, string> vars)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(Bin, dll) + "\" " + args)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8, WorkingDirectory = Bin,
        };
        foreach (var kv in vars) info.Environment[kv.Key] = kv.Value;
        return Process.Start(info);
    }

    public void Dispose()
    {
        foreach (var p in new[] { app, server })
        {
            try { if (p != null && !p.HasExited) { p.Kill(true); p.WaitForExit(); } } catch (InvalidOperationException) { }
        }
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
