/*
 * Decides whether a run publishes artifacts by switching on the run's kind. Pull request runs read
 * that pull request's labels with an Exclude fallback. Main runs find the completed pull request
 * whose merge commit equals the run's source version and read its labels with the configured
 * default. Release runs take the configured default, and local builds always get Exclude. On main,
 * if no triggering pull request is found, options.TriggeringPullRequestRequired decides whether
 * the run fails or publishing is turned off. All label lookups go through the query session passed
 * in by the caller.
 */
using Microsoft.Extensions.Logging;
using CyroRio.DevOps.Versioning.Application.Commands;
using CyroRio.DevOps.Versioning.Domain;
using CyroRio.DevOps.Versioning.Domain.ArtifactDecisions;

namespace CyroRio.DevOps.Versioning.Application.Services;

public sealed class ArtifactDecisionService
{
    private readonly ArtifactDecisionPolicy policy;
    private readonly ILogger<ArtifactDecisionService> logger;

    public ArtifactDecisionService(
        ArtifactDecisionPolicy policy,
        ILogger<ArtifactDecisionService> logger)
    {
        this.policy = policy;
        this.logger = logger;
    }

    public async Task<ArtifactDecision> DecideAsync(
        VersioningRun run,
        ArtifactDecisionOptions options,
        PullRequestQuerySession query,
        CancellationToken cancellationToken)
    {
        // Release and local runs make no query calls. Any other run subtype throws
        // ArgumentOutOfRangeException.
        return run switch
        {
            PullRequestRun pullRequestRun =>
                await DecideForPullRequestAsync(pullRequestRun.PullRequestId, query, cancellationToken),
            MainRun mainRun =>
                await DecideForMainAsync(mainRun, options, query, cancellationToken),
            ReleaseRun =>
                policy.FromDefault(options.Default, "default"),
            LocalBuildRun =>
                policy.FromDefault(ArtifactDefault.Exclude, "local"),
            _ => throw new ArgumentOutOfRangeException(nameof(run))
        };
    }

    private async Task<ArtifactDecision> DecideForPullRequestAsync(
        int pullRequestId,
        PullRequestQuerySession query,
        CancellationToken cancellationToken)
    {
        var labels = await query.GetLabelsAsync(pullRequestId, cancellationToken);
        // Pull request builds fall back to Exclude when no label decides, whatever options.Default
        // says.
        return policy.FromLabels(pullRequestId, labels, ArtifactDefault.Exclude);
    }

    private async Task<ArtifactDecision> DecideForMainAsync(
        MainRun run,
        ArtifactDecisionOptions options,
        PullRequestQuerySession query,
        CancellationToken cancellationToken)
    {
        // A blank or whitespace source version leaves no merge commit to look up, so it takes the
        // same path as a lookup that finds nothing.
        if (string.IsNullOrWhiteSpace(run.SourceVersion))
        {
            return NoTriggeringPullRequest("BUILD_SOURCEVERSION is not set.", options.TriggeringPullRequestRequired);
        }

        var triggeringPullRequest = await query.FindCompletedByMergeCommitAsync(run.SourceVersion, cancellationToken);
        if (triggeringPullRequest is null)
        {
            return NoTriggeringPullRequest(
                $"No completed pull request was found for merge commit {run.SourceVersion}.",
                options.TriggeringPullRequestRequired);
        }

        logger.LogInformation(
            "Triggering pull request for artifact decision: #{PullRequestId}",
            triggeringPullRequest.Id);
        var labels = await query.GetLabelsAsync(triggeringPullRequest.Id, cancellationToken);
        // Unlike the pull request path, main runs use the configured options.Default as the
        // fallback when the labels do not decide.
        return policy.FromLabels(triggeringPullRequest.Id, labels, options.Default);
    }

    /// <summary>
    /// When required is true, throws VersioningException carrying the reason, which ends the whole
    /// run. Otherwise it logs a warning and returns a decision whose three boolean arguments are
    /// false, with "none", the reason code "no-triggering-pr", an empty string array and null.
    /// </summary>
    private ArtifactDecision NoTriggeringPullRequest(
        string reason,
        bool required)
    {
        if (required)
        {
            throw new VersioningException(reason);
        }

        logger.LogWarning(
            "{Reason} Artifact publishing is disabled.",
            reason);
        return new ArtifactDecision(
            false,
            false,
            false,
            "none",
            "no-triggering-pr",
            Array.Empty<string>(),
            null);
    }
}
