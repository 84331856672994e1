/*
 * Names the four output formats that the command line options can select.
 */
namespace CyroRio.DevOps.Versioning.Cli.Options;

public enum OutputMode
{
    Text,
    Json,
    AzurePipelines,
    Value
}
