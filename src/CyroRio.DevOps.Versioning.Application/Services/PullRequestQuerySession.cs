using CyroRio.DevOps.Versioning.Application.Abstractions;
using CyroRio.DevOps.Versioning.Domain.PullRequests;

namespace CyroRio.DevOps.Versioning.Application.Services;

/// <summary>
/// Caches pull request queries used by version calculation.
/// </summary>
public sealed class PullRequestQuerySession
{
    private readonly IPullRequestRepository _repository;
    private readonly string _targetBranch;
    private readonly Dictionary<int, IReadOnlyList<string>> _labels;
    /// <summary>
    /// Null until the first GetCompletedAsync call. After that the same list serves the rest of the
    /// session, so pull requests completed later are not seen.
    /// </summary>
    private IReadOnlyList<PullRequest>? _completed;

    /// <summary>
    /// Initializes a new instance of the <see cref="PullRequestQuerySession"/> type.
    /// </summary>
    public PullRequestQuerySession(IPullRequestRepository repository, string targetBranch)
    {
        _repository = repository;
        _targetBranch = targetBranch;
        _labels = [];
    }

    /// <summary>Returns completed pull requests for the target branch and caches them.</summary>
    public async Task<IReadOnlyList<PullRequest>> GetCompletedAsync(CancellationToken cancellationToken)
        => _completed ??= await _repository.GetCompletedAsync(_targetBranch, cancellationToken);

    /// <summary>Gets one pull request.</summary>
    public Task<PullRequest> GetAsync(int pullRequestId, CancellationToken cancellationToken)
        => _repository.GetAsync(pullRequestId, cancellationToken);

    /// <summary>Returns labels with a per-pull-request cache.</summary>
    public async Task<IReadOnlyList<string>> GetLabelsAsync(int pullRequestId, CancellationToken cancellationToken)
    {
        // A cached entry is returned without a repository call, including any labels added through
        // AddLabelAsync.
        if (_labels.TryGetValue(pullRequestId, out var cached)) return cached;
        var labels = await _repository.GetLabelsAsync(pullRequestId, cancellationToken);
        _labels[pullRequestId] = labels;
        return labels;
    }

    /// <summary>Adds a label and updates the local cache.</summary>
    public async Task AddLabelAsync(int pullRequestId, string label, CancellationToken cancellationToken)
    {
        // The repository write comes first. If it throws, the cache is left unchanged.
        await _repository.AddLabelAsync(pullRequestId, label, cancellationToken);
        // Loads the existing labels if they are not cached, so the new entry holds old and new
        // labels together.
        var labels = await GetLabelsAsync(pullRequestId, cancellationToken);
        // Case-insensitive Distinct. With cached ["minor"], adding "Minor" keeps ["minor"].
        _labels[pullRequestId] = labels.Append(label).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>Locates a completed pull request through its merge commit.</summary>
    public async Task<PullRequest?> FindCompletedByMergeCommitAsync(string mergeCommitId, CancellationToken cancellationToken)
        => (await GetCompletedAsync(cancellationToken))
        .FirstOrDefault(pullRequest => string.Equals(pullRequest.MergeCommitId, mergeCommitId, StringComparison.OrdinalIgnoreCase));
}
