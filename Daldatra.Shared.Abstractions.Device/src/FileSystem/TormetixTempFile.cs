/*
 * Makes a uniquely named file in the system temp directory, or in a given directory, through an
 * injected IFileSystem, either empty or holding given text or bytes, and deletes it on Dispose.
 * Callers use FilePath while the object lives.
 */
using System;
using System.IO.Abstractions;

namespace Daldatra.Shared.Abstractions.Device.FileSystem;

public class TormetixTempFile : IDisposable
{
    private readonly IFileSystem _fileSystem;
    public string FilePath { get; }

    public TormetixTempFile(string extension, IFileSystem fileSystem, string tmpDirOverride = null)
    {
        this._fileSystem = fileSystem;
        FilePath = InitFilePath(extension, tmpDirOverride);
        // Create returns an open stream; disposing it at once releases the handle and leaves an
        // empty file.
        _fileSystem.File.Create(FilePath).Dispose();
    }
    public TormetixTempFile(string contents, IFileSystem fileSystem, string extension, string tmpDirOverride = null)
    {
        this._fileSystem = fileSystem;
        FilePath = InitFilePath(extension, tmpDirOverride);
        _fileSystem.File.WriteAllText(FilePath, contents);
    }
    public TormetixTempFile(byte[] contents, IFileSystem fileSystem, string extension, string tmpDirOverride = null)
    {
        this._fileSystem = fileSystem;
        FilePath = InitFilePath(extension, tmpDirOverride);
        _fileSystem.File.WriteAllBytes(FilePath, contents);
    }

    private string InitFilePath(string extension, string tmpDirOverride = null)
    {
        var tmpDir = string.IsNullOrEmpty(tmpDirOverride) ? _fileSystem.Path.GetTempPath() : tmpDirOverride;
        // This also creates an override directory that does not exist yet.
        _fileSystem.Directory.CreateDirectory(tmpDir);
        // All dots are stripped, so "txt" and ".txt" both give "<guid>.txt", while "tar.gz" gives
        // "<guid>.targz".
        return _fileSystem.Path.Combine(tmpDir, $"{Guid.NewGuid()}.{extension.Replace(".", "")}");
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // dispose managed state (managed objects)
        if (disposing)
        {
            _fileSystem.File.Delete(FilePath);
        }
    }
}
