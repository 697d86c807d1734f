/*
 * Holds route template strings for software packages and their versions. The routes form paired
 * local and global families whose paths differ only in that one segment, plus two migration routes
 * that exist only for local software. Every template is a full literal rather than being built
 * from a shared base, so a change to the api/v1/software prefix must be repeated in each constant.
 * Placeholders in braces, such as {softwareIdentifier} and {semanticVersion}, are filled from the
 * request path.
 */
namespace Daldatra.Backend.Web.Common.Contracts.V1;

/// <summary>
/// API routes for software management operations including local and global software packages,
/// versions, and related operations.
/// </summary>
public static class SoftwareApiRoutes
{
    /// <summary>
    /// API routes for local software operations.
    /// </summary>
    public const string GetAllLocalSoftware = "api/v1/software/local";
    /// <summary>
    /// Get, Update and Delete use this same string, so the path alone does not tell the three
    /// apart.
    /// </summary>
    public const string GetLocalSoftware = "api/v1/software/local/{softwareIdentifier}";
    /// <summary>
    /// Same string as GetAllLocalSoftware, so listing and creating share one path.
    /// </summary>
    public const string CreateLocalSoftware = "api/v1/software/local";
    public const string UpdateLocalSoftware = "api/v1/software/local/{softwareIdentifier}";
    public const string DeleteLocalSoftware = "api/v1/software/local/{softwareIdentifier}";

    /// <summary>
    /// API routes for global software operations.
    /// </summary>
    public const string GetAllGlobalSoftware = "api/v1/software/global";
    /// <summary>
    /// Mirrors GetLocalSoftware with global in place of local, and Update and Delete reuse this
    /// string in the same way.
    /// </summary>
    public const string GetGlobalSoftware = "api/v1/software/global/{softwareIdentifier}";
    public const string CreateGlobalSoftware = "api/v1/software/global";
    public const string UpdateGlobalSoftware = "api/v1/software/global/{softwareIdentifier}";
    public const string DeleteGlobalSoftware = "api/v1/software/global/{softwareIdentifier}";

    /// <summary>
    /// API routes for local software version operations.
    /// </summary>
    public const string GetAllLocalSoftwareVersions = "api/v1/software/local/{softwareIdentifier}/versions";
    public const string GetLocalSoftwareVersion = "api/v1/software/local/{softwareIdentifier}/versions/{semanticVersion}";
    /// <summary>
    /// The literal latest sits beside versions rather than under it, so it never occupies the
    /// {semanticVersion} position.
    /// </summary>
    public const string GetLatestVersionForLocalSoftware = "api/v1/software/local/{softwareIdentifier}/latest";
    public const string CreateLocalSoftwareVersion = "api/v1/software/local/{softwareIdentifier}/versions";
    /// <summary>
    /// Has no {softwareIdentifier} segment, so the software being targeted is not named in the
    /// path.
    /// </summary>
    public const string FastCreateLocalSoftwareVersion = "api/v1/software/local/fast-create";
    /// <summary>
    /// upload, fast-create and analyze stand where GetLocalSoftware takes {softwareIdentifier}. A
    /// package whose identifier is "upload" therefore gives api/v1/software/local/upload, the same
    /// text as this route.
    /// </summary>
    public const string UploadLocalSoftwareVersionFile = "api/v1/software/local/upload";
    public const string UpdateLocalSoftwareVersion = "api/v1/software/local/{softwareIdentifier}/versions/{semanticVersion}";
    public const string DeleteLocalSoftwareVersion = "api/v1/software/local/{softwareIdentifier}/versions/{semanticVersion}";
    public const string AnalyzeLocalSoftwarePackage = "api/v1/software/local/analyze";
    /// <summary>
    /// Adds request-download after the version. With softwareIdentifier "abc" and semanticVersion
    /// "1.2.0", it expands to api/v1/software/local/abc/versions/1.2.0/request-download.
    /// </summary>
    public const string GetDownloadUrlForLocalSoftwareVersion = "api/v1/software/local/{softwareIdentifier}/versions/{semanticVersion}/request-download";

    /// <summary>
    /// API routes for global software version operations.
    /// </summary>
    public const string GetAllGlobalSoftwareVersions = "api/v1/software/global/{softwareIdentifier}/versions";
    public const string GetGlobalSoftwareVersion = "api/v1/software/global/{softwareIdentifier}/versions/{semanticVersion}";
    public const string GetLatestVersionForGlobalSoftware = "api/v1/software/global/{softwareIdentifier}/latest";
    public const string CreateGlobalSoftwareVersion = "api/v1/software/global/{softwareIdentifier}/versions";
    public const string FastCreateGlobalSoftwareVersion = "api/v1/software/global/fast-create";
    public const string UploadGlobalSoftwareVersionFile = "api/v1/software/global/upload";
    public const string UpdateGlobalSoftwareVersion = "api/v1/software/global/{softwareIdentifier}/versions/{semanticVersion}";
    public const string DeleteGlobalSoftwareVersion = "api/v1/software/global/{softwareIdentifier}/versions/{semanticVersion}";
    /// <summary>
    /// As with the local analyze route, the literal analyze stands where GetGlobalSoftware takes an
    /// identifier.
    /// </summary>
    public const string AnalyzeGlobalSoftwarePackage = "api/v1/software/global/analyze";
    public const string GetDownloadUrlForGlobalSoftwareVersion = "api/v1/software/global/{softwareIdentifier}/versions/{semanticVersion}/request-download";

    /// <summary>
    /// API routes for migration operations.
    /// </summary>
    public const string MigrateLocalToGlobalWhatIf = "api/v1/software/local/{softwareIdentifier}/migrate-local-to-global-what-if";
    /// <summary>
    /// The what-if route above and this one share every segment except the last literal. No global
    /// counterparts exist for either.
    /// </summary>
    public const string MigrateLocalToGlobal = "api/v1/software/local/{softwareIdentifier}/migrate-local-to-global";
}
