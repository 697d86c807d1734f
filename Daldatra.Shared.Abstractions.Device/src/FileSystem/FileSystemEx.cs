namespace Daldatra.Shared.Abstractions.Device.FileSystem;

/// <summary>
/// The real disk.
/// </summary>
public class FileSystemEx : System.IO.Abstractions.FileSystem, IFileSystemEx
{
}
