/*
 * Adds events to the primary Google Calendar and tasks to the default Google Tasks list over their
 * REST APIs. Sign-in goes through the browser with the OAuth client in google_client_secret.json,
 * which the user places in the data folder; the token is stored in the google_token folder there,
 * whose presence marks the account as linked. A failed call throws with the status and the answer.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using TaskCatcher.App.Infrastructure.Settings;
using TaskCatcher.Core.Abstractions;

namespace TaskCatcher.App.Infrastructure.Sync;

public class GoogleSyncService : ICalendarSyncService
{
    private const string CalendarApi = "https://www.googleapis.com/calendar/v3/calendars/primary";
    private const string TasksApi = "https://tasks.googleapis.com/tasks/v1/lists/@default/tasks";
    private static readonly string[] Scopes =
        ["https://www.googleapis.com/auth/calendar", "https://www.googleapis.com/auth/tasks"];
    private static readonly HttpClient Http = new();

    private static string ClientSecretFile => Path.Combine(AppPaths.DataDir, "google_client_secret.json");
    private static string TokenDir => Path.Combine(AppPaths.DataDir, "google_token");

    public async Task AddEventAsync(string title, string body, DateTime start, DateTime end, bool isAllDay)
    {
        // An all-day event takes dates only (its end is already exclusive); otherwise local times
        // with their offset.
        object When(DateTime d) => isAllDay
            ? new { date = d.ToString("yyyy-MM-dd") }
            : new { dateTime = new DateTimeOffset(d).ToString("yyyy-MM-dd'T'HH:mm:sszzz") };
        await SendAsync(HttpMethod.Post, CalendarApi + "/events",
            new { summary = title, description = body, start = When(start), end = When(end) });
    }

    public async Task AddTaskAsync(string title, string notes, DateTime? due)
    {
        // Google Tasks keeps only the date of due, given as an RFC 3339 time.
        await SendAsync(HttpMethod.Post, TasksApi, due == null
            ? new { title, notes }
            : new { title, notes, due = due.Value.ToString("yyyy-MM-dd'T'00:00:00.000'Z'") });
    }

    public async Task<string> TestConnectionAsync()
    {
        using var calendar = JsonDocument.Parse(await SendAsync(HttpMethod.Get, CalendarApi, null));
        return $"連携済み: {calendar.RootElement.GetProperty("summary").GetString()}";
    }

    public bool HasStoredCredential() => Directory.Exists(TokenDir) && Directory.EnumerateFiles(TokenDir).Any();

    public bool ClearStoredCredential()
    {
        try
        {
            if (Directory.Exists(TokenDir)) Directory.Delete(TokenDir, true);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Signs in when no token is stored (the browser opens), then sends with the access token.</summary>
    private static async Task<string> SendAsync(HttpMethod method, string url, object? content)
    {
        if (!File.Exists(ClientSecretFile))
            throw new FileNotFoundException($"Google 連携の認証ファイルがありません: {ClientSecretFile}");
        var secrets = (await GoogleClientSecrets.FromFileAsync(ClientSecretFile)).Secrets;
        var credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
            secrets, Scopes, "user", CancellationToken.None, new FileDataStore(TokenDir, true));
        using var request = new HttpRequestMessage(method, url);
        request.Headers.Authorization = new AuthenticationHeaderValue(
            "Bearer", await credential.GetAccessTokenForRequestAsync());
        if (content != null) request.Content = JsonContent.Create(content);
        using var response = await Http.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Google API エラー {(int)response.StatusCode} {response.StatusCode}: {text}");
        return text;
    }
}
