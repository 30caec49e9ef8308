namespace TaskCatcher.Core.Abstractions;

/// <summary>更新情報（最新バージョンと取得先URL）。</summary>
public record UpdateInfo(Version Latest, string Url);
