using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using Daldatra.Shared.Abstractions.Device.Enums;

namespace Daldatra.Shared.Abstractions.Device;

public interface ISystemEnvironment
{
    bool IsDebug { get; }
    bool IsWindowsService { get; }
    SystemPlatform Platform { get; }
    /// <summary>
    /// Null when the startup executable's path has no directory part.
    /// </summary>
    string? StartupDirectory { get; }
    string StartupExe { get; }
    IDriveInfo[] GetAllDrives();
    bool TryGetPrimaryDrive([NotNullWhen(true)] out IDriveInfo? primaryDrive);
    bool TryGetSolutionDir([NotNullWhen(true)] out string? solutionDir);
}
