using System.IO.Abstractions.TestingHelpers;
using Daldatra.Shared.Abstractions.Device;
using Daldatra.Shared.Abstractions.Device.FileSystem;
using Daldatra.Shared.Abstractions.Device.Timers;

namespace Daldatra.Tests.Device;

public class DeviceHelpersTests
{
    [Fact]
    public void TormetixTempFile_WritesIntoTheFolderWithDotsDroppedFromTheExtension_AndDeletesOnDispose()
    {
        var fileSystem = new MockFileSystem();
        var folder = fileSystem.Path.Combine(fileSystem.Path.GetTempPath(), "scripts");

        string path;
        using (var file = new TormetixTempFile("hi", fileSystem, ".tar.gz", folder))
        {
            path = file.FilePath;
            Assert.Equal(folder, fileSystem.Path.GetDirectoryName(path));
            Assert.EndsWith(".targz", path);
            Assert.Equal("hi", fileSystem.File.ReadAllText(path));
        }

        Assert.False(fileSystem.File.Exists(path));
    }

    [Fact]
    public async Task Delayer_WaitFor_PollsUntilTheConditionHolds_AndStopsOnCancellation()
    {
        var delayer = new Delayer(TimeProvider.System);
        var calls = 0;

        Assert.True(await delayer.WaitFor(() => ++calls >= 3, TimeSpan.FromMilliseconds(1)));
        Assert.Equal(4, calls);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => delayer.WaitFor(() => Task.FromResult(false), null, new CancellationToken(true)));
    }

    [Fact]
    public void SystemEnvironment_TryGetSolutionDir_FindsTheFolderAboveHoldingTheSolution()
    {
        var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        var fileSystem = new MockFileSystem();
        fileSystem.AddDirectory(baseDirectory);

        Assert.False(new SystemEnvironment(fileSystem).TryGetSolutionDir(out _));

        var solutionDir = Path.GetDirectoryName(Path.GetDirectoryName(baseDirectory.TrimEnd(Path.DirectorySeparatorChar)))!;
        fileSystem.AddEmptyFile(Path.Combine(solutionDir, "Daldatra.Core.sln"));

        Assert.True(new SystemEnvironment(fileSystem).TryGetSolutionDir(out var found));
        Assert.Equal(solutionDir, found);
    }
}
