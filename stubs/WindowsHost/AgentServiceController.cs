// Stand-in for the Windows service control manager and its one service the agent manages, "DaldaTra
// Agent": the service exists while the agent exe is installed at PathHelpers.AgentExeInstallPath,
// Start runs that exe as the service control manager would ("service run"), Stop ends it, and its
// status tells whether that process runs. The process id and the service's output are kept in the
// state folder.
using System.Diagnostics;
using System.ServiceProcess;
using Daldatra.Agent.Persistent;
using Daldatra.Shared.Abstractions.Device.Windows;

namespace Daldatra.WindowsHost;

public sealed class AgentServiceController(string stateDirectory) : IServiceController
{
    public IService[] GetServices() => File.Exists(PathHelpers.AgentExeInstallPath) ? [new AgentService(stateDirectory)] : [];

    private sealed class AgentService(string stateDirectory) : IService
    {
        private string PidFile => Path.Combine(stateDirectory, "service.pid");

        public string ServiceName => PathHelpers.AgentServiceName;

        public ServiceControllerStatus Status => RunningProcess() is null ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running;

        public void Start()
        {
            if (RunningProcess() is not null)
            {
                throw new InvalidOperationException($"An instance of the service '{ServiceName}' is already running.");
            }
            Directory.CreateDirectory(stateDirectory);
            var start = new ProcessStartInfo("/bin/sh", ["-c", "exec \"$0\" service run >>\"$1\" 2>&1", Path.GetFullPath(PathHelpers.AgentExeInstallPath), Path.Combine(stateDirectory, "service.log")])
            {
                WorkingDirectory = Environment.CurrentDirectory,
            };
            using var process = Process.Start(start)!;
            File.WriteAllText(PidFile, process.Id.ToString());
        }

        public void Stop()
        {
            if (RunningProcess() is { } process)
            {
                // SIGTERM, so the agent stops its host gracefully, as on a service stop.
                using var kill = Process.Start("kill", ["-TERM", process.Id.ToString()]);
                kill.WaitForExit();
            }
        }

        public async Task WaitForStatusAsync(ServiceControllerStatus desiredStatus, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= deadline)
                {
                    throw new System.ServiceProcess.TimeoutException($"The service '{ServiceName}' did not reach {desiredStatus} within {timeout}.");
                }
                await Task.Delay(250, cancellationToken);
            }
        }

        public void Dispose()
        {
        }

        private Process? RunningProcess() => LiveProcess(PidFile);
    }

    /// <summary>
    /// The live process whose id the file holds, or null when the file is missing or that
    /// process has ended.
    /// </summary>
    internal static Process? LiveProcess(string pidFile)
    {
        try
        {
            var process = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile)));
            return process.HasExited ? null : process;
        }
        catch (Exception ex) when (ex is IOException or FormatException or ArgumentException or InvalidOperationException)
        {
            return null;
        }
    }
}
