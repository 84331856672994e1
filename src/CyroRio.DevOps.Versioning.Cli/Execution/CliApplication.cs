/*
 * Runs one CLI invocation and returns exit code 0 when it finishes without an exception. It first
 * reads the git version context and tries a local cache that matches that context and the target
 * branch; a hit writes the cached metadata straight away, with no service container and no Azure
 * DevOps connection. On a miss it builds a container that wires the git repository, the Azure
 * DevOps connection, the policies and the services, and resolves VersioningUseCase to compute
 * BuildMetadata. When a cache file is configured, the result is stored there before the outputs
 * are written.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CyroRio.DevOps.Versioning.Application;
using CyroRio.DevOps.Versioning.Application.Abstractions;
using CyroRio.DevOps.Versioning.Application.Results;
using CyroRio.DevOps.Versioning.Application.Services;
using CyroRio.DevOps.Versioning.Cli.Options;
using CyroRio.DevOps.Versioning.Cli.Presentation;
using CyroRio.DevOps.Versioning.Cli.Services;
using CyroRio.DevOps.Versioning.Domain.ArtifactDecisions;
using CyroRio.DevOps.Versioning.Domain.Dependencies;
using CyroRio.DevOps.Versioning.Domain.PullRequests;
using CyroRio.DevOps.Versioning.Domain.Versions;
using CyroRio.DevOps.Versioning.Infrastructure.AzureDevOps;
using CyroRio.DevOps.Versioning.Infrastructure.Git;

namespace CyroRio.DevOps.Versioning.Cli.Execution;

public static class CliApplication
{
    public static async Task<int> RunAsync(CliInvocation invocation, CancellationToken cancellationToken = default)
    {
        // The same repository instance feeds the cache check and, through the container, the use
        // case, so both see the same git state.
        var git = new GitVersionRepository(invocation.Git);
        var versionContext = git.GetVersionContext();
        if (TryReadLocalCache(invocation, versionContext, out var cachedResult))
        {
            WriteOutputs(invocation, cachedResult!);
            return 0;
        }

        // Disposing the provider at the end of the method also disposes the singletons it created.
        // The container is only built on a cache miss.
        await using ServiceProvider services = CreateServices(invocation, git);

        var result = await services
            .GetRequiredService<VersioningUseCase>()
            .ExecuteAsync(invocation.Command, cancellationToken);

        // Only the local verb supplies cache options, so pipeline runs never write a cache.
        if (invocation.LocalCache?.File is { } cacheFile)
        {
            LocalVersionCache.Write(cacheFile, versionContext, invocation.Command.TargetBranch, result);
        }

        WriteOutputs(invocation, result);
        return 0;
    }

    private static ServiceProvider CreateServices(CliInvocation invocation, IGitVersionRepository git)
    {
        // Missing or invalid connection settings throw here, before any service is registered.
        // Because this runs only on a cache miss, a valid cache lets a local build run without
        // Azure DevOps credentials.
        AzureDevOpsConnection connection = invocation.AzureDevOps.RequireConnection();

        return new ServiceCollection()
            .AddLogging(builder => builder
                .AddSimpleConsole(config =>
                {
                    config.SingleLine = true;
                    config.TimestampFormat = "HH:mm:ss ";
                })
                .SetMinimumLevel(invocation.OutputMode == OutputMode.Value ? LogLevel.Warning : LogLevel.Information))
            .AddSingleton(git)
            .AddSingleton(connection)
            .AddSingleton<IPullRequestRepository, AzureDevOpsPullRequestRepository>()
            .AddSingleton<SemverLabelPolicy>()
            .AddSingleton<PullRequestBumpPolicy>()
            .AddSingleton(new ArtifactDecisionPolicy(ArtifactDecisionPolicy.DefaultDefinitions))
            .AddSingleton<DependencyChannelPolicy>()
            .AddSingleton<UnreleasedPullRequestService>()
            .AddSingleton<CurrentPullRequestService>()
            .AddSingleton<BuildMetadataFactory>()
            .AddSingleton<VersionCalculationService>()
            .AddSingleton<ArtifactDecisionService>()
            .AddSingleton<DependencyChannelDecisionService>()
            .AddSingleton<VersioningUseCase>()
            .BuildServiceProvider();
    }

    /// <summary>
    /// Returns false when there are no cache options, when a refresh was requested, or when no file
    /// is given; in those cases result stays null.
    /// </summary>
    private static bool TryReadLocalCache(CliInvocation invocation, VersionContext versionContext, out BuildMetadata? result)
    {
        result = null;
        LocalCacheOptions? cache = invocation.LocalCache;
        return cache is not null
            && !cache.Refresh
            && cache.File is not null
            && LocalVersionCache.TryReadValid(cache.File, versionContext, invocation.Command.TargetBranch, out result);
    }

    private static void WriteOutputs(CliInvocation invocation, BuildMetadata result)
    {
        // A null, empty or whitespace path skips the props file.
        if (!string.IsNullOrWhiteSpace(invocation.MsBuildPropsFile))
        {
            MsBuildPropsWriter.Write(invocation.MsBuildPropsFile, result);
        }

        OutputWriter.Write(result, invocation.OutputMode);
    }
}
