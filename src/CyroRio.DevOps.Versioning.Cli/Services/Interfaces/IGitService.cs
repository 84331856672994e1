/*
 * Git queries: the version context, and where a merge commit lies relative to HEAD and the last
 * stable tag.
 */
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Cli.Services.Interfaces;

public interface IGitService
{
    VersionContext GetVersionContext();

    bool IsCommitInHeadHistory(string mergeCommitId);

    bool IsAfterLastStableTag(string mergeCommitId);
}
