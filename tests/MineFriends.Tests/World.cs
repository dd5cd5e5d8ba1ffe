using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

/// <summary>
/// Fresh stand-in servers, and phones that run the app as the example launches it, each step a line of
/// standard input.
/// </summary>
public class World
{
    public const string Alice = "a1a1a1a1a1a1a1a1a1a1a1a1a1a1a1a1", Bob = "b2b2b2b2b2b2b2b2b2b2b2b2b2b2b2b2", Carol = "c3c3c3c3c3c3c3c3c3c3c3c3c3c3c3c3";
    public static readonly string[] Settings = { "MINEFRIENDS_API", "MOJANG_AUTHSERVER", "MOJANG_API", "MOJANG_SESSIONSERVER" };
    public readonly string Url;
    /// <summary>
    /// A fresh GUID per World keeps each instance's phone folders apart.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "minefriends-tests", Guid.NewGuid().ToString("N"));

    public World()
    {
        // Binding to port 0 lets the OS choose a free port, which is read and then released so
        // Servers.Start can bind it.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        Servers.Start(port);
        Url = "http://127.0.0.1:" + port;
    }

    public string Run(string phone, params string[] steps)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (var setting in Settings)
            start.Environment[setting] = Url;
        start.Environment["DEVICE_DATA"] = Path.Combine(root, phone);
        using (var process = Process.Start(start))
        {
            // The trailing newline completes the last step, and closing the input marks its end.
            process.StandardInput.Write(string.Join("\n", steps) + "\n");
            process.StandardInput.Close();
            // Reading all output before WaitForExit keeps a full output pipe from blocking the
            // app.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    string PathOf(string phone, string file)
    {
        return Path.Combine(root, phone, "com.example.minefriends", "Documents", file + ".json");
    }

    public JObject Stored(string phone, string file)
    {
        return JObject.Parse(File.ReadAllText(PathOf(phone, file)));
    }

    public void Store(string phone, string file, JObject value)
    {
        File.WriteAllText(PathOf(phone, file), value.ToString());
    }

    public string Verify(string name, string phone = null)
    {
        return Run(phone ?? name, "tap Verify Account", name.ToLower() + "@example.com", name.ToLower() + "pass");
    }

    /// <summary>
    /// asking sends a friend request that answering accepts.
    /// </summary>
    public void Befriend(string asking, string answering)
    {
        Run(asking, "tap Add", answering);
        Run(answering, "tab Requests", "tap " + asking, "Accept");
    }

    /// <summary>
    /// What the game-server plugin reports when a player logs on.
    /// </summary>
    public void LoginReport(string uuid, string ip)
    {
        using (var client = new HttpClient())
            client.PostAsync(Url + "/login", new StringContent("{\"uuid\":\"" + uuid + "\",\"ip\":\"" + ip + "\"}", Encoding.UTF8)).Result.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// What the app printed after the step, up to the next step.
    /// </summary>
    public static string After(string output, string step)
    {
        // Skips "> ", the step and the newline, so "tap Add" (7 characters) skips 10.
        string rest = output.Substring(output.IndexOf("> " + step + "\n") + step.Length + 3);
        int next = rest.IndexOf("> ");
        // With no later prompt, all remaining output belongs to this step.
        return next < 0 ? rest : rest.Substring(0, next);
    }
}
