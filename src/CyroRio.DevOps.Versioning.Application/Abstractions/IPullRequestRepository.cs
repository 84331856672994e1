/*
 * Declares asynchronous pull request access: listing completed ones for a target branch, fetching
 * one by id, and reading or adding its labels.
 */
using CyroRio.DevOps.Versioning.Domain.PullRequests;

namespace CyroRio.DevOps.Versioning.Application.Abstractions;

public interface IPullRequestRepository
{
    Task<IReadOnlyList<PullRequest>> GetCompletedAsync(string targetBranch, CancellationToken cancellationToken = default);

    Task<PullRequest> GetAsync(int pullRequestId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<string>> GetLabelsAsync(int pullRequestId, CancellationToken cancellationToken = default);

    Task AddLabelAsync(int pullRequestId, string label, CancellationToken cancellationToken = default);
}
