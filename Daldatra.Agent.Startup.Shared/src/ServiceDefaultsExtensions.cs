namespace Daldatra.Agent.Startup.Shared;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

/// <summary>
/// Aspire's service defaults, reduced to what the agent has: every HttpClient gets the standard
/// resilience handler (retries, timeouts and circuit breaker).
/// </summary>
public static class ServiceDefaultsExtensions
{
	public static IHostApplicationBuilder AddServiceDefaults( this IHostApplicationBuilder builder )
	{
		builder.Services.ConfigureHttpClientDefaults( http => http.AddStandardResilienceHandler() );
		return builder;
	}
}
