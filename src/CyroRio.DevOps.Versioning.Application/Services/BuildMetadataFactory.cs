/*
 * Assembles the BuildMetadata record for one run from the computed versions and pull request
 * decisions. Create first derives the build id, commit SHA, short SHA and channel from the run's
 * kind. It then formats the package, assembly, file and informational versions from those values.
 * Each helper switches on the same four run types and throws ArgumentOutOfRangeException for any
 * other.
 */
using CyroRio.DevOps.Versioning.Application.Commands;
using CyroRio.DevOps.Versioning.Application.Results;
using CyroRio.DevOps.Versioning.Domain.PullRequests;
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Application.Services;

public sealed class BuildMetadataFactory
{
    public BuildMetadata Create(
        SemanticVersion baseVersion,
        SemanticVersion productVersion,
        VersionBump versionBump,
        string? lastStableTag,
        IReadOnlyList<PullRequestDecision> includedPullRequests,
        PullRequestDecision currentPullRequest,
        VersioningRun run,
        string? gitCommitSha)
    {
        var buildId = BuildId(run);
        var commitSha = CommitSha(run, gitCommitSha);
        var shortCommitSha = ShortCommit(commitSha);
        var buildChannel = BuildChannel(run);
        // Only pull request runs carry an id. Every other run gets null, which also drops the
        // ".pr.N" segment from the informational version.
        int? pullRequestId = run is PullRequestRun pullRequestRun ? pullRequestRun.PullRequestId : null;

        return new BuildMetadata
        {
            BaseVersion = baseVersion.ToString(),
            ProductVersion = productVersion.ToString(),
            PackageVersion = PackageVersion(productVersion.ToString(), run, buildId, shortCommitSha),
            BuildChannel = buildChannel,
            BuildId = buildId,
            CommitSha = commitSha,
            ShortCommitSha = shortCommitSha,
            AssemblyVersion = productVersion + ".0",
            FileVersion = $"{productVersion}.{NumericBuildId(buildId)}",
            InformationalVersion = InformationalVersion(productVersion.ToString(), buildChannel, buildId, shortCommitSha, pullRequestId),
            VersionBump = versionBump,
            PullRequestId = pullRequestId,
            LastStableTag = lastStableTag,
            IncludedPullRequests = includedPullRequests,
            CurrentPullRequest = currentPullRequest
        };
    }

    /// <summary>
    /// With product 1.4.2, build "815" and short SHA "abc123def456": PR 37 gives "1.4.2-pr.37.815",
    /// main gives "1.4.2-ci.815" and release gives plain "1.4.2". A local run with label "My
    /// Feature" gives "1.4.2-My-Feature.abc123def456".
    /// </summary>
    private static string PackageVersion(
        string productVersion,
        VersioningRun run,
        string buildId,
        string shortCommitSha) => run switch
        {
            PullRequestRun pullRequestRun => $"{productVersion}-pr.{pullRequestRun.PullRequestId}.{buildId}",
            MainRun => $"{productVersion}-ci.{buildId}",
            ReleaseRun => productVersion,
            LocalBuildRun localBuildRun => $"{productVersion}-{NormalizePrereleaseLabel(localBuildRun.PrereleaseLabel)}.{shortCommitSha}",
            _ => throw new ArgumentOutOfRangeException(nameof(run))
        };

    private static string BuildChannel(VersioningRun run) => run switch
    {
        PullRequestRun => "pr",
        MainRun => "ci",
        ReleaseRun => "release",
        LocalBuildRun => "local",
        _ => throw new ArgumentOutOfRangeException(nameof(run))
    };

    /// <summary>
    /// Local runs always get "0". Blank ids from the other runs also become "0", and all other ids
    /// are trimmed.
    /// </summary>
    private static string BuildId(VersioningRun run)
    {
        var value = run switch
        {
            PullRequestRun pullRequestRun => pullRequestRun.BuildId,
            MainRun mainRun => mainRun.BuildId,
            ReleaseRun releaseRun => releaseRun.BuildId,
            LocalBuildRun => "0",
            _ => throw new ArgumentOutOfRangeException(nameof(run))
        };
        return string.IsNullOrWhiteSpace(value) ? "0" : value.Trim();
    }

    /// <summary>
    /// The run's own source version wins. Local runs, or runs with a blank source version, fall
    /// back to gitCommitSha, and then to the literal "unknown".
    /// </summary>
    private static string CommitSha(VersioningRun run, string? gitCommitSha)
    {
        var value = run switch
        {
            PullRequestRun pullRequestRun => pullRequestRun.SourceVersion,
            MainRun mainRun => mainRun.SourceVersion,
            ReleaseRun releaseRun => releaseRun.SourceVersion,
            LocalBuildRun => null,
            _ => throw new ArgumentOutOfRangeException(nameof(run))
        };
        if (!string.IsNullOrWhiteSpace(value))
        {
            return value.Trim();
        }

        return string.IsNullOrWhiteSpace(gitCommitSha) ? "unknown" : gitCommitSha.Trim();
    }

    private static string ShortCommit(string commit)
    {
        // Keeps at most the first 12 characters. Shorter values such as "unknown" pass through
        // unchanged.
        return commit.Length <= 12 ? commit : commit[..12];
    }

    private static int NumericBuildId(string buildId)
    {
        // Non-numeric, negative or out-of-range ids (for example "815.1") become 0, so FileVersion
        // always ends in an integer.
        return int.TryParse(buildId, out var value) && value >= 0 ? value : 0;
    }

    private static string InformationalVersion(
        string productVersion,
        string buildChannel,
        string buildId,
        string shortCommitSha,
        int? pullRequestId)
    {
        var pullRequestSegment = pullRequestId is null ? string.Empty : $".pr.{pullRequestId}";
        // For product 1.4.2 on PR 37 with build "815", this yields
        // "1.4.2+channel.pr.pr.37.sha.abc123def456.build.815". Main runs omit the pr segment,
        // giving "1.4.2+channel.ci.sha...".
        return $"{productVersion}+channel.{buildChannel}{pullRequestSegment}.sha.{shortCommitSha}.build.{buildId}";
    }

    private static string NormalizePrereleaseLabel(string value)
    {
        // Every character other than an ASCII letter, digit or hyphen becomes a hyphen, then
        // hyphens at either end are trimmed. Interior runs are kept, so "a  b" becomes "a--b",
        // while "__" trims to empty and falls back to "dev".
        var normalized = new string(value.Trim().Select(character =>
            char.IsAsciiLetterOrDigit(character) || character == '-' ? character : '-').ToArray()).Trim('-');
        return string.IsNullOrWhiteSpace(normalized) ? "dev" : normalized;
    }
}
