/*
 * Represents versioning runs as records deriving from an abstract base, each holding only its own
 * inputs.
 */
using CyroRio.DevOps.Versioning.Domain;
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Application.Commands;

public abstract record VersioningRun;

public sealed record PullRequestRun(
    int PullRequestId,
    string BuildId,
    UnknownBumpPolicy UnknownBumpPolicy,
    string? SourceVersion = null)
    : VersioningRun;

public sealed record MainRun(string BuildId, string SourceVersion) : VersioningRun;

/// <summary>
/// With no arguments, build id is "0" and source version null.
/// </summary>
public sealed record ReleaseRun(string BuildId = "0", string? SourceVersion = null) : VersioningRun;

public sealed record LocalBuildRun(string PrereleaseLabel) : VersioningRun;
