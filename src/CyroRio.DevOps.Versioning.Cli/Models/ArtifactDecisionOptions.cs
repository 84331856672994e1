namespace CyroRio.DevOps.Versioning.Cli.Models;

/// <summary>
/// Input bag for the artifact publish decision.
/// </summary>
/// <param name="IncludeArtifactDecisions">
/// True when the build's domain carries a deployable artifact whose publishing is decided per release.
/// </param>
/// <param name="ArtifactDefault">
/// Versioning config <c>artifactDefault</c>. Drives the fallback when no decision label is found.
/// </param>
/// <param name="ArtifactTriggeringPrRequired">
/// Versioning config <c>artifactTriggeringPrRequired</c>. When true, label resolution requires a
/// triggering pull request.
/// </param>
public sealed record ArtifactDecisionOptions(
    bool IncludeArtifactDecisions,
    ArtifactDefault ArtifactDefault,
    bool ArtifactTriggeringPrRequired);
