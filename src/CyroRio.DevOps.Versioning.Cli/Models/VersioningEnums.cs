/*
 * Option sets for the CLI; VersionBump members are declared from smallest to largest, so their
 * numeric values rise from None to Major.
 */
namespace CyroRio.DevOps.Versioning.Cli.Models;

public enum VersioningMode
{
    Pr,
    Main,
    Release,
    Local
}

public enum AccessTokenType
{
    Bearer,
    Pat
}

public enum OutputMode
{
    Text,
    Json,
    AzurePipelines
}

public enum VersionBump
{
    None,
    Patch,
    Minor,
    Major
}

public enum UnknownBumpPolicy
{
    Fail,
    Patch,
    None
}

public enum ArtifactDefault
{
    None,
    NuGet,
    Docker,
    All
}
