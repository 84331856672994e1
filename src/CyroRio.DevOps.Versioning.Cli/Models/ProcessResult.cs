/*
 * Exit code and captured standard output and error of one git run.
 */
namespace CyroRio.DevOps.Versioning.Cli.Models;

internal readonly record struct ProcessResult(int ExitCode, string Output, string Error);
