using System.IO.Abstractions;

namespace Daldatra.Shared.Abstractions.Device.FileSystem;

/// <summary>
/// The file system the agent's services are given; registered as IFileSystem too.
/// </summary>
public interface IFileSystemEx : IFileSystem
{
}
