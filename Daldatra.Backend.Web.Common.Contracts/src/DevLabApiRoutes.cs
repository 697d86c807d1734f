/*
 * Builds the dev-lab paths for unclaiming a VM and downloading an RDP file from their handlers'
 * BaseRoute values.
 */
using Daldatra.Backend.Web.Common.Handlers.V1.DevLab.DownloadRdpFile;
using Daldatra.Backend.Web.Common.Handlers.V1.DevLab.UnclaimVm;

namespace Daldatra.Backend.Web.Common.Contracts.V1;

public static class DevLabApiRoutes
{
    public const string UnclaimVm = $"{ApiRoutes.Base}/{UnclaimVmHandler.BaseRoute}";

    public const string DownloadRdpFile = $"{ApiRoutes.Base}/{DownloadRdpFileHandler.BaseRoute}";
}
