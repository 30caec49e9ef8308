/*
 * The update check against a listener on 127.0.0.1 that answers one request with a given page, and
 * the about page's messages over it.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using TaskCatcher.App.Infrastructure.Update;
using TaskCatcher.App.Presentation.ViewModels;
using TaskCatcher.Core.Abstractions;
using Xunit;

namespace TaskCatcher.Tests;

public class UpdateTests
{
    /// <summary>
    /// A string.Format template: the doubled braces come out as literal JSON braces and {0} takes
    /// the version.
    /// </summary>
    private const string Page = "[{{\"acf\":{{\"app_version\":\"{0}\",\"download_url\":\"https://updates.example/dl\"}}}}]";

    /// <summary>Runs the call against a one-request server and returns what the server was asked.</summary>
    private static async Task<string> Serve(string body, Func<string, Task> call)
    {
        // Port 0 lets the OS choose a free port, and the probe is stopped so that HttpListener can
        // bind the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Answers exactly one request with the given body and returns the path and query that was
        // asked for.
        var served = Task.Run(async () =>
        {
            var ctx = await listener.GetContextAsync();
            var bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.ContentType = "application/json";
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
            return ctx.Request.Url!.PathAndQuery;
        });
        // The finally block waits at most 10 seconds for the server, so a call that never reaches
        // it ends with a timeout instead of hanging.
        try { await call($"http://127.0.0.1:{port}/pages?slug=app-version"); }
        finally { await served.WaitAsync(TimeSpan.FromSeconds(10)); }
        // Awaiting the finished task again returns the path, or rethrows any error the server side
        // hit.
        return await served;
    }

    [Fact]
    public async Task Checker_ReturnsANewerVersion_WithACacheBustingQuery()
    {
        UpdateInfo? info = null;
        var asked = await Serve(string.Format(Page, "1.2.0"), async url => info = await new HttpUpdateChecker(url).CheckAsync(new Version(1, 0, 0, 0)));

        Assert.Equal(new UpdateInfo(new Version(1, 2, 0), "https://updates.example/dl"), info);
        // The checker appends a numeric t parameter after the existing query.
        Assert.Matches(@"^/pages\?slug=app-version&t=\d+$", asked);
    }

    [Fact]
    public async Task Checker_ReturnsNullForTheSameVersion()
    {
        // Starts non-null so that Assert.Null proves the checker really returned null.
        UpdateInfo? info = new(new Version(9, 9), "");
        await Serve(string.Format(Page, "1.0.0.0"), async url => info = await new HttpUpdateChecker(url).CheckAsync(new Version(1, 0, 0, 0)));
        Assert.Null(info);
    }

    [Fact]
    public async Task Checker_ThrowsForAPageWithoutAcf()
    {
        Exception? error = null;
        // Record.ExceptionAsync captures the thrown exception instead of failing the test.
        await Serve("[{\"id\":1}]", async url => error = await Record.ExceptionAsync(() => new HttpUpdateChecker(url).CheckAsync(new Version(1, 0))));
        Assert.Equal("バージョン情報(ACF)が見つかりませんでした。", error?.Message);
    }

    [Theory]
    [InlineData("[{\"acf\":{\"app_version\":\"1.0.0\",\"download_url\":\"\"}}]", "お使いのバージョンは最新です。")]
    [InlineData("[]", "確認に失敗しました。\nページが見つかりませんでした。")]
    public async Task About_SaysWhenCurrent_AndWhenTheCheckFails(string body, string message)
    {
        var dialog = new DialogDouble();
        // The first row's page gives 1.0.0 and an empty download URL and expects the up-to-date
        // message; the empty array "[]" expects the failure text followed by the reason.
        await Serve(body, url => new AboutViewModel(new HttpUpdateChecker(url), dialog).CheckUpdateCommand.ExecuteAsync(null));
        Assert.Equal(message, Assert.Single(dialog.Shown));
    }
}
