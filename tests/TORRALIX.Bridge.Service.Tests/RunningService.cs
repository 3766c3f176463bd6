/*
 * Runs the real service as a separate dotnet process for end-to-end tests. The constructor copies
 * the service's build output into a fresh temporary folder, writes service_settings.json there and
 * builds an HttpClient for the chosen port and scheme. StartAsync launches the service and polls
 * until the API answers. StopAsync kills the process but keeps the folder, so a restart reads the
 * same saved state. Every launch clears Output, so it holds what the most recently started process
 * printed.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TORRALIX.Bridge.Service.Tests;

/// <summary>
/// The service started as the README starts it: its build output, copied to a folder of its own with this test's
/// service_settings.json on 127.0.0.1, run with dotnet.
/// </summary>
internal sealed class RunningService : IAsyncDisposable
{
    /// <summary>
    /// Resolved once per test run and shared by every instance.
    /// </summary>
    private static readonly string _BUILD_OUTPUT = FindBuildOutput();

    private readonly StringBuilder m_output = new();
    private Process? m_process;

    public string Folder { get; } = Directory.CreateTempSubdirectory("torralix-service-").FullName;
    public int Port { get; } = FreePort();
    public bool Https { get; }
    public HttpClient Client { get; }
    /// <summary>
    /// The output handlers run on other threads, so the buffer is read and written only under its
    /// lock.
    /// </summary>
    public string Output { get { lock (m_output) return m_output.ToString(); } }

    public RunningService(int autoStartMode = 0, string? certificateSubject = null)
    {
        Https = certificateSubject is not null;
        foreach (var file in Directory.GetFiles(_BUILD_OUTPUT, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(Folder, Path.GetRelativePath(_BUILD_OUTPUT, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
        File.WriteAllText(Path.Combine(Folder, "service_settings.json"), JsonSerializer.Serialize(new
        {
            port = Port,
            useHttps = Https,
            enableWebContent = true,
            certificateSubject,
            autoStartMode,
            hostBinding = "127.0.0.1"
        }));
        // The client accepts any server certificate so the HTTPS tests can reach a service that
        // uses the self-signed certificate from TestCertificate.
        Client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator })
        {
            BaseAddress = new Uri($"{(Https ? "https" : "http")}://127.0.0.1:{Port}/")
        };
    }

    public static async Task<RunningService> StartAsync(int autoStartMode = 0)
    {
        var service = new RunningService(autoStartMode);
        await service.StartAsync();
        return service;
    }

    public async Task StartAsync()
    {
        m_process = Start();
        // Makes up to 300 tries, 100 ms apart, so about 30 seconds. OK and Forbidden both mean the
        // API is listening; Forbidden comes back when an API key is required and none is sent. An
        // HttpRequestException while the service is still starting is ignored and polling goes on.
        for (var i = 0; i < 300; i++)
        {
            Assert.False(m_process.HasExited, "The service exited:\n" + Output);
            try
            {
                using var response = await Client.GetAsync("api/host/port");
                if (response.StatusCode is HttpStatusCode.OK or HttpStatusCode.Forbidden)
                    return;
            }
            catch (HttpRequestException)
            {
            }
            await Task.Delay(100);
        }
        Assert.Fail("The service did not start:\n" + Output);
    }

    public async Task StopAsync()
    {
        if (m_process is { HasExited: false })
        {
            // Kill(true) ends the whole process tree. Waiting for exit means a following
            // StartAsync or folder deletion only runs once the process is gone.
            m_process.Kill(true);
            await m_process.WaitForExitAsync();
        }
    }

    /// <summary>Runs one of the key commands, answering its prompts with <paramref name="input"/>, and returns what it printed.</summary>
    public async Task<string> RunCommandAsync(string command, string input = "")
    {
        using var process = Start(command);
        // Closing standard input after the answers means a prompt beyond them reads end of input
        // instead of waiting.
        await process.StandardInput.WriteAsync(input);
        process.StandardInput.Close();
        await process.WaitForExitAsync();
        return Output;
    }

    /// <summary>The content of a GET of <c>/api/{path}</c>.</summary>
    public async Task<JsonNode?> GetAsync(string path)
    {
        var response = await Client.GetFromJsonAsync<JsonObject>("api/" + path);
        return response!["content"];
    }

    /// <summary>The answer to a POST of <c>{"value": value}</c> to <c>/api/{path}</c>.</summary>
    public async Task<(JsonNode? Content, string? Error)> PostAsync(string path, string? value = null)
    {
        using var response = await Client.PostAsJsonAsync("api/" + path, new { value });
        var answer = (await response.Content.ReadFromJsonAsync<JsonObject>())!;
        return (answer["content"], (string?)answer["error"]);
    }

    public async ValueTask DisposeAsync()
    {
        // The process is stopped before the folder it runs from is deleted.
        await StopAsync();
        Client.Dispose();
        Directory.Delete(Folder, true);
    }

    private Process Start(params string[] args)
    {
        // Clearing here limits Output to the process being started.
        lock (m_output) m_output.Clear();
        var startInfo = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        startInfo.ArgumentList.Add(Path.Combine(Folder, "TORRALIX.Bridge.Service.dll"));
        args.ToList().ForEach(startInfo.ArgumentList.Add);
        var process = Process.Start(startInfo)!;
        // Standard output and standard error go into the same buffer, line by line as they arrive.
        process.OutputDataReceived += (_, e) => { lock (m_output) m_output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (m_output) m_output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    internal static int FreePort()
    {
        // Binding to port 0 makes the system pick a free port. The listener is stopped at once and
        // only the number is kept.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string FindBuildOutput()
    {
        // The trailing slash is trimmed so the DirectoryInfo names the output folder itself rather
        // than an empty last segment.
        var testOutput = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        var root = testOutput;
        while (!File.Exists(Path.Combine(root.FullName, "TORRALIX.Bridge.Service.slnx")))
            root = root.Parent!;
        // Walks up from the test output to the folder holding the .slnx file. The last two folder
        // names of the test output are reused under the service project's bin, so a test output
        // ending in bin/Release/F maps to TORRALIX.Bridge.Service/bin/Release/F.
        return Path.Combine(root.FullName, "TORRALIX.Bridge.Service", "bin", testOutput.Parent!.Name, testOutput.Name);
    }
}
