/*
 * Declares git queries: one returns a VersionContext, two answer yes-or-no questions about a
 * commit id.
 */
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Application.Abstractions;

public interface IGitVersionRepository
{
    VersionContext GetVersionContext();

    bool IsCommitInHeadHistory(string commitId);

    bool IsAfterLastStableTag(string commitId);
}
