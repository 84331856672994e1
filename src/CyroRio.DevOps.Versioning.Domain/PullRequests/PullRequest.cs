/*
 * Immutable pull request data that the bump policy reads to choose a version bump.
 */
namespace CyroRio.DevOps.Versioning.Domain.PullRequests;

public sealed record PullRequest(
    int Id,
    string Status,
    string Title,
    string Description,
    string SourceBranch,
    string TargetBranch,
    string? MergeCommitId);
