/*
 * Bump chosen for one pull request, with its merge commit, labels and bump source.
 */
namespace CyroRio.DevOps.Versioning.Cli.Models;

public sealed record PullRequestDecision(
    int PullRequestId,
    string? Title,
    string? Description,
    string? SourceBranch,
    string TargetBranch,
    string MergeCommitId,
    VersionBump Bump,
    string BumpSource,
    IReadOnlyList<string> Labels);
