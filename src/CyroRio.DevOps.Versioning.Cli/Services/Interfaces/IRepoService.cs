/*
 * Asynchronous pull request operations, each with an optional cancellation token: listing
 * completed pull requests for a target branch, getting one by id (possibly null), finding those
 * linked to a commit, and reading or adding labels.
 */
using CyroRio.DevOps.Versioning.Cli.Models;

namespace CyroRio.DevOps.Versioning.Cli.Services.Interfaces;

public interface IRepoService
{
    Task<IReadOnlyList<AzurePullRequest>> GetCompletedPullRequestsAsync(
        string targetBranch,
        CancellationToken cancellationToken = default);

    Task<AzurePullRequest?> GetPullRequestAsync(
        int pullRequestId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<AzurePullRequest>> GetPullRequestsByCommitAsync(
        string commitId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<string>> GetPullRequestLabelsAsync(
        int pullRequestId,
        CancellationToken cancellationToken = default);

    Task AddPullRequestLabelAsync(
        int pullRequestId,
        string label,
        CancellationToken cancellationToken = default);
}
