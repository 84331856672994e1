namespace CyroRio.DevOps.Versioning.Domain.Versions;

// Ordered from the smallest to the largest bump: callers take the higher one with >=.
public enum VersionBump
{
    /// <summary>
    /// None keeps the base version, so 1.2.3 stays 1.2.3.
    /// </summary>
    None,
    Patch,
    Minor,
    Major
}
