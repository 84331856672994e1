/*
 * Stores computed build metadata as JSON on disk and reuses it only while the saved entry still
 * matches the schema version, head commit, branch, target branch and last stable tag. Write stamps
 * the entry with a UTC timestamp and serializes it. TryReadValid reads the file back and reports a
 * missing, unreadable, malformed or stale file as a plain miss rather than an error. Both use the
 * same serializer options, so enums round-trip as camel-case strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using CyroRio.DevOps.Versioning.Application.Results;
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Cli.Execution;

public static class LocalVersionCache
{
    /// <summary>
    /// Raising this value turns every existing cache file into a miss, because TryReadValid rejects
    /// any other schema number.
    /// </summary>
    private const int CurrentSchemaVersion = 2;
    internal static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
    };

    public static bool TryReadValid(
        string cacheFile,
        VersionContext context,
        string targetBranch,
        out BuildMetadata? result)
    {
        result = null;
        if (!File.Exists(cacheFile))
        {
            return false;
        }

        LocalVersionCacheEntry? entry;
        try
        {
            entry = JsonSerializer.Deserialize<LocalVersionCacheEntry>(File.ReadAllText(cacheFile), JsonOptions);
        }
        catch (Exception exception) when (exception is IOException or JsonException or UnauthorizedAccessException)
        {
            return false;
        }

        if (entry is null
            || entry.SchemaVersion != CurrentSchemaVersion
            || !IsValid(entry.Metadata)
            || !string.Equals(entry.HeadCommit, context.HeadCommit, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(entry.BranchName, context.BranchName, StringComparison.Ordinal)
            || !string.Equals(entry.TargetBranch, targetBranch, StringComparison.Ordinal)
            || !string.Equals(entry.LastStableTag, context.LastStableTag ?? "<none>", StringComparison.Ordinal))
        {
            return false;
        }

        result = entry.Metadata;
        return true;
    }

    public static void Write(string cacheFile, VersionContext context, string targetBranch, BuildMetadata result)
    {
        // Resolving the full path first means a bare file name yields the working directory
        // instead of an empty directory.
        var directory = Path.GetDirectoryName(Path.GetFullPath(cacheFile));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var entry = new LocalVersionCacheEntry(
            CurrentSchemaVersion,
            context.HeadCommit,
            context.BranchName,
            targetBranch,
            context.LastStableTag ?? "<none>",
            DateTimeOffset.UtcNow.ToString("O"),
            result);
        // Replaces any existing cache file in full.
        File.WriteAllText(cacheFile, JsonSerializer.Serialize(entry, JsonOptions));
    }

    /// <summary>
    /// A blank string field or a null pull request list marks the entry as damaged, so it is read
    /// as a miss.
    /// </summary>
    private static bool IsValid(BuildMetadata? metadata)
        => metadata is not null
            && !string.IsNullOrWhiteSpace(metadata.BaseVersion)
            && !string.IsNullOrWhiteSpace(metadata.ProductVersion)
            && !string.IsNullOrWhiteSpace(metadata.PackageVersion)
            && !string.IsNullOrWhiteSpace(metadata.BuildChannel)
            && !string.IsNullOrWhiteSpace(metadata.BuildId)
            && !string.IsNullOrWhiteSpace(metadata.CommitSha)
            && !string.IsNullOrWhiteSpace(metadata.ShortCommitSha)
            && !string.IsNullOrWhiteSpace(metadata.AssemblyVersion)
            && !string.IsNullOrWhiteSpace(metadata.FileVersion)
            && !string.IsNullOrWhiteSpace(metadata.InformationalVersion)
            && metadata.IncludedPullRequests is not null;

    /// <summary>
    /// GeneratedAt holds round-trip "O" text and is never checked on read.
    /// </summary>
    private sealed record LocalVersionCacheEntry(
        int SchemaVersion,
        string HeadCommit,
        string BranchName,
        string TargetBranch,
        string LastStableTag,
        string GeneratedAt,
        BuildMetadata Metadata);
}
