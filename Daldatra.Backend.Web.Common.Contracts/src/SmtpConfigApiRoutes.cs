namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// Routes that take a single configuration bind it by {tenantId}.
/// </summary>
public static class SmtpConfigApiRoutes
{
    /// <summary>
    /// Get all SMTP configurations
    /// </summary>
    public const string GetAll = "api/v1/smtp-configs";

    /// <summary>
    /// Get an SMTP configuration
    /// </summary>
    public const string Get = "api/v1/smtp-configs/{tenantId}";

    /// <summary>
    /// Update an SMTP configuration
    /// </summary>
    public const string Update = "api/v1/smtp-configs/{tenantId}";

    /// <summary>
    /// Create an SMTP configuration
    /// </summary>
    public const string Create = "api/v1/smtp-configs";

    /// <summary>
    /// Delete an SMTP configuration
    /// </summary>
    public const string Delete = "api/v1/smtp-configs/{tenantId}";

    /// <summary>
    /// Send a test email
    /// </summary>
    public const string SendTestEmail = "api/v1/smtp-configs/send-test-email";
}
