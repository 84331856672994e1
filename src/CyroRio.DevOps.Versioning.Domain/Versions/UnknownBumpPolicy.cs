/*
 * Bump used when none can be inferred; Fail throws instead.
 */
namespace CyroRio.DevOps.Versioning.Domain.Versions;

public enum UnknownBumpPolicy
{
    Fail,
    Major,
    Minor,
    Patch,
    None
}
