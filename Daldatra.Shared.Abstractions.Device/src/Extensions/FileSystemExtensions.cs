using System.IO.Abstractions;

namespace Daldatra.Shared.Abstractions.Device.Extensions;

public static class FileSystemExtensions
{
    /// <summary>
    /// Creates the folder that will hold filePath, with any missing parents; a bare file name
    /// needs none.
    /// </summary>
    public static void EnsureFileDirectoryCreated(this IFileSystem fileSystem, string filePath)
    {
        var directory = fileSystem.Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directory))
        {
            fileSystem.Directory.CreateDirectory(directory);
        }
    }
}
