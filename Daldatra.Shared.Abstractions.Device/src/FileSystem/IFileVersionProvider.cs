using System.Diagnostics;
using Daldatra.Shared.Primitives;

namespace Daldatra.Shared.Abstractions.Device.FileSystem;

public interface IFileVersionProvider
{
    FileVersionInfo GetFileVersionInfo(string filePath);
    /// <summary>
    /// Fails when the file cannot be read; a file without version resources gives a null value.
    /// </summary>
    OpResult<string?> GetFileProductVersion(string filePath);
}
