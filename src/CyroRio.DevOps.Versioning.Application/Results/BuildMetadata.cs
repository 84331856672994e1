/*
 * Immutable record holding the output of one version calculation: the version strings in several
 * formats, the build and commit identifiers, the bump that was applied, and the pull request
 * decisions behind it. Most properties must be set when the record is created, while NextVersion
 * is derived on read.
 */
using System.Text.Json.Serialization;
using CyroRio.DevOps.Versioning.Domain.ArtifactDecisions;
using CyroRio.DevOps.Versioning.Domain.Dependencies;
using CyroRio.DevOps.Versioning.Domain.PullRequests;
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Application.Results;

/// <summary>
/// Calculated versioning result that can serialize to the public JSON contract.
/// </summary>
public sealed record BuildMetadata
{
    public required string BaseVersion { get; init; }
    public required string ProductVersion { get; init; }
    /// <summary>
    /// Has no backing field and always returns ProductVersion, so the JSON carries the same value
    /// under both names; changing ProductVersion changes both.
    /// </summary>
    public string NextVersion => ProductVersion;
    public required string PackageVersion { get; init; }
    public required string BuildChannel { get; init; }
    public required string BuildId { get; init; }
    public required string CommitSha { get; init; }
    public required string ShortCommitSha { get; init; }
    public required string AssemblyVersion { get; init; }
    public required string FileVersion { get; init; }
    public required string InformationalVersion { get; init; }
    public required VersionBump VersionBump { get; init; }
    /// <summary>
    /// These nullable properties have no ignore attribute of their own, unlike the two decision
    /// properties below.
    /// </summary>
    public int? PullRequestId { get; init; }
    public string? LastStableTag { get; init; }
    public required IReadOnlyList<PullRequestDecision> IncludedPullRequests { get; init; }
    public PullRequestDecision? CurrentPullRequest { get; init; }
    /// <summary>
    /// When the value is null, the key is left out of the JSON instead of being written as null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ArtifactDecision? ArtifactDecision { get; init; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DependencyChannelDecision? DependencyChannelDecision { get; init; }
}
