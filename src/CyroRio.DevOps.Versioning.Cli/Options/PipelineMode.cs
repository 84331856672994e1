/*
 * Names the three pipeline modes that the command line options can select.
 */
namespace CyroRio.DevOps.Versioning.Cli.Options;

public enum PipelineMode
{
    Pr,
    Main,
    Release
}
