/*
 * Pairs a run kind with its target branch and artifact decision options.
 */
using CyroRio.DevOps.Versioning.Domain;

namespace CyroRio.DevOps.Versioning.Application.Commands;

public sealed record VersioningCommand(
    VersioningRun Run,
    string TargetBranch,
    ArtifactDecisionOptions ArtifactDecisions);
