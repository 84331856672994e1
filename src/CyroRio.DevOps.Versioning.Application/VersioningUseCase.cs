/*
 * Runs one versioning pass. It creates a single PullRequestQuerySession for the target branch and
 * passes it in turn to version calculation, artifact decision and dependency channel decision. The
 * base metadata comes from the calculation, and each later decision is attached through a `with`
 * copy, so earlier fields stay unchanged. An exception from any step, such as VersioningException
 * when a required triggering pull request is missing, escapes ExecuteAsync and no metadata is
 * returned.
 */
using CyroRio.DevOps.Versioning.Application.Abstractions;
using CyroRio.DevOps.Versioning.Application.Commands;
using CyroRio.DevOps.Versioning.Application.Results;
using CyroRio.DevOps.Versioning.Application.Services;

namespace CyroRio.DevOps.Versioning.Application;

public sealed class VersioningUseCase
{
    private readonly IPullRequestRepository pullRequestRepository;
    private readonly VersionCalculationService versionCalculationService;
    private readonly ArtifactDecisionService artifactDecisionService;
    private readonly DependencyChannelDecisionService dependencyChannelDecisionService;

    public VersioningUseCase(
        IPullRequestRepository pullRequestRepository,
        VersionCalculationService versionCalculationService,
        ArtifactDecisionService artifactDecisionService,
        DependencyChannelDecisionService dependencyChannelDecisionService)
    {
        this.pullRequestRepository = pullRequestRepository;
        this.versionCalculationService = versionCalculationService;
        this.artifactDecisionService = artifactDecisionService;
        this.dependencyChannelDecisionService = dependencyChannelDecisionService;
    }

    public async Task<BuildMetadata> ExecuteAsync(VersioningCommand command, CancellationToken cancellationToken = default)
    {
        // One session per execution, shared by all three services below.
        var query = new PullRequestQuerySession(pullRequestRepository, command.TargetBranch);
        var metadata = await versionCalculationService.CalculateAsync(command.Run, query, cancellationToken);
        // When Include is false, the artifact service is never called and ArtifactDecision keeps
        // whatever CalculateAsync put there.
        if (command.ArtifactDecisions.Include)
        {
            metadata = metadata with
            {
                ArtifactDecision = await artifactDecisionService.DecideAsync(
                    command.Run,
                    command.ArtifactDecisions,
                    query,
                    cancellationToken)
            };
        }

        // Consulted on every run, independent of the artifact Include flag. It returns null for
        // release and local runs, which leaves the field untouched.
        var dependencyDecision = await dependencyChannelDecisionService.DecideAsync(command.Run, query, cancellationToken);
        if (dependencyDecision is not null)
        {
            metadata = metadata with { DependencyChannelDecision = dependencyDecision };
        }

        return metadata;
    }
}
