/*
 * Reads versioning facts from a local git clone: the highest tag matching the stable pattern, the
 * version parsed from it, that tag's commit, and HEAD's commit and branch name. GetVersionContext
 * runs the git commands on its first call and returns the cached context after that.
 * IsAfterLastStableTag relies on that cached tag commit.
 */
using CyroRio.DevOps.Versioning.Application.Abstractions;
using CyroRio.DevOps.Versioning.Domain;
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Infrastructure.Git;

public sealed record GitRepositorySettings(
    string WorkingDirectory,
    string TagPrefix,
    string StableTagPattern);

public sealed class GitVersionRepository : IGitVersionRepository
{
    private readonly GitRepositorySettings _settings;
    private readonly GitProcess _git;
    private VersionContext? _context;

    public GitVersionRepository(GitRepositorySettings settings)
    {
        _settings = settings;
        _git = new GitProcess(settings.WorkingDirectory);
    }

    public VersionContext GetVersionContext()
    {
        if (_context is not null)
        {
            return _context;
        }

        var tagsOutput = _git.Run(
            "tag",
            "--list",
            _settings.StableTagPattern,
            "--sort=-v:refname");

        // Sorting by -v:refname puts the highest version first, so the first trimmed non-empty
        // line is the latest stable tag. With no matching tags, tag stays null and the base
        // version becomes 0.0.0.
        var tags = tagsOutput.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var tag = tags.FirstOrDefault();
        var baseVersion = tag is null
            ? SemanticVersion.Parse("0.0.0")
            : SemanticVersion.Parse(StripTagPrefix(tag, _settings.TagPrefix));
        
        var tagCommit = tag is null ? null : _git.Run("rev-list", "-n", "1", tag).Trim();

        _context = new VersionContext(
            tag,
            tagCommit,
            baseVersion,
            _git.Run("rev-parse", "HEAD").Trim(),
            _git.Run("rev-parse", "--abbrev-ref", "HEAD").Trim());

        return _context;
    }

    public bool IsCommitInHeadHistory(string commitId) =>
        _git.Succeeds("merge-base", "--is-ancestor", commitId, "HEAD");

    public bool IsAfterLastStableTag(string commitId)
    {
        var tagCommit = GetVersionContext().LastStableTagCommit;

        // With no stable tag, every commit counts as after it. The tag's own commit does not
        // count. Any other commit counts only when the tag commit is its ancestor.
        return tagCommit is null ||
            (!string.Equals(tagCommit, commitId, StringComparison.OrdinalIgnoreCase) &&
                _git.Succeeds("merge-base", "--is-ancestor", tagCommit, commitId));
    }

    private static string StripTagPrefix(string tag, string prefix)
    {
        if (string.IsNullOrEmpty(prefix))
        {
            return tag;
        }

        if (!tag.StartsWith(prefix, StringComparison.Ordinal))
        {
            throw new VersioningException($"Stable tag '{tag}' does not start with configured tag prefix '{prefix}'.");
        }

        // For prefix v, the tag v1.4.0 yields 1.4.0.
        return tag[prefix.Length..];
    }
}
