/*
 * Asks the site for the latest version: the first page's acf.app_version and acf.download_url.
 * Returns them when that version is newer than the current one and null when it isn't; a missing
 * page, a page without acf or an unparsable version throws with a message for the user.
 */
using System.Net.Http;
using System.Text.Json;
using TaskCatcher.Core.Abstractions;

namespace TaskCatcher.App.Infrastructure.Update;

public class HttpUpdateChecker : IUpdateChecker
{
    public const string DefaultUrl = "https://updates.example/taskcatcher/wp-json/wp/v2/pages?slug=app-version";

    /// <summary>
    /// One shared client serves every update check, so repeated clicks do not each create a new
    /// HttpClient.
    /// </summary>
    private static readonly HttpClient _httpClient = new HttpClient();
    private readonly string _url;

    public HttpUpdateChecker(string url = DefaultUrl) { _url = url; }

    public async Task<UpdateInfo?> CheckAsync(Version current)
    {
        // キャッシュ対策でURLにパラメータ付与
        // The tick count makes every request URL unique, so caches in between return a
        // fresh response.
        string url = _url + "&t=" + DateTime.Now.Ticks.ToString();

        var response = await _httpClient.GetStringAsync(url);
        using var doc = JsonDocument.Parse(response);

        // The root is expected to be a JSON array of pages. Any other root type throws and
        // is reported by the caller.
        if (doc.RootElement.GetArrayLength() == 0) throw new InvalidOperationException("ページが見つかりませんでした。");
        var page = doc.RootElement[0];
        if (!page.TryGetProperty("acf", out var acf)) throw new InvalidOperationException("バージョン情報(ACF)が見つかりませんでした。");
        // A missing field throws, and the caller reports it.
        string latestVer = acf.GetProperty("app_version").GetString()!;
        string downloadUrl = acf.GetProperty("download_url").GetString()!;

        // バージョン比較
        if (!Version.TryParse(latestVer, out Version? serverVer)) throw new InvalidOperationException("バージョン情報の形式が不正です。");
        return serverVer > current ? new UpdateInfo(serverVer, downloadUrl) : null;
    }
}
