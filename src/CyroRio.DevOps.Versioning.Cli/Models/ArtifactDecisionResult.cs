using System.Collections.Generic;

namespace CyroRio.DevOps.Versioning.Cli.Models;

/// <summary>
/// Outcome of artifact-decision resolution.
/// </summary>
/// <param name="PublishArtifacts">Top-level publish flag.</param>
/// <param name="PublishNuGet">NuGet package publish flag.</param>
/// <param name="PublishDockerImage">Docker image push flag.</param>
/// <param name="ArtifactDecision">Outcome tag of the decision.</param>
/// <param name="ArtifactDecisionSource">Provenance of the decision.</param>
/// <param name="ArtifactDecisionLabels">
/// <c>artifact-*</c>-prefixed labels resolved from the pull request.
/// </param>
/// <param name="TriggeringPullRequestId">
/// ID of the pull request that triggered the build; <c>null</c> when none is associated.
/// </param>
public sealed record ArtifactDecisionResult(
    bool PublishArtifacts,
    bool PublishNuGet,
    bool PublishDockerImage,
    string ArtifactDecision,
    string ArtifactDecisionSource,
    IReadOnlyList<string> ArtifactDecisionLabels,
    int? TriggeringPullRequestId);
