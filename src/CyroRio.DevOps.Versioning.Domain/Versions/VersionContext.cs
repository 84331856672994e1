/*
 * Holds the last stable tag, its commit, the base version, the head commit and the branch name.
 */
namespace CyroRio.DevOps.Versioning.Domain.Versions;

public sealed record VersionContext(
    string LastStableTag,
    string LastStableTagCommit,
    SemanticVersion BaseVersion,
    string HeadCommit,
    string BranchName);
