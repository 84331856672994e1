/*
 * Defines the pipelines verb's options. The mode defaults to pr, and the bump fallback defaults to
 * fail. An empty pull request id, build id or source version is filled from the matching Azure
 * Pipelines variable by the mapper.
 */
using CommandLine;
using CyroRio.DevOps.Versioning.Domain;
using CyroRio.DevOps.Versioning.Domain.ArtifactDecisions;
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Cli.Options;

[Verb("pipelines", HelpText = "Generate build metadata for an Azure Pipelines PR, main, or release run.")]
public sealed class PipelineCliOptions : CliOptions
{
    [Option('m', "mode", Default = PipelineMode.Pr, HelpText = "Pipeline mode: pr, main, release.")]
    public PipelineMode Mode { get; set; }

    /// <summary>
    /// Only PR runs receive this policy; main and release runs ignore it.
    /// </summary>
    [Option('u', "unknown-bump-policy", Default = UnknownBumpPolicy.Fail, HelpText = "Fallback when a PR bump cannot be inferred: fail, major, minor, patch, none.")]
    public UnknownBumpPolicy UnknownBumpPolicy { get; set; }

    [Option("pull-request-id", HelpText = "Pull request ID. Default: SYSTEM_PULLREQUEST_PULLREQUESTID.")]
    public string? PullRequestId { get; set; }

    [Option("build-id", HelpText = "Build ID. Default: BUILD_BUILDID.")]
    public string? BuildId { get; set; }

    [Option("source-version", HelpText = "Source version. Default: BUILD_SOURCEVERSION.")]
    public string? SourceVersion { get; set; }

    [Option("include-artifact-decisions", Default = false, HelpText = "Include artifact publish decision variables.")]
    public bool IncludeArtifactDecisions { get; set; }

    /// <summary>
    /// Nullable so that an omitted value can be told apart from an explicit none. When omitted,
    /// release uses All and other modes use None.
    /// </summary>
    [Option("artifact-default", HelpText = "Artifact default decision: none, nuget, docker, all.")]
    public ArtifactDefault? ArtifactDefault { get; set; }

    /// <summary>
    /// Passed through to the artifact decision options unchanged, alongside the include flag and
    /// the default.
    /// </summary>
    [Option("artifact-triggering-pr-required", Default = false, HelpText = "Fail main mode when artifact decision cannot find the triggering PR.")]
    public bool ArtifactTriggeringPrRequired { get; set; }
}
