using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Daldatra.Shared.Abstractions.Device.Enums;
using Daldatra.Shared.Abstractions.Device.FileSystem;
using Daldatra.Shared.Primitives;
using Microsoft.Extensions.Logging;

namespace Daldatra.Shared.Abstractions.Device.Processes;

public class ProcessManager : IProcessManager
{
    private readonly ILogger<ProcessManager> _logger;
    private readonly IFileSystemEx _fileSystem;
    private readonly string _cmdBinaryPath;
    private readonly string _powershellBinaryPath;
    private readonly bool _isWindows = SystemEnvironment.Instance.Platform == SystemPlatform.Windows;

    private static readonly string[] _powershellBaseArgs = { "-NoProfile", "-NonInteractive", "-ExecutionPolicy", "Unrestricted" };

    public ProcessManager(ILogger<ProcessManager> logger, IFileSystemEx fileSystem)
    {
        _logger = logger;
        _fileSystem = fileSystem;

        // Elsewhere than Windows, PowerShell is pwsh found on PATH and the shell is /bin/sh.
        _cmdBinaryPath = _isWindows ? _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32\\cmd.exe") : "/bin/sh";
        _powershellBinaryPath = _isWindows ? _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32\\WindowsPowerShell\\v1.0\\powershell.exe") : "pwsh";
    }

    /// <summary>
    /// Writes the script only when it is missing or its hash differs, then starts it and returns
    /// the still-running runner, which the caller must dispose.
    /// </summary>
    public async Task<ProcessRunner> EnsureScriptExistsAndValidatedThenExecute(PowershellContext desiredContext, PowershellScript script, string scriptDir, string? additionalArgs = null)
    {
        var (scriptName, scriptContents, expectedScriptHash) = script;

        // ensure the script exists in the target dir
        var targetScriptPath = _fileSystem.Path.Combine(scriptDir, scriptName);
        if (!_fileSystem.File.Exists(targetScriptPath))
        {
            _logger.LogInformation("Script '{ScriptName}', doesn't exist, creating it.", scriptName);
            
            // Creates the directory before writing, since the write cannot create missing parent
            // folders.
            _fileSystem.Directory.CreateDirectory(scriptDir);
            await _fileSystem.File.WriteAllTextAsync(targetScriptPath, scriptContents);
        }

        // hash the file and compare it to the expected hash
        var scriptFileHash = await Sha256File(targetScriptPath);
        // expectedScriptHash must use the format of Sha256File: uppercase hex pairs separated by
        // hyphens.
        if (scriptFileHash != expectedScriptHash)
        {
            _logger.LogWarning("Script '{ScriptName}', doesn't match expected file hash. Re-creating it.", scriptName);
            
            await _fileSystem.File.WriteAllTextAsync(targetScriptPath, scriptContents);
        }

        // run the script
        var cmdline = $"{(_isWindows ? $"{_cmdBinaryPath} /c " : "")}{_powershellBinaryPath} -NoProfile -NonInteractive -ExecutionPolicy Unrestricted -File \"{targetScriptPath}\" {additionalArgs}";
        var runner = new ProcessRunner(_fileSystem) { RedirectStandardOutputAndErrorToSingleStream = true };
        try
        {
            var pid = runner.StartCommandLine(cmdline, desiredContext == PowershellContext.USER_CONTEXT);

            _logger.LogDebug("Process spawned via Win32API ({ProcId}) - CmdLine: {CmdLine}", pid, cmdline);
            return runner;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while trying to run {CmdLine}", cmdline);
            // The runner is returned to the caller only on success; on failure it is disposed here
            // before rethrowing.
            runner.Dispose();
            throw;
        }
    }

    public IProcess GetCurrentProcess()
    {
        return new ProcessWrapper(Process.GetCurrentProcess());
    }

    public IProcess[] GetProcessesByName(string processName)
    {
        return Process.GetProcessesByName(processName)
            .Select(p => new ProcessWrapper(p))
            .ToArray();
    }

    /// <summary>
    /// Any language other than "PowerShell" is passed to cmd /c (/bin/sh -c elsewhere than Windows)
    /// as one argument; additionalArgs are used only on the temp-file path.
    /// </summary>
    public async Task<string> RunScript(string script, CancellationToken token = default, string scriptLanguage = "PowerShell", string? tmpScriptDirOverride = null, params string[] additionalArgs)
    {
        switch (scriptLanguage)
        {
            case "PowerShell":
            {
                // anything under 4096 can be sent as a base64 encoded string
                if (script.Length < 4096)
                {
                    var encodedCommand = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));
                    return (await RunProcessWithWin32(_powershellBinaryPath, [.. _powershellBaseArgs, "-EncodedCommand", encodedCommand], token)).Trim();
                }
                else
                {
                    // write the script to the temp dir
                    using var tempScript = new TormetixTempFile(script, _fileSystem, "ps1", Environment.ExpandEnvironmentVariables(tmpScriptDirOverride ?? string.Empty));
                    return (await RunProcessWithWin32(_powershellBinaryPath, [.. _powershellBaseArgs, "-File", tempScript.FilePath, .. additionalArgs], token)).Trim();
                }
            }
            default:
                return (await RunProcessWithWin32(_cmdBinaryPath, [_isWindows ? "/c" : "-c", script], token)).Trim();
        }
    }

    public IProcess Start(string filename, string arguments)
    {
        // Elsewhere than Windows a program runs only with its execute bit, which a downloaded file
        // does not carry.
        if (!_isWindows)
            File.SetUnixFileMode(filename, File.GetUnixFileMode(filename) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
        return new ProcessWrapper(Process.Start(filename, arguments));
    }
    
    private async Task<string> RunProcessWithWin32(string program, string[] args, CancellationToken token = default)
    {
        using var runner = new ProcessRunner(_fileSystem) { RedirectStandardOutputAndErrorToSingleStream = true };
        try
        {
            var pid = runner.Start(program, false, args);
            _logger.LogDebug("Process spawned via Win32API ({ProcId}) - Program: {Program} - Arguments: {Args}", pid, program, args);
            // Polls every 100 ms; cancellation stops the wait, and the process is ended below.
            while (!token.IsCancellationRequested && !runner.HasExited)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(100), token);
            }
            // Output and error share one stream, so the returned text holds both.
            return await runner.OpenStandardOutputReader().ReadToEndAsync(token);
        }
        catch (Exception ex)
        {
            // Failures are logged and whatever output exists is returned instead of rethrown. A
            // process cut off by cancellation is ended first, so its output can be read to the end.
            if (!runner.HasExited)
            {
                using var process = Process.GetProcessById((int)runner.ProcessId);
                process.Kill(entireProcessTree: true);
            }
            var stdOutput = await runner.OpenStandardOutputReader().ReadToEndAsync(CancellationToken.None);
            _logger.LogError(ex, "An error occurred while trying to run {Program} {Args} => {Output}", program, args, stdOutput);
            return stdOutput;
        }
    }

    private async Task<string> Sha256File(string filePath)
    {
        await using var fileStream = _fileSystem.File.OpenRead(filePath);
        var hash = await SHA256.HashDataAsync(fileStream);
        // Produces hyphen-separated uppercase hex, e.g. bytes 0x0A,0xFF become "0A-FF".
        return BitConverter.ToString(hash);
    }
}
