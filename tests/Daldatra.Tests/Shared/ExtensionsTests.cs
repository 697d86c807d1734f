using Daldatra.Shared.Extensions;

namespace Daldatra.Tests.Shared;

public class ExtensionsTests
{
    [Fact]
    public void Uri_extensions_switch_schemes_and_take_the_origin()
    {
        // Only the scheme changes (wss to https). Port, path and query are kept.
        Assert.Equal(new Uri("https://host:8443/hub?x=1"), new Uri("wss://host:8443/hub?x=1").ToHttpUri());
        Assert.Equal(new Uri("ws://host/hub"), new Uri("http://host/hub").ToWebsocketUri());
        Assert.Equal(new Uri("https://host:8443"), new Uri("https://host:8443/a/b").GetOrigin());
        // Only web schemes convert. A file URI, or a URI already on ws, is rejected with
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => new Uri("file:///tmp/x").ToHttpUri());
        Assert.Throws<ArgumentException>(() => new Uri("ws://host").ToWebsocketUri());
    }

    [Fact]
    public async Task Request_body_reads_as_string_from_its_start_and_stays_open()
    {
        var context = new Microsoft.AspNetCore.Http.DefaultHttpContext();
        context.Request.Body = new MemoryStream("body"u8.ToArray());

        Assert.Equal("body", await context.ReadRequestBodyAsStringAsync());
        // The second read returns the same text, so reading rewinds the body and leaves the stream
        // open.
        Assert.Equal("body", await context.ReadRequestBodyAsStringAsync());
    }

    [Fact]
    public async Task Functional_extensions_dispose_and_swallow_failures()
    {
        var disposed = false;
        var result = new Func<Nito.Disposables.Disposable>(() => new Nito.Disposables.Disposable(() => disposed = true)).With(_ => 4);
        Assert.Equal(4, result);
        Assert.True(disposed);

        // A thrown exception comes back as null rather than propagating.
        Assert.Null(await FunctionalExtensions.TryAsync<string>(() => throw new InvalidOperationException()));
        // PipeIf with false passes the value through unchanged, giving 1 + 2 = 3 rather than 30.
        Assert.Equal(3, 1.Pipe(x => x + 2).PipeIf(false, x => x * 10));
    }
}
