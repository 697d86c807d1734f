/*
 * Fixes the local and global audit paths, which differ only in their middle segment.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.Audits.GetDx;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class AuditsApiRoutes
{
    public const string GetLocalDx = $"{ApiRoutes.Base}/audits/local/dx";

    public const string GetGlobalDx = $"{ApiRoutes.Base}/audits/global/dx";
}
