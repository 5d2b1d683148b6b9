/*
 * Starts the test HTTP server as a child dotnet process on a free loopback port, waits until it
 * answers and kills it on Dispose. The assembly attribute turns off parallel test runs.
 */
using System.Diagnostics;
using System.Net.Sockets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WelnoTix.Tests;

/// <summary>The stand-in server from stubs/, started on 127.0.0.1 at a free port and stopped by its process id.</summary>
public sealed class StubServer : IDisposable
{
    private readonly Process _process;

    public StubServer()
    {
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root)!;
        var dll = Path.Combine(root, "stubs", "WelnoTixStubServer", "bin", "Debug", "net10.0", "WelnoTixStubServer.dll");
        // Port 0 lets the system pick a free port, which is read back and released for the server
        // to bind.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}";
        CodeFile = Path.Combine(Path.GetTempPath(), "welnotix-codes-" + port + ".txt");
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --CodeFile \"{CodeFile}\"")
        {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        })!;
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        // Reading both streams asynchronously keeps the redirected output drained.
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        using var http = new HttpClient();
        // Any HTTP response counts as started; only connection failures retry, up to 200 times at
        // 100 ms, about 20 seconds.
        for (var i = 0; i < 200; i++)
        {
            try
            {
                http.GetAsync(Url + "/api/x/plans").GetAwaiter().GetResult();
                return;
            }
            catch (HttpRequestException) { Thread.Sleep(100); }
        }
        throw new InvalidOperationException("The stand-in server did not start.");
    }

    public string Url { get; }

    /// <summary>Where the stand-in writes the e-mail sign-in codes.</summary>
    public string CodeFile { get; }

    public void Dispose()
    {
        try { Process.GetProcessById(_process.Id).Kill(); } catch (ArgumentException) { } catch (InvalidOperationException) { }
        _process.WaitForExit(5000);
    }
}

[Xunit.CollectionDefinition("server")]
public sealed class ServerCollection : Xunit.ICollectionFixture<StubServer> { }
