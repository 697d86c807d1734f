namespace Daldatra.Backend.Web.Common.Handlers.V1.DevLab
{
    namespace DownloadRdpFile { public static class DownloadRdpFileHandler { public const string BaseRoute = "download-rdp-file"; } }
    namespace UnclaimVm { public static class UnclaimVmHandler { public const string BaseRoute = "unclaim-vm"; } }
}
