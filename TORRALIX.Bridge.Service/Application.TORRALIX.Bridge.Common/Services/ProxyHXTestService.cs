using System.Diagnostics;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Application.TORRALIX.Common;

using Microsoft.Extensions.Logging;

namespace Application.TORRALIX.Bridge.Common.Services;

/// <summary>Asks the ProxyHX GPU test program, which stands in this program's folder, for the GPUs the HX encoder can use.</summary>
public sealed class ProxyHXTestService
{
    public const string PROCESS_NAME = "ProxyHX GPU Test";

    private readonly BridgeSettings m_settings;
    private readonly ILogger m_logger;
    private List<string> m_gpuList;

    public ProxyHXTestService(BridgeSettings settings, ILogger<ProxyHXTestService> logger)
    {
        m_settings = settings;
        m_logger = logger;
    }

    public HostModel HostModel => m_settings.HostModel;

    /// <summary>The GPU names the test program reports, "Auto" among them; null where they can't be obtained.</summary>
    public IEnumerable<string> GPUList => m_gpuList ??= ReadGPUList();

    /// <summary>
    /// Called again on each read of GPUList while it returns null; only a list is kept.
    /// </summary>
    private List<string> ReadGPUList()
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(ProcessHost.GetProgramPath(PROCESS_NAME)) { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true })!;
            // Reading all output before WaitForExit keeps a full pipe from stalling the child;
            // TrimEntries strips the "\r" of Windows line ends.
            var gpus = process.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            process.WaitForExit();

            // A non-zero exit discards whatever was printed.
            return process.ExitCode == 0 ? gpus : null;
        }
        catch (Exception e)
        {
            m_logger.LogError(e, $"Failed to obtain the GPU list from {PROCESS_NAME}.");
            return null;
        }
    }
}
