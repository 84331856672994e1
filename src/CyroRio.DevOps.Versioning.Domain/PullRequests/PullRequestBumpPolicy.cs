/*
 * Picks a SemVer bump for a pull request and packs it with the request's fields into a decision.
 * Decide tries sources in a fixed order: a semver label, markers in the description, the source
 * branch prefix, then the title prefix. The first source that yields a bump wins, and if none
 * does, the unknown-bump policy supplies the result. DecideFromRequiredLabel accepts only the
 * label source and throws when no label bump is found. Each decision records which source produced
 * it, as a source string such as "label" or "default:minor".
 */
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Domain.PullRequests;

/// <summary>
/// The injected label policy is the only instance state, and both public methods consult it first.
/// </summary>
public sealed class PullRequestBumpPolicy(SemverLabelPolicy semverLabels)
{
    public PullRequestDecision Decide(PullRequest pullRequest, IReadOnlyList<string> labels, UnknownBumpPolicy unknownPolicy)
    {
        // A label always beats text, branch and title, so a semver label overrides a conflicting
        // branch name such as one under feature/.
        var labelBump = semverLabels.GetSingleBump(pullRequest.Id, labels);

        if (labelBump.HasValue)
        {
            return ToDecision(pullRequest, labels, labelBump.Value, "label");
        }

        var descriptionBump = InferFromTextMarkers(pullRequest.Description);

        if (descriptionBump.HasValue)
        {
            return ToDecision(pullRequest, labels, descriptionBump.Value, "description");
        }

        var branchBump = InferFromBranch(pullRequest.SourceBranch);

        if (branchBump.HasValue)
        {
            return ToDecision(pullRequest, labels, branchBump.Value, "branch");
        }

        var titleBump = InferFromTitle(pullRequest.Title);

        if (titleBump.HasValue)
        {
            return ToDecision(pullRequest, labels, titleBump.Value, "title");
        }

        // Reached only when no source matched; any enum value outside these four cases throws
        // instead of guessing.
        return unknownPolicy switch
        {
            UnknownBumpPolicy.Major => ToDecision(pullRequest, labels, VersionBump.Major, "default:major"),
            UnknownBumpPolicy.Minor => ToDecision(pullRequest, labels, VersionBump.Minor, "default:minor"),
            UnknownBumpPolicy.Patch => ToDecision(pullRequest, labels, VersionBump.Patch, "default:patch"),
            UnknownBumpPolicy.None => ToDecision(pullRequest, labels, VersionBump.None, "default:none"),
            _ => throw new VersioningException($"Cannot infer SemVer bump for PR #{pullRequest.Id}. Add semver:* label or use branch/title convention.")
        };
    }

    /// <summary>
    /// No fallback sources are consulted here, so a PR with a matching "feat/" branch but no label
    /// still throws.
    /// </summary>
    public PullRequestDecision DecideFromRequiredLabel(PullRequest pullRequest, IReadOnlyList<string> labels)
    {
        var bump = semverLabels.GetSingleBump(pullRequest.Id, labels)
            ?? throw new VersioningException($"PR #{pullRequest.Id} does not have a semver:* label. Run the PR validation pipeline before main/release.");

        return ToDecision(pullRequest, labels, bump, "label");
    }

    /// <summary>
    /// Markers are checked from major down to none and matched as case-insensitive substrings
    /// anywhere in the text, so a description with both "semver:minor" and "SemVer:Major" gives
    /// Major.
    /// </summary>
    private static VersionBump? InferFromTextMarkers(string text)
    {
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

        return text.Contains("semver:none", StringComparison.OrdinalIgnoreCase) ? VersionBump.None : null;
    }

    /// <summary>
    /// Expects the full ref name: "refs/heads/feat/login" gives Minor, while a bare "feat/login"
    /// matches no prefix and returns null.
    /// </summary>
    private static VersionBump? InferFromBranch(string branch)
    {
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

        // Housekeeping branches map to an explicit None, which differs from null: None stops the
        // search in Decide, while null lets it fall through to the title.
        return branch.StartsWith("refs/heads/chore/", StringComparison.OrdinalIgnoreCase)
            || branch.StartsWith("refs/heads/docs/", StringComparison.OrdinalIgnoreCase)
            || branch.StartsWith("refs/heads/test/", StringComparison.OrdinalIgnoreCase)
            || branch.StartsWith("refs/heads/refactor/", StringComparison.OrdinalIgnoreCase)
            ? VersionBump.None
            : null;
    }

    /// <summary>
    /// "BREAKING CHANGE" may appear anywhere in the title, but the other markers must start it, so
    /// "feat(api): x" matches no prefix and returns null.
    /// </summary>
    private static VersionBump? InferFromTitle(string title)
    {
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

        return title.StartsWith("chore:", StringComparison.OrdinalIgnoreCase)
            || title.StartsWith("docs:", StringComparison.OrdinalIgnoreCase)
            || title.StartsWith("test:", StringComparison.OrdinalIgnoreCase)
            || title.StartsWith("refactor:", StringComparison.OrdinalIgnoreCase)
            ? VersionBump.None
            : null;
    }

    /// <summary>
    /// Labels are passed through unchanged so the decision keeps the full label list alongside the
    /// chosen bump.
    /// </summary>
    private static PullRequestDecision ToDecision(PullRequest pullRequest, IReadOnlyList<string> labels, VersionBump bump, string source)
    {
        return new PullRequestDecision(
            pullRequest.Id,
            pullRequest.Title,
            pullRequest.Description,
            pullRequest.SourceBranch,
            pullRequest.TargetBranch,
            pullRequest.MergeCommitId,
            bump,
            source,
            labels);
    }
}
