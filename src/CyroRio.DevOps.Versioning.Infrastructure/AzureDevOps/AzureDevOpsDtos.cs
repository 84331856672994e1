/*
 * Record shapes for reading Azure DevOps REST JSON: a generic list envelope with a count and
 * items, pull requests with their refs and last merge commit, commit references, and labels. Each
 * property is bound to its JSON name explicitly, so C# property names do not need to match the
 * wire names.
 */
using System.Text.Json.Serialization;

namespace CyroRio.DevOps.Versioning.Infrastructure.AzureDevOps;

internal sealed record AzureListResponse<T>(
    [property: JsonPropertyName("count")] int Count,
    [property: JsonPropertyName("value")] IReadOnlyList<T> Value);

internal sealed record AzurePullRequestDto(
    [property: JsonPropertyName("pullRequestId")] int PullRequestId,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("title")] string Title,
    [property: JsonPropertyName("description")] string Description,
    [property: JsonPropertyName("sourceRefName")] string SourceRefName,
    [property: JsonPropertyName("targetRefName")] string TargetRefName,
    [property: JsonPropertyName("lastMergeCommit")] AzureCommitRefDto LastMergeCommit) ;

internal sealed record AzureCommitRefDto([property: JsonPropertyName("commitId")] string CommitId);

internal sealed record AzureLabelDto([property: JsonPropertyName("name")] string Name);
