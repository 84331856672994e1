using CyroRio.DevOps.Versioning.Domain.PullRequests;
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Application.Services;

/// <summary>
/// Pull requests merged since the last stable tag and the highest bump among them.
/// </summary>
public sealed record UnreleasedPullRequestResult(IReadOnlyList<PullRequestDecision> PullRequests, VersionBump MaximumBump);
