/*
 * Registers a hosted service once as a singleton under its service type, then hands the host that
 * same singleton, so consumers injecting the service and the running host share one instance.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Daldatra.Shared.Services;

public static class IServiceProviderExtensions
{
	public static IServiceCollection AddHostedService<THostedService,
		[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)]
    TImplementation>
		(this IServiceCollection services)
		where THostedService : class, IHostedService
		where TImplementation : class, THostedService
	{
		services.AddSingleton<THostedService, TImplementation>();
		return services.AddHostedService(sp => (TImplementation)sp.GetRequiredService<THostedService>());
	}

}
