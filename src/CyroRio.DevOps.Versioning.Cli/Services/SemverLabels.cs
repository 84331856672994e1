/*
 * Maps the four semver:* label strings to VersionBump values, ignoring case, and converts back.
 * TryGetSingleBump reduces a pull request's labels to one bump, or null if there are none.
 */
using CyroRio.DevOps.Versioning.Cli.Models;
using CyroRio.DevOps.Versioning.Domain;

namespace CyroRio.DevOps.Versioning.Cli.Services;

public static class SemverLabels
{
    private static readonly Dictionary<string, VersionBump> Labels = new(StringComparer.OrdinalIgnoreCase)
    {
        ["semver:major"] = VersionBump.Major,
        ["semver:minor"] = VersionBump.Minor,
        ["semver:patch"] = VersionBump.Patch,
        ["semver:none"] = VersionBump.None
    };

    public static bool IsSemverLabel(string label) => Labels.ContainsKey(label);

    /// <summary>
    /// This is the reverse of the dictionary lookup; an enum value outside the four known cases
    /// throws.
    /// </summary>
    public static string ToLabel(VersionBump bump) => bump switch
    {
        VersionBump.Major => "semver:major",
        VersionBump.Minor => "semver:minor",
        VersionBump.Patch => "semver:patch",
        VersionBump.None => "semver:none",
        _ => throw new ArgumentOutOfRangeException(nameof(bump), bump, null)
    };

    public static VersionBump? TryGetSingleBump(int pullRequestId, IReadOnlyList<string> labels)
    {
        // Duplicates differing only in case collapse here, so ["semver:Minor", "semver:minor",
        // "bug"] leaves one entry and yields Minor, whereas ["semver:minor", "semver:patch"]
        // leaves two and throws.
        var semverLabels = labels
            .Where(IsSemverLabel)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        if (semverLabels.Length == 0)
        {
            return null;
        }

        if (semverLabels.Length > 1)
        {
            throw new VersioningException(
                $"PR #{pullRequestId} has multiple semver:* labels: {string.Join(", ", semverLabels)}.");
        }

        // Distinct keeps the first spelling seen, and the case-insensitive dictionary resolves any
        // spelling of it.
        return Labels[semverLabels[0]];
    }
}
