/*
 * Carries a pull request's metadata together with the version bump chosen for it, where that bump
 * came from, and its labels.
 */
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Domain.PullRequests;

public sealed record PullRequestDecision(
    int PullRequestId,
    string Title,
    string Description,
    string SourceBranch,
    string TargetBranch,
    string MergeCommitId,
    VersionBump Bump,
    string BumpSource,
    IReadOnlyList<string> Labels);
