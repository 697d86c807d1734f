// Host stand-in: the way to start the agent on a machine that is not Windows. It registers
// file-backed stand-ins for the Windows registry, the service control manager and the Global\
// named semaphores and events (state kept in /usr/share/DaldatraWindowsHost), then hands over to
// the agent's own start, Daldatra.Agent.Program.RunAsync, with the same arguments.
using Daldatra.Shared.Abstractions.Device.Windows;
using Daldatra.Shared.Abstractions.Device.Windows.Threading;
using Daldatra.WindowsHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

var stateDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DaldatraWindowsHost");
// "host-service start|stop|status" does what the service control manager would do with the
// installed agent service, for a person at the command line.
if (args is ["host-service", var action])
{
    using var service = new AgentServiceController(stateDirectory).GetServices().SingleOrDefault();
    if (service is null)
    {
        Console.Error.WriteLine("The agent service is not installed: no agent exe at " + Daldatra.Agent.Persistent.PathHelpers.AgentExeInstallPath);
        return 1;
    }
    if (action == "start") service.Start();
    if (action == "stop") service.Stop();
    await service.WaitForStatusAsync(action == "stop" ? System.ServiceProcess.ServiceControllerStatus.Stopped : service.Status, TimeSpan.FromSeconds(30));
    Console.WriteLine($"{service.ServiceName}: {service.Status}");
    return 0;
}
var builder = Host.CreateApplicationBuilder(args);
builder.Services.AddSingleton<IRegistryAccessor>(new FileRegistry(Path.Combine(stateDirectory, "registry.json")));
builder.Services.AddSingleton<IServiceController>(new AgentServiceController(stateDirectory));
builder.Services.AddSingleton<IGlobalSemaphoreProvider>(new FileGlobalSemaphoreProvider(stateDirectory));
builder.Services.AddSingleton<IGlobalEventWaitProvider>(new FileGlobalEventWaitProvider(stateDirectory));
return await Daldatra.Agent.Program.RunAsync(builder, args);
