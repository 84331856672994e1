/*
 * Reads and writes a JSON cache file of build metadata so a local run can reuse an earlier result.
 * An entry is valid only when its head commit, branch, target branch and last stable tag all match
 * the current context and options. A missing file, unreadable or unparsable JSON, or any mismatch
 * counts as a miss. Write stores exactly these keys, so a result is read back only for the same
 * state it was written for.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using CyroRio.DevOps.Versioning.Application.Results;
using CyroRio.DevOps.Versioning.Cli.Models;
using CyroRio.DevOps.Versioning.Cli.Options;
using CyroRio.DevOps.Versioning.Cli.Services.Interfaces;
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Cli.Services;

public static class LocalVersionCache
{
    /// <summary>
    /// Web defaults give camelCase property names, and enums are stored as camelCase strings
    /// instead of numbers.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
    };

    public static bool TryReadValid(
        string cacheFile,
        VersionContext context,
        CliOptions options,
        out BuildMetadata? result)
    {
        result = null;
        if (!File.Exists(cacheFile))
        {
            return false;
        }

        LocalVersionCacheEntry? entry;
        // Read and parse failures are treated as a cache miss; other exception types still
        // propagate.
        try
        {
            entry = JsonSerializer.Deserialize<LocalVersionCacheEntry>(File.ReadAllText(cacheFile), JsonOptions);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return false;
        }

        if (entry is null ||
            !string.Equals(entry.HeadCommit, context.HeadCommit, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(entry.BranchName, context.BranchName, StringComparison.Ordinal) ||
            !string.Equals(entry.TargetBranch, options.TargetBranch, StringComparison.Ordinal) ||
            !string.Equals(entry.LastStableTag, context.LastStableTag ?? "<none>", StringComparison.Ordinal))
        {
            return false;
        }

        result = entry.Result;
        return true;
    }

    public static void Write(
        string cacheFile,
        VersionContext context,
        CliOptions options,
        BuildMetadata result)
    {
        string? directory = Path.GetDirectoryName(Path.GetFullPath(cacheFile));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var entry = new LocalVersionCacheEntry(
            context.HeadCommit,
            context.BranchName,
            options.TargetBranch,
            context.LastStableTag ?? "<none>",
            result.PackageVersion,
            DateTimeOffset.UtcNow.ToString("O"),
            result);

        File.WriteAllText(cacheFile, JsonSerializer.Serialize(entry, JsonOptions));
    }
}
