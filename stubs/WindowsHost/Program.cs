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
var builder = Host.CreateApplicationBuilder(args);
builder.Services.AddSingleton<IRegistryAccessor>(new FileRegistry(Path.Combine(stateDirectory, "registry.json")));
builder.Services.AddSingleton<IServiceController>(new AgentServiceController(stateDirectory));
builder.Services.AddSingleton<IGlobalSemaphoreProvider>(new FileGlobalSemaphoreProvider(stateDirectory));
builder.Services.AddSingleton<IGlobalEventWaitProvider>(new FileGlobalEventWaitProvider(stateDirectory));
return await Daldatra.Agent.Program.RunAsync(builder, args);
