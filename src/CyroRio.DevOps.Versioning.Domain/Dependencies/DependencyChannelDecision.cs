/*
 * Chooses whether dependencies resolve from the "ci" or the "stable" channel, based on a pull
 * request's dependency labels. Only the two known labels are considered. No match falls back to
 * Stable, and having both labels throws.
 */
using CyroRio.DevOps.Versioning.Domain.PullRequests;

namespace CyroRio.DevOps.Versioning.Domain.Dependencies;

public sealed record DependencyChannelDecision(
    bool UseCiChannel,
    string Channel,
    string Source,
    IReadOnlyList<string> Labels,
    int? TriggeringPullRequestId);

public sealed class DependencyChannelPolicy
{
    private static readonly IReadOnlyDictionary<string, bool> Labels =
        new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase)
        {
            ["dependency:ci"] = true,
            ["dependency:stable"] = false
        };

    public DependencyChannelDecision FromLabels(int? triggeringPullRequestId, IReadOnlyList<string> labels)
    {
        // Matching and de-duplication are case-insensitive, so "dependency:CI" and "dependency:ci"
        // count as one. The spelling kept is the first one seen on the pull request.
        var matches = labels
            .Where(label => !string.IsNullOrWhiteSpace(label) && Labels.ContainsKey(label))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(label => label, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        if (matches.Length == 0)
        {
            return Stable("default", triggeringPullRequestId);
        }

        if (matches.Length > 1)
        {
            throw new VersioningException(
                $"PR #{triggeringPullRequestId} has multiple dependency channel labels: {string.Join(", ", matches)}. Use at most one dependency:* channel label.");
        }

        // The lookup is case-insensitive, so any casing of the kept label resolves to its flag.
        var useCiChannel = Labels[matches[0]];
        return new DependencyChannelDecision(
            useCiChannel,
            useCiChannel ? "ci" : "stable",
            "pull-request-label",
            matches,
            triggeringPullRequestId);
    }

    /// <summary>
    /// Used as the no-label fallback, with source "default", and by callers that give their own
    /// source.
    /// </summary>
    public DependencyChannelDecision Stable(string source, int? triggeringPullRequestId = null) =>
        new(
            false,
            "stable",
            source,
            Array.Empty<string>(),
            triggeringPullRequestId);
}
