using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using Daldatra.Shared.Abstractions.Device.Enums;

namespace Daldatra.Shared.Abstractions.Device;

/// <summary>
/// Process-wide instance backed by the real file system; construct with another IFileSystem to
/// substitute the disk.
/// </summary>
public class SystemEnvironment : ISystemEnvironment
{
    public static SystemEnvironment Instance { get; } = new SystemEnvironment(new System.IO.Abstractions.FileSystem());

    private readonly IFileSystem _fileSystem;

    public SystemEnvironment(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
        // Falls back to the first command-line argument when the runtime cannot report the process
        // path.
        StartupExe = Environment.ProcessPath ?? Environment.GetCommandLineArgs().First();
    }

    public bool IsDebug => false;
    /// <summary>
    /// Session 0 is the non-interactive session Windows services run in; on other platforms this is
    /// always false.
    /// </summary>
    public bool IsWindowsService => OperatingSystem.IsWindows() && System.Diagnostics.Process.GetCurrentProcess().SessionId == 0;

    public SystemPlatform Platform
    {
        get
        {
            // Checks run in a fixed order and the first match wins, so Unknown is returned only
            // when none apply.
            if (OperatingSystem.IsWindows())
                return SystemPlatform.Windows;

            if (OperatingSystem.IsLinux())
                return SystemPlatform.Linux;

            if (OperatingSystem.IsMacOS())
                return SystemPlatform.MacOS;

            if (OperatingSystem.IsMacCatalyst())
                return SystemPlatform.MacCatalyst;

            if (OperatingSystem.IsAndroid())
                return SystemPlatform.Android;

            if (OperatingSystem.IsIOS())
                return SystemPlatform.IOS;

            if (OperatingSystem.IsBrowser())
                return SystemPlatform.Browser;

            return SystemPlatform.Unknown;
        }
    }

    public string StartupDirectory => _fileSystem.Path.GetDirectoryName(StartupExe);

    public string StartupExe { get; }

    public IDriveInfo[] GetAllDrives() => _fileSystem.DriveInfo.GetDrives();

    public bool TryGetPrimaryDrive([NotNullWhen(true)] out IDriveInfo? primaryDrive)
    {
        var rootDir = _fileSystem.Path.GetPathRoot(Environment.SystemDirectory);
        if (rootDir is null)
        {
            primaryDrive = null;
            return false;
        }

        // Matches by substring of the drive's root path, so the first drive whose root contains
        // the system root is taken.
        primaryDrive = _fileSystem.DriveInfo.GetDrives().FirstOrDefault(x => x.RootDirectory.FullName.Contains(rootDir));
        return primaryDrive is not null;
    }

    public bool TryGetSolutionDir([NotNullWhen(true)] out string? solutionDir)
    {
        // Walks upward from the application base directory; a null result makes the existence
        // check fail, giving false.
        solutionDir = GetSolutionPath(AppDomain.CurrentDomain.BaseDirectory);
        return _fileSystem.Directory.Exists(solutionDir);
    }

    private string? GetSolutionPath(string? currentDirectory)
    {
        // Ends the recursion: GetParent returns null above the filesystem root, and a missing
        // directory returns null.
        if (!_fileSystem.Directory.Exists(currentDirectory))
        {
            return null;
        }

        // A directory counts as the solution directory only when the named solution file sits
        // directly in it.
        if (_fileSystem.Directory.GetFiles(currentDirectory, "Daldatra.Core.sln").Length != 0)
        {
            return currentDirectory;
        }

        return GetSolutionPath(_fileSystem.Directory.GetParent(currentDirectory)?.FullName);
    }
}
