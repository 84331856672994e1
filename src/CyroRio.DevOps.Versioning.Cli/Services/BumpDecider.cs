/*
 * Chooses a SemVer bump for one pull request by trying sources in a fixed priority: a single
 * semver label, a semver marker in the description, the source branch prefix, the title prefix,
 * and finally the caller's policy for unknown cases. The first source that yields a bump wins, and
 * ToDecision wraps it with a source tag naming where it came from. DecideFromRequiredLabel skips
 * every inference step and accepts only a label. In both paths, conflicting semver labels throw
 * inside SemverLabels before any other source is consulted.
 */
using CyroRio.DevOps.Versioning.Cli.Models;

namespace CyroRio.DevOps.Versioning.Cli.Services;

public static class BumpDecider
{
    public static PullRequestDecision Decide(
        AzurePullRequest pullRequest,
        IReadOnlyList<string> labels,
        UnknownBumpPolicy unknownPolicy)
    {
        // TryGetSingleBump throws when two different semver labels are present, so a conflict is
        // never settled by the description, branch or title.
        var fromLabel = SemverLabels.TryGetSingleBump(pullRequest.PullRequestId, labels);
        if (fromLabel is not null)
        {
            return ToDecision(pullRequest, labels, fromLabel.Value, "label");
        }

        // A label always outranks a description marker, so a PR labelled semver:patch whose
        // description says semver:major still gets Patch.
        var fromDescription = InferFromTextMarkers(pullRequest.Description);
        if (fromDescription is not null)
        {
            return ToDecision(pullRequest, labels, fromDescription.Value, "description");
        }

        var fromBranch = InferFromBranch(pullRequest.SourceRefName);
        if (fromBranch is not null)
        {
            return ToDecision(pullRequest, labels, fromBranch.Value, "branch");
        }

        var fromTitle = InferFromTitle(pullRequest.Title);
        if (fromTitle is not null)
        {
            return ToDecision(pullRequest, labels, fromTitle.Value, "title");
        }

        // Any policy value other than Patch or None ends here with an exception rather than a
        // guessed bump.
        return unknownPolicy switch
        {
            UnknownBumpPolicy.Patch => ToDecision(pullRequest, labels, VersionBump.Patch, "default:patch"),
            UnknownBumpPolicy.None => ToDecision(pullRequest, labels, VersionBump.None, "default:none"),
            _ => throw new VersioningException(
                $"Cannot infer SemVer bump for PR #{pullRequest.PullRequestId}. Add semver:* label or use branch/title convention.")
        };
    }

    /// <summary>
    /// Validation/publish paths require an explicit semver:* label (no title/branch inference).
    /// </summary>
    public static PullRequestDecision DecideFromRequiredLabel(AzurePullRequest pullRequest, IReadOnlyList<string> labels)
    {
        // Null here means there are no semver labels; several conflicting labels have already
        // thrown inside TryGetSingleBump.
        var bump = SemverLabels.TryGetSingleBump(pullRequest.PullRequestId, labels);
        if (bump is null)
        {
            throw new VersioningException(
                $"PR #{pullRequest.PullRequestId} does not have a semver:* label. Run the PR validation pipeline before main/release.");
        }

        return ToDecision(pullRequest, labels, bump.Value, "label");
    }

    private static VersionBump? InferFromTextMarkers(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Markers are checked from largest to smallest regardless of where they appear, so text
        // containing both "semver:patch" and "semver:major" yields Major.
        if (text.Contains("semver:major", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.Major;
        }

        if (text.Contains("semver:minor", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.Minor;
        }

        if (text.Contains("semver:patch", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.Patch;
        }

        if (text.Contains("semver:none", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.None;
        }

        return null;
    }

    private static VersionBump? InferFromBranch(string? branch)
    {
        if (string.IsNullOrWhiteSpace(branch))
        {
            return null;
        }

        // Prefixes are matched against the full ref name, ignoring case, so
        // "refs/heads/Feature/login" gives Minor, while a bare "feature/login" without refs/heads/
        // matches nothing and returns null.
        if (branch.StartsWith("refs/heads/breaking/", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.Major;
        }

        if (branch.StartsWith("refs/heads/feat/", StringComparison.OrdinalIgnoreCase)
            || branch.StartsWith("refs/heads/feature/", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.Minor;
        }

        if (branch.StartsWith("refs/heads/fix/", StringComparison.OrdinalIgnoreCase)
            || branch.StartsWith("refs/heads/bugfix/", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.Patch;
        }

        if (branch.StartsWith("refs/heads/chore/", StringComparison.OrdinalIgnoreCase)
            || branch.StartsWith("refs/heads/docs/", StringComparison.OrdinalIgnoreCase)
            || branch.StartsWith("refs/heads/test/", StringComparison.OrdinalIgnoreCase)
            || branch.StartsWith("refs/heads/refactor/", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.None;
        }

        return null;
    }

    private static VersionBump? InferFromTitle(string? title)
    {
        if (string.IsNullOrWhiteSpace(title))
        {
            return null;
        }

        // "BREAKING CHANGE" may appear anywhere in the title and is tested before feat:, so "feat:
        // new api BREAKING CHANGE" gives Major.
        if (title.StartsWith("breaking:", StringComparison.OrdinalIgnoreCase)
            || title.Contains("BREAKING CHANGE", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.Major;
        }

        if (title.StartsWith("feat:", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.Minor;
        }

        if (title.StartsWith("fix:", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.Patch;
        }

        if (title.StartsWith("chore:", StringComparison.OrdinalIgnoreCase)
            || title.StartsWith("docs:", StringComparison.OrdinalIgnoreCase)
            || title.StartsWith("test:", StringComparison.OrdinalIgnoreCase)
            || title.StartsWith("refactor:", StringComparison.OrdinalIgnoreCase))
        {
            return VersionBump.None;
        }

        return null;
    }

    /// <summary>
    /// Null text fields become empty strings, but the merge commit id stays nullable, and labels
    /// are passed through unfiltered, including non-semver ones.
    /// </summary>
    private static PullRequestDecision ToDecision(
        AzurePullRequest pullRequest,
        IReadOnlyList<string> labels,
        VersionBump bump,
        string source) =>
        new(
            pullRequest.PullRequestId,
            pullRequest.Title ?? string.Empty,
            pullRequest.Description ?? string.Empty,
            pullRequest.SourceRefName ?? string.Empty,
            pullRequest.TargetRefName ?? string.Empty,
            pullRequest.LastMergeCommit?.CommitId,
            bump,
            source,
            labels);
}
