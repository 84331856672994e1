/*
 * Record persisted as JSON in the local version cache, pairing computed build metadata with the
 * repository state it was computed for.
 */
using System.Text.Json.Serialization;
using CyroRio.DevOps.Versioning.Application.Results;

namespace CyroRio.DevOps.Versioning.Cli.Models;

public sealed record LocalVersionCacheEntry(
    string HeadCommit,
    string BranchName,
    string TargetBranch,
    string LastStableTag,
    string PackageVersion,
    string GeneratedAt,
    BuildMetadata Result)
{
    /// <summary>
    /// Derived on each read, so JsonIgnore keeps it out of the cached JSON; hashes of 12 characters
    /// or fewer come back whole.
    /// </summary>
    [JsonIgnore]
    public string ShortHeadCommit =>
        HeadCommit.Length > 12 ? HeadCommit[..12] : HeadCommit;
};
