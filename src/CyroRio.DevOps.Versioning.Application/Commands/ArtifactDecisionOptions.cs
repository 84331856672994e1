/*
 * Bundles the include flag, default, and triggering pull request requirement for artifact
 * decisions.
 */
using CyroRio.DevOps.Versioning.Domain.ArtifactDecisions;

namespace CyroRio.DevOps.Versioning.Application.Commands;

public sealed record ArtifactDecisionOptions(
    bool Include,
    ArtifactDefault Default,
    bool TriggeringPullRequestRequired);
