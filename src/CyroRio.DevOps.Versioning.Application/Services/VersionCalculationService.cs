/*
 * Computes the next version for a run. It reads the tag-based version context from git and takes
 * the highest bump among unreleased merged pull requests. On pull request runs it raises that bump
 * with the current pull request's bump, then applies the result to the base version and passes
 * everything to the metadata factory. The same query session goes to both evaluations, so
 * completed pull requests and labels fetched once are reused.
 */
using Microsoft.Extensions.Logging;
using CyroRio.DevOps.Versioning.Application.Abstractions;
using CyroRio.DevOps.Versioning.Application.Commands;
using CyroRio.DevOps.Versioning.Application.Results;
using CyroRio.DevOps.Versioning.Domain;
using CyroRio.DevOps.Versioning.Domain.PullRequests;
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Application.Services;

/// <summary>
/// Combines the highest bump from the HEAD history with the bump from the current pull request operation.
/// </summary>
public sealed class VersionCalculationService
{
    private readonly IGitVersionRepository _git;
    private readonly UnreleasedPullRequestService _unreleasedPullRequestsService;
    private readonly CurrentPullRequestService _currentPullRequest;
    private readonly BuildMetadataFactory _buildMetadataFactory;
    private readonly ILogger<VersionCalculationService> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="VersionCalculationService"/> type.
    /// </summary>
    public VersionCalculationService(IGitVersionRepository git, UnreleasedPullRequestService unreleasedPullRequestsService, CurrentPullRequestService currentPullRequest, BuildMetadataFactory buildMetadataFactory, ILogger<VersionCalculationService> logger)
    {
        _git = git; _unreleasedPullRequestsService = unreleasedPullRequestsService; _currentPullRequest = currentPullRequest; _buildMetadataFactory = buildMetadataFactory; _logger = logger;
    }

    /// <summary>Executes the full version calculation and produces build metadata.</summary>
    public async Task<BuildMetadata> CalculateAsync(VersioningRun run, PullRequestQuerySession pullRequestQuerySession, CancellationToken cancellationToken)
    {
        // The context is read first because the logging and the catch filter both depend on
        // LastStableTag.
        var context = _git.GetVersionContext();
        Log(context);
        UnreleasedPullRequestResult unreleased;
        // The message is rewrapped with the bootstrap-tag hint only for a VersioningException on a
        // pull request run with no stable tag. Any other exception, or the same exception when a
        // tag exists, propagates unchanged. The rethrow passes only the message.
        try { unreleased = await _unreleasedPullRequestsService.EvaluateAsync(pullRequestQuerySession, cancellationToken); }
        catch (VersioningException exception) when (run is PullRequestRun && context.LastStableTag is null)
        {
            throw new VersioningException(exception.Message + " No stable tag was found, so PR mode is scanning all completed PRs in HEAD history. For an existing repository, create a bootstrap stable tag such as v<current-version> on the current main commit and fetch tags in the pipeline.");
        }
        PullRequestDecision? current = null;
        // On runs that are not pull request runs, the bump stays the unreleased maximum and
        // current stays null.
        var bump = unreleased.MaximumBump;
        if (run is PullRequestRun pr)
        {
            current = await _currentPullRequest.EvaluateAsync(pr, pullRequestQuerySession, cancellationToken);
            // The larger enum value wins, so if the unreleased maximum already exceeds the current
            // pull request's bump, the current bump has no effect.
            bump = Max(bump, current.Bump);
        }

        var nextVersion = context.BaseVersion.Apply(bump);
        // The factory receives both the base version and the bumped version, along with the
        // unreleased and current decisions.
        return _buildMetadataFactory.Create(context.BaseVersion, nextVersion, bump, context.LastStableTag, unreleased.PullRequests, current, run, context.HeadCommit);
    }

    private void Log(VersionContext context)
    {
        _logger.LogInformation("Last stable tag: {LastStableTag}", context.LastStableTag ?? "<none>");
        _logger.LogInformation("Base version: {BaseVersion}", context.BaseVersion);
        _logger.LogInformation("HEAD: {HeadCommit}", context.HeadCommit);
        _logger.LogInformation("Branch: {BranchName}", context.BranchName);
    }

    /// <summary>
    /// Compares by the enum's underlying values; on a tie it returns left, which is the same value.
    /// </summary>
    private static VersionBump Max(VersionBump left, VersionBump right) => left >= right ? left : right;
}
