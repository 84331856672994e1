/*
 * Chooses the dependency channel from the labels of the pull request that decides the run. Pull
 * request runs use their own pull request, and main runs look up the completed pull request whose
 * merge commit equals the source version. Release and local runs return null, meaning no decision.
 * When a main run has no triggering pull request, it logs a warning and falls back to the stable
 * channel with reason "no-triggering-pr". This path never throws, unlike the artifact decision,
 * which can.
 */
using Microsoft.Extensions.Logging;
using CyroRio.DevOps.Versioning.Application.Commands;
using CyroRio.DevOps.Versioning.Domain.Dependencies;

namespace CyroRio.DevOps.Versioning.Application.Services;

public sealed class DependencyChannelDecisionService
{
    private readonly DependencyChannelPolicy policy;
    private readonly ILogger<DependencyChannelDecisionService> logger;

    public DependencyChannelDecisionService(
        DependencyChannelPolicy policy,
        ILogger<DependencyChannelDecisionService> logger)
    {
        this.policy = policy;
        this.logger = logger;
    }

    public async Task<DependencyChannelDecision?> DecideAsync(
        VersioningRun run,
        PullRequestQuerySession query,
        CancellationToken cancellationToken)
    {
        // A null result tells the caller to leave the metadata's dependency decision as it was.
        return run switch
        {
            PullRequestRun pullRequestRun =>
                await DecideForPullRequestAsync(pullRequestRun.PullRequestId, query, cancellationToken),
            MainRun mainRun =>
                await DecideForMainAsync(mainRun, query, cancellationToken),
            ReleaseRun or LocalBuildRun =>
                null,
            _ => throw new ArgumentOutOfRangeException(nameof(run))
        };
    }

    private async Task<DependencyChannelDecision> DecideForPullRequestAsync(
        int pullRequestId,
        PullRequestQuerySession query,
        CancellationToken cancellationToken)
    {
        var labels = await query.GetLabelsAsync(pullRequestId, cancellationToken);
        // Pull request runs always decide from their own labels and never reach the stable
        // fallback below.
        return policy.FromLabels(pullRequestId, labels);
    }

    private async Task<DependencyChannelDecision> DecideForMainAsync(
        MainRun run,
        PullRequestQuerySession query,
        CancellationToken cancellationToken)
    {
        // A blank source version is treated like a merge commit that matches no completed pull
        // request.
        if (string.IsNullOrWhiteSpace(run.SourceVersion))
        {
            return NoTriggeringPullRequest("BUILD_SOURCEVERSION is not set.");
        }

        var triggeringPullRequest = await query.FindCompletedByMergeCommitAsync(run.SourceVersion, cancellationToken);
        if (triggeringPullRequest is null)
        {
            return NoTriggeringPullRequest(
                $"No completed pull request was found for merge commit {run.SourceVersion}.");
        }

        logger.LogInformation(
            "Triggering pull request for dependency channel decision: #{PullRequestId}",
            triggeringPullRequest.Id);
        // The labels read here belong to the merged pull request, not to any pull request built on
        // main afterwards.
        var labels = await query.GetLabelsAsync(triggeringPullRequest.Id, cancellationToken);
        return policy.FromLabels(triggeringPullRequest.Id, labels);
    }

    /// <summary>
    /// Whatever the reason, the result is policy.Stable with the fixed code "no-triggering-pr". The
    /// specific reason only appears in the log.
    /// </summary>
    private DependencyChannelDecision NoTriggeringPullRequest(string reason)
    {
        logger.LogWarning(
            "{Reason} Stable dependency channel is used.",
            reason);

        return policy.Stable("no-triggering-pr");
    }
}
