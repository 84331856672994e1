/*
 * Maps semver:* pull-request labels to VersionBump values and back.
 */
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Domain.PullRequests;

public sealed class SemverLabelPolicy
{
    private static readonly IReadOnlyDictionary<string, VersionBump> Labels =
        new Dictionary<string, VersionBump>(StringComparer.OrdinalIgnoreCase)
        {
            ["semver:major"] = VersionBump.Major,
            ["semver:minor"] = VersionBump.Minor,
            ["semver:patch"] = VersionBump.Patch,
            ["semver:none"] = VersionBump.None
        };

    public string GetLabel(VersionBump bump) => bump switch
    {
        VersionBump.Major => "semver:major",
        VersionBump.Minor => "semver:minor",
        VersionBump.Patch => "semver:patch",
        VersionBump.None => "semver:none",
        _ => throw new ArgumentOutOfRangeException(nameof(bump), bump, null)
    };

    /// <summary>
    /// Returns null when no semver label is present, leaving the fallback to the caller. Labels
    /// match case-insensitively, so "SEMVER:Major" yields Major.
    /// </summary>
    public VersionBump? GetSingleBump(int pullRequestId, IReadOnlyList<string> labels)
    {
        var matches = labels.Where(Labels.ContainsKey).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

        if (matches.Length == 0)
        {
            return null;
        }

        // Two distinct bumps, such as semver:minor plus semver:patch, are rejected rather than
        // resolved by picking the larger one.
        if (matches.Length > 1)
        {
            throw new VersioningException(
                $"PR #{pullRequestId} has multiple semver:* labels: {string.Join(", ", matches)}.");
        }

        return Labels[matches[0]];
    }
}
