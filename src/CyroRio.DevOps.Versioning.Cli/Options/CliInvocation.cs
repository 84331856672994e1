/*
 * Carries everything one run needs, parsed from the command line: the command, git and Azure
 * DevOps settings, output mode, optional props file and local cache settings.
 */
using CyroRio.DevOps.Versioning.Application.Commands;
using CyroRio.DevOps.Versioning.Infrastructure.Git;

namespace CyroRio.DevOps.Versioning.Cli.Options;

public sealed record CliInvocation(
    VersioningCommand Command,
    GitRepositorySettings Git,
    AzureDevOpsOptions AzureDevOps,
    OutputMode OutputMode,
    string? MsBuildPropsFile,
    LocalCacheOptions? LocalCache);

public sealed record LocalCacheOptions(string? File, bool Refresh);
