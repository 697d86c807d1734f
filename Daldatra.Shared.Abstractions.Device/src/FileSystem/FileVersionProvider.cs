using System.Diagnostics;
using Daldatra.Shared.Primitives;

namespace Daldatra.Shared.Abstractions.Device.FileSystem;

public class FileVersionProvider : IFileVersionProvider
{
    /// <summary>
    /// Unlike GetFileProductVersion, this throws when the file is missing or unreadable.
    /// </summary>
    public FileVersionInfo GetFileVersionInfo(string filePath) => FileVersionInfo.GetVersionInfo(filePath);

    public OpResult<string?> GetFileProductVersion(string filePath)
    {
        try
        {
            return OpResult.Ok<string?>(FileVersionInfo.GetVersionInfo(filePath).ProductVersion);
        }
        catch (Exception ex)
        {
            // Any exception becomes a failed result carrying the path, rather than propagating.
            return OpResult.Fail<string?>(ex, $"Failed to read the product version of {filePath}.");
        }
    }
}
