/*
 * One artifact label, the artifacts it publishes and its decision name.
 */
namespace CyroRio.DevOps.Versioning.Domain.ArtifactDecisions;

public sealed record ArtifactLabelDefinition(
    string Label,
    bool PublishNuGet,
    bool PublishDockerImage,
    string Decision);
