using CyroRio.DevOps.Versioning.Application.Abstractions;
using CyroRio.DevOps.Versioning.Domain.PullRequests;
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Application.Services;

/// <summary>
/// Evaluates completed pull requests that are in the HEAD history after the last stable tag.
/// </summary>
public sealed class UnreleasedPullRequestService
{
    private readonly IGitVersionRepository _git;
    private readonly PullRequestBumpPolicy _bumpPolicy;

    /// <summary>
    /// Initializes a new instance of the <see cref="UnreleasedPullRequestService"/> type.
    /// </summary>
    public UnreleasedPullRequestService(IGitVersionRepository git, PullRequestBumpPolicy bumpPolicy)
    {
        _git = git; _bumpPolicy = bumpPolicy;
    }

    /// <summary>Collects the decisions of unreleased pull requests and their highest bump.</summary>
    public async Task<UnreleasedPullRequestResult> EvaluateAsync(PullRequestQuerySession query, CancellationToken cancellationToken)
    {
        var completed = await query.GetCompletedAsync(cancellationToken);
        var included = new List<PullRequestDecision>();
        // The enum's zero value. It is returned as the maximum when no pull request qualifies.
        var maximumBump = default(VersionBump);
        foreach (var pullRequest in completed)
        {
            // Skips pull requests with no merge commit id, those not reachable from HEAD, and
            // those already covered by the last stable tag. Short-circuiting means git is only
            // queried when an id is present.
            if (string.IsNullOrWhiteSpace(pullRequest.MergeCommitId)
                || !_git.IsCommitInHeadHistory(pullRequest.MergeCommitId)
                || !_git.IsAfterLastStableTag(pullRequest.MergeCommitId))
            {
                continue;
            }

            // Labels are fetched only for included pull requests, through the session cache.
            var labels = await query.GetLabelsAsync(pullRequest.Id, cancellationToken);
            var decision = _bumpPolicy.DecideFromRequiredLabel(pullRequest, labels);
            included.Add(decision);
            maximumBump = Max(maximumBump, decision.Bump);
        }

        return new UnreleasedPullRequestResult(included, maximumBump);
    }

    /// <summary>
    /// Relies on enum order, where a larger value is a larger bump. On ties the left value is kept.
    /// </summary>
    private static VersionBump Max(VersionBump left, VersionBump right) => left >= right ? left : right;
}
