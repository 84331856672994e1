/*
 * Defines the local verb's options: a cache file, a switch to bypass that cache, and the
 * prerelease label, which defaults to dev.
 */
using CommandLine;

namespace CyroRio.DevOps.Versioning.Cli.Options;

[Verb("local", HelpText = "Generate development build metadata for a local or MSBuild invocation.")]
public sealed class LocalCliOptions : CliOptions
{
    /// <summary>
    /// Without a cache file, the cache is neither read nor written.
    /// </summary>
    [Option("cache-file", HelpText = "Local version cache file. A valid cache avoids Azure DevOps API calls.")]
    public string? CacheFile { get; set; }

    [Option("refresh-cache", Default = false, HelpText = "Ignore an existing local version cache and recalculate it.")]
    public bool RefreshCache { get; set; }

    [Option("prerelease-label", Default = "dev", HelpText = "Prerelease label used in the local version.")]
    public string PrereleaseLabel { get; set; } = "dev";
}
