/*
 * Settles the version bump for the pull request being built and makes sure that pull request
 * carries a matching semver label. It loads the pull request and its labels through the session
 * and asks the bump policy for a decision. If the decision came from anything other than a label,
 * it writes the label for the chosen bump back to the pull request. It then returns a copy of the
 * decision that includes the new label.
 */
using Microsoft.Extensions.Logging;
using CyroRio.DevOps.Versioning.Application.Commands;
using CyroRio.DevOps.Versioning.Domain.PullRequests;

namespace CyroRio.DevOps.Versioning.Application.Services;

public sealed class CurrentPullRequestService
{
    private readonly PullRequestBumpPolicy bumpPolicy;
    private readonly SemverLabelPolicy semverLabels;
    private readonly ILogger<CurrentPullRequestService> logger;

    public CurrentPullRequestService(
        PullRequestBumpPolicy bumpPolicy,
        SemverLabelPolicy semverLabels,
        ILogger<CurrentPullRequestService> logger)
    {
        this.bumpPolicy = bumpPolicy;
        this.semverLabels = semverLabels;
        this.logger = logger;
    }

    public async Task<PullRequestDecision> EvaluateAsync(
        PullRequestRun run,
        PullRequestQuerySession query,
        CancellationToken cancellationToken)
    {
        var pullRequest = await query.GetAsync(run.PullRequestId, cancellationToken);
        var labels = await query.GetLabelsAsync(pullRequest.Id, cancellationToken);
        var decision = bumpPolicy.Decide(pullRequest, labels, run.UnknownBumpPolicy);
        // Only the exact source "label" skips the write. Every other source leads to an
        // AddLabelAsync call.
        if (decision.BumpSource == "label")
        {
            return decision;
        }
        var label = semverLabels.GetLabel(decision.Bump);
        await query.AddLabelAsync(pullRequest.Id, label, cancellationToken);
        logger.LogInformation("Added {Label} to PR #{PullRequestId}", label, pullRequest.Id);
        // Append plus case-insensitive Distinct keeps a single copy when the label was already
        // present in other casing. The source is extended, so "X" becomes "X+label".
        return decision with
        {
            Labels = labels.Append(label).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
            BumpSource = decision.BumpSource + "+label"
        };
    }
}
