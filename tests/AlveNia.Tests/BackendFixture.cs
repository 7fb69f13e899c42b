using System.Diagnostics;
using System.Text.RegularExpressions;

namespace AlveNia.Tests;

/// <summary>
/// Runs the backend stand-in (stubs/Backend) on its own port for the tests, and reads the PINs that
/// it prints as the SMS gateway.
/// </summary>
public sealed class BackendFixture : IDisposable
{
    /// <summary>
    /// One port for the whole run: the app keeps its server address for the life of the process.
    /// </summary>
    private static readonly int Port = FreePort();

    public string Url { get; } = $"https://localhost:{Port}/";

    private readonly Process _process;
    private readonly List<string> _lines = [];
    private readonly TaskCompletionSource _listening = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public BackendFixture()
    {
        var output = new DirectoryInfo(AppContext.BaseDirectory); // tests/AlveNia.Tests/bin/<configuration>/net10.0/
        var backend = Path.Combine(output.Parent!.Parent!.Parent!.Parent!.Parent!.FullName,
            "stubs", "Backend", "bin", output.Parent.Name, "net10.0", "Backend.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", [backend, "--urls", Url.TrimEnd('/')])
        {
            RedirectStandardOutput = true,
            WorkingDirectory = Path.GetDirectoryName(backend)
        })!;
        _process.OutputDataReceived += (_, e) =>
        {
            if (e.Data is null) return;
            lock (_lines) _lines.Add(e.Data);
            if (e.Data.StartsWith("Backend listening on")) _listening.TrySetResult();
        };
        _process.BeginOutputReadLine();
        if (!_listening.Task.Wait(TimeSpan.FromSeconds(60)))
        {
            throw new InvalidOperationException("the backend stand-in did not start");
        }
        Environment.SetEnvironmentVariable("API_SERVER_URL", Url);
    }

    private static int FreePort()
    {
        using var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        return ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// The PIN most recently sent to this phone.
    /// </summary>
    public string LastPin(string phone)
    {
        // The server prints the line before it answers, but the line is read here on another
        // thread: wait until the output has been quiet for a moment.
        var (count, quietSince) = (-1, Environment.TickCount64);
        for (var end = Environment.TickCount64 + 10000; Environment.TickCount64 < end; Thread.Sleep(50))
        {
            lock (_lines)
            {
                var pins = _lines.Select(line => Regex.Match(line, $@"^\[SMS\] to {Regex.Escape(phone)}: PIN (\d+)$"))
                    .Where(match => match.Success).ToList();
                if (_lines.Count != count) (count, quietSince) = (_lines.Count, Environment.TickCount64);
                else if (pins.Count > 0 && Environment.TickCount64 - quietSince >= 300) return pins[^1].Groups[1].Value;
            }
        }
        throw new InvalidOperationException($"no PIN was sent to {phone}");
    }

    public void Dispose()
    {
        _process.Kill(true);
        _process.Dispose();
    }
}
