/*
 * Turns parsed verb options into a CliInvocation. Pipeline options choose a pull request, main or
 * release run from the mode. Local options always produce a LocalBuildRun with artifact decisions
 * disabled, plus cache settings. Both paths share MapCommon, which builds the git settings, the
 * Azure DevOps options and the output mode. Options left empty or whitespace fall back to Azure
 * Pipelines environment variables.
 */
using CyroRio.DevOps.Versioning.Application.Commands;
using CyroRio.DevOps.Versioning.Domain;
using CyroRio.DevOps.Versioning.Domain.ArtifactDecisions;
using CyroRio.DevOps.Versioning.Infrastructure.Git;

namespace CyroRio.DevOps.Versioning.Cli.Options;

public static class CliOptionsMapper
{
    public static CliInvocation Map(PipelineCliOptions options)
    {
        // Only PR mode needs a pull request id and the unknown-bump policy. Main and release take
        // only the build id and source version.
        VersioningRun run = options.Mode switch
        {
            PipelineMode.Pr => new PullRequestRun(
                ParsePullRequestId(ValueOrEnvironment(options.PullRequestId, "SYSTEM_PULLREQUEST_PULLREQUESTID")),
                BuildId(options.BuildId),
                options.UnknownBumpPolicy,
                ValueOrEnvironment(options.SourceVersion, "BUILD_SOURCEVERSION")
            ),
            PipelineMode.Main => new MainRun(BuildId(options.BuildId), ValueOrEnvironment(options.SourceVersion, "BUILD_SOURCEVERSION")),
            PipelineMode.Release => new ReleaseRun(BuildId(options.BuildId), ValueOrEnvironment(options.SourceVersion, "BUILD_SOURCEVERSION")),
            _ => throw new ArgumentOutOfRangeException(nameof(options.Mode), options.Mode, null),
        };

        // An explicit --artifact-default wins; otherwise release defaults to All and the other
        // modes to None. The null cache argument keeps pipeline runs away from the local cache.
        return MapCommon(options, run, new ArtifactDecisionOptions(
            options.IncludeArtifactDecisions,
            options.ArtifactDefault ?? DefaultArtifactDecision(options.Mode),
            options.ArtifactTriggeringPrRequired
        ), null);
    }

    public static CliInvocation Map(LocalCliOptions options)
    {
        return MapCommon(
            options,
            new LocalBuildRun(options.PrereleaseLabel),
            new ArtifactDecisionOptions(false, ArtifactDefault.None, false),
            new LocalCacheOptions(options.CacheFile, options.RefreshCache)
        );
    }

    private static CliInvocation MapCommon(CliOptions options, VersioningRun run, ArtifactDecisionOptions artifactDecisions, LocalCacheOptions? localCache)
    {
        GitRepositorySettings git = new(
            ValueOrDefault(options.WorkingDirectory, Directory.GetCurrentDirectory()),
            options.TagPrefix,
            options.StableTagPattern
        );
        // Unset environment variables leave nulls here; the null-forgiving operators only silence
        // warnings. RequireConnection rejects such values later, and only if a connection is
        // actually needed.
        AzureDevOpsOptions azureDevOps = new(
            ValueOrEnvironment(options.CollectionUri, "SYSTEM_COLLECTIONURI")!,
            ValueOrEnvironment(options.Project, "SYSTEM_TEAMPROJECT")!,
            ValueOrEnvironment(options.RepositoryId, "BUILD_REPOSITORY_ID")!,
            ValueOrEnvironment(options.AccessToken, "SYSTEM_ACCESSTOKEN")!,
            options.AccessTokenType
        );
        OutputMode outputMode = ParseOutputMode(options.Output);

        return new CliInvocation(
            new VersioningCommand(run, options.TargetBranch, artifactDecisions),
            git,
            azureDevOps,
            outputMode,
            options.WriteMsBuildProps,
            localCache
        );
    }

    /// <summary>
    /// For example, "12" gives 12, while "0", "-3" and "abc" all throw.
    /// </summary>
    private static int ParsePullRequestId(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new VersioningException("PR mode requires --pull-request-id or SYSTEM_PULLREQUEST_PULLREQUESTID.");
        }

        return int.TryParse(value, out int result) && result > 0
            ? result
            : throw new VersioningException("Invalid --pull-request-id: " + value);
    }

    /// <summary>
    /// An empty option falls back to BUILD_BUILDID. If that is also empty or unset, "0" is used.
    /// </summary>
    private static string BuildId(string? value)
    {
        value = ValueOrEnvironment(value, "BUILD_BUILDID");
        return string.IsNullOrWhiteSpace(value) ? "0" : value;
    }

    private static OutputMode ParseOutputMode(string value)
    {
        // Hyphens are dropped and case is ignored before parsing, so "value" and "Value" both map
        // to OutputMode.Value.
        return Enum.TryParse<OutputMode>(value.Replace("-", string.Empty), ignoreCase: true, out OutputMode result)
            ? result
            : throw new VersioningException("Invalid --output: " + value);
    }

    private static ArtifactDefault DefaultArtifactDecision(PipelineMode mode)
    {
        return mode == PipelineMode.Release ? ArtifactDefault.All : ArtifactDefault.None;
    }

    /// <summary>
    /// Whitespace counts as absent. The result is null when the environment variable is unset.
    /// </summary>
    private static string? ValueOrEnvironment(string? value, string environmentVariable)
    {
        return string.IsNullOrWhiteSpace(value) ? Environment.GetEnvironmentVariable(environmentVariable) : value;
    }

    private static string ValueOrDefault(string? value, string defaultValue)
    {
        return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
    }
}
