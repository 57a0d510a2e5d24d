using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using LorraRo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The service server stand-in (stubs/Server) on a free loopback port, with a data folder of its
/// own, for the tests of one collection.
/// </summary>
public sealed class ServiceServer : IDisposable
{
    public readonly string Url, DataFolder = Directory.CreateTempSubdirectory("server").FullName;
    readonly Process process;

    public ServiceServer()
    {
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port;
        port.Stop();
        process = Harness.Start("Server", $"--urls {Url} --data {DataFolder}", null);
        using var http = new HttpClient();
        for (int i = 0; i < 100; i++)
        {
            try { if (http.GetAsync(Url + "/server/ping").Result.IsSuccessStatusCode) return; }
            catch (AggregateException) { }
            Thread.Sleep(100);
        }
        throw new Exception("the service server did not start");
    }

    public const string KeyPackage = "797e4416329059b2a.pss";   // the key file InitialSetUp downloads as img.pss

    /// <summary>Points the in-process app at this server, with the key file its set-up downloads.</summary>
    public void Serve()
    {
        _ = MauiServices.DataFolder;
        Environment.SetEnvironmentVariable("LORRARO_SERVICE_URL", Url);
        string key = AppGlobal.GetAppInternalDataPath(AppPathType.System, "img.pss");
        if (!File.Exists(key)) Assert.Equal(1, AppGlobal.DownloadSystemFile(KeyPackage, key, true, true).Result);
    }

    public void Dispose() { process.Kill(true); process.WaitForExit(); }
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServiceServer> { }

public static class Harness
{
    public static readonly string Root = FindRoot();

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "MyNoteBook.sln"))) dir = dir.Parent;
        return dir.FullName;
    }

    /// <summary>Starts a stand-in program (Device or Server) from where this build put it.</summary>
    internal static Process Start(string program, string args, string serverUrl)
    {
        // Built beside the tests with --artifacts-path, else in the program's own bin folder.
        string dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", program, "debug", program + ".dll"));
        if (!File.Exists(dll)) dll = Path.Combine(Root, "stubs", program, "bin", "Debug", "net10.0", program + ".dll");
        var info = new ProcessStartInfo("dotnet", $"{dll} {args}")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        if (serverUrl != null) info.Environment["LORRARO_SERVICE_URL"] = serverUrl;
        var process = Process.Start(info);
        process.ErrorDataReceived += (s, e) => { };
        process.BeginErrorReadLine();
        return process;
    }

    /// <summary>
    /// Runs the stand-in phone (stubs/Device) on the data folder with the commands, one a line, then
    /// quits it; returns all it printed.
    /// </summary>
    public static string Phone(string commands, string dataFolder = null, string serverUrl = null, int seconds = 180)
    {
        dataFolder ??= Directory.CreateTempSubdirectory("phone").FullName;
        using var process = Start("Device", $"--data {dataFolder}", serverUrl);
        var output = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.Write(commands.Trim() + "\nquit\n");
        process.StandardInput.Close();
        if (!process.WaitForExit(seconds * 1000)) { process.Kill(true); throw new TimeoutException(output.IsCompleted ? output.Result : "the phone hung"); }
        return output.Result;
    }

    /// <summary>The screens printed after each command, the start's first and the quit last.</summary>
    public static string[] Screens(string transcript) => transcript.Split("\n> ");
}
