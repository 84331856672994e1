/*
 * Parses the pipelines or local verb, maps its options and runs them, returning the run's exit
 * code. Help and version requests exit with 0 and other parse errors with 1, after the parser has
 * written to stderr; a VersioningException prints only its message on stderr and exits with 1.
 */
using CommandLine;
using CyroRio.DevOps.Versioning.Cli.Execution;
using CyroRio.DevOps.Versioning.Cli.Options;
using CyroRio.DevOps.Versioning.Domain;

namespace CyroRio.DevOps.Versioning.Cli;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        using var parser = new Parser(settings =>
        {
            settings.CaseInsensitiveEnumValues = true;
            settings.HelpWriter = Console.Error;
        });
        try
        {
            return await parser.ParseArguments<PipelineCliOptions, LocalCliOptions>(args).MapResult(
                (PipelineCliOptions options) => CliApplication.RunAsync(CliOptionsMapper.Map(options)),
                (LocalCliOptions options) => CliApplication.RunAsync(CliOptionsMapper.Map(options)),
                errors => Task.FromResult(errors.IsHelp() || errors.IsVersion() ? 0 : 1));
        }
        catch (VersioningException exception)
        {
            Console.Error.WriteLine(exception.Message);
            return 1;
        }
    }
}
