/*
 * Decides whether a build takes dependencies from the ci or stable channel, from dependency:*
 * labels on a pull request. In Pr mode the current pull request's labels are read. In Main mode
 * the completed pull request whose last merge commit equals the built source version is found
 * first, and its labels are used. Release and Local modes yield null, meaning no decision. With no
 * recognized label, or no triggering pull request on main, the stable channel is chosen, and more
 * than one distinct channel label is an error.
 */
using Microsoft.Extensions.Logging;
using CyroRio.DevOps.Versioning.Cli.Models;
using CyroRio.DevOps.Versioning.Cli.Options;
using CyroRio.DevOps.Versioning.Cli.Services.Interfaces;

namespace CyroRio.DevOps.Versioning.Cli.Services;

public class DependencyChannelDecisionCalculator(
    CliOptions options,
    IRepoService repoService,
    ILogger<DependencyChannelDecisionCalculator> logger)
{
    /// <summary>
    /// Keys match case-insensitively and map to canonical lower-case values, so "Dependency:CI"
    /// becomes "dependency:ci" and the exact-string switch in FromLabels can match it.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> SupportedLabels =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["dependency:ci"] = "dependency:ci",
            ["dependency:stable"] = "dependency:stable"
        };

    public async Task<DependencyChannelDecisionResult?> CalculateAsync(CancellationToken cancellationToken = default)
    {
        return options.VersioningMode switch
        {
            VersioningMode.Pr => await CalculatePrAsync(cancellationToken),
            VersioningMode.Main => await CalculateMainAsync(cancellationToken),
            VersioningMode.Release => null,
            VersioningMode.Local => null,
            _ => throw new ArgumentOutOfRangeException(nameof(options.VersioningMode))
        };
    }

    public static DependencyChannelDecisionResult FromLabels(
        int? triggeringPullRequestId,
        IReadOnlyList<string> labels)
    {
        var dependencyLabels = GetDependencyLabels(labels);

        // No recognized label yields the stable default with source "default" while keeping the
        // pull request id.
        if (dependencyLabels.Count == 0)
        {
            return FromDefault("default", triggeringPullRequestId);
        }

        // Only distinct labels count, e.g. dependency:ci plus dependency:stable; "Dependency:CI"
        // alongside "dependency:ci" was already collapsed to one and does not reach this error.
        if (dependencyLabels.Count > 1)
        {
            throw new VersioningException(
                $"PR #{triggeringPullRequestId} has multiple dependency channel labels: {string.Join(", ", dependencyLabels)}. Use at most one dependency:* channel label.");
        }

        // Labels here are already canonical values from SupportedLabels, whose two values are the
        // two cases below.
        return dependencyLabels[0] switch
        {
            "dependency:ci" => new DependencyChannelDecisionResult(
                IsCi: true,
                Channel: "ci",
                Source: "pull-request-label",
                Labels: dependencyLabels,
                TriggeringPullRequestId: triggeringPullRequestId),
            "dependency:stable" => new DependencyChannelDecisionResult(
                IsCi: false,
                Channel: "stable",
                Source: "pull-request-label",
                Labels: dependencyLabels,
                TriggeringPullRequestId: triggeringPullRequestId),
            _ => throw new VersioningException("Unsupported dependency channel label: " + dependencyLabels[0])
        };
    }

    /// <summary>
    /// Gives a stable, non-CI result with an empty label list, and the source records how the
    /// default was reached.
    /// </summary>
    public static DependencyChannelDecisionResult FromDefault(string source, int? triggeringPullRequestId)
    {
        return new DependencyChannelDecisionResult(
            IsCi: false,
            Channel: "stable",
            Source: source,
            Labels: [],
            TriggeringPullRequestId: triggeringPullRequestId);
    }

    private async Task<DependencyChannelDecisionResult> CalculatePrAsync(CancellationToken cancellationToken)
    {
        // Requires CurrentPrId to be set and numeric in Pr mode; otherwise int.Parse throws an
        // ArgumentNullException or FormatException.
        int pullRequestId = int.Parse(options.CurrentPrId!);
        IReadOnlyList<string> labels = await repoService.GetPullRequestLabelsAsync(pullRequestId, cancellationToken);
        return FromLabels(pullRequestId, labels);
    }

    private async Task<DependencyChannelDecisionResult> CalculateMainAsync(CancellationToken cancellationToken)
    {
        // Without the built commit the merging pull request cannot be identified, so the stable
        // default is used.
        if (string.IsNullOrWhiteSpace(options.SourceVersion))
        {
            return NoTriggeringPullRequest("BUILD_SOURCEVERSION is not set.");
        }

        IReadOnlyList<AzurePullRequest> completedPullRequests =
            await repoService.GetCompletedPullRequestsAsync(options.TargetBranch, cancellationToken);
        // Commit ids compare case-insensitively, and if several completed pull requests share the
        // merge commit the first in the returned order is taken.
        AzurePullRequest? triggeringPullRequest = completedPullRequests
            .FirstOrDefault(pr => string.Equals(pr.LastMergeCommit?.CommitId, options.SourceVersion, StringComparison.OrdinalIgnoreCase));

        if (triggeringPullRequest is null)
        {
            return NoTriggeringPullRequest("No completed pull request was found for merge commit " + options.SourceVersion + ".");
        }

        logger.LogInformation(
            "Triggering pull request for dependency channel decision: #{PullRequestId}",
            triggeringPullRequest.PullRequestId);

        IReadOnlyList<string> labels = await repoService.GetPullRequestLabelsAsync(triggeringPullRequest.PullRequestId, cancellationToken);
        return FromLabels(triggeringPullRequest.PullRequestId, labels);
    }

    private DependencyChannelDecisionResult NoTriggeringPullRequest(string reason)
    {
        logger.LogWarning("{Reason} Stable dependency channel is used.", reason);
        return FromDefault("no-triggering-pr", null);
    }

    /// <summary>
    /// Drops blank and unsupported labels, normalizes spelling, removes case-insensitive duplicates
    /// and sorts, so ["team:x", "Dependency:Stable", "dependency:stable"] yields
    /// ["dependency:stable"], and any error message lists labels in a fixed order.
    /// </summary>
    private static IReadOnlyList<string> GetDependencyLabels(IReadOnlyList<string> labels)
    {
        return labels
            .Where(label => !string.IsNullOrWhiteSpace(label))
            .Select(label => SupportedLabels.TryGetValue(label, out var normalized) ? normalized : null)
            .Where(label => label is not null)
            .Cast<string>()
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(label => label, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }
}
