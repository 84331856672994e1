namespace CyroRio.DevOps.Versioning.Domain.ArtifactDecisions;

/// <summary>
/// How artifacts publish when no artifact:* label decides. Exclude aliases None.
/// </summary>
public enum ArtifactDefault
{
    None,
    NuGet,
    Docker,
    All,
    // PR and local runs publish nothing; decided exactly as None.
    Exclude = None
}
