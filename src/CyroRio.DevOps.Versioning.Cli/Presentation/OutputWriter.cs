/*
 * Prints a BuildMetadata on stdout as JSON, as the bare package version, as Azure Pipelines
 * setvariable commands or as name: value lines. The last two share one flattening step that reads
 * public scalar properties by reflection, first of the metadata itself and then of its two
 * decisions with a dotted prefix.
 */
using System.Text.Json;
using CyroRio.DevOps.Versioning.Application.Results;
using CyroRio.DevOps.Versioning.Cli.Execution;
using CyroRio.DevOps.Versioning.Cli.Options;

namespace CyroRio.DevOps.Versioning.Cli.Presentation;

/// <summary>
/// Prints build metadata on stdout in the requested output mode.
/// </summary>
public static class OutputWriter
{
    public static void Write(BuildMetadata metadata, OutputMode mode)
    {
        switch (mode)
        {
            case OutputMode.Json:
                // The tests read camelCase keys such as packageVersion from this output.
                Console.WriteLine(JsonSerializer.Serialize(metadata, LocalVersionCache.JsonOptions));
                break;
            case OutputMode.Value:
                Console.WriteLine(metadata.PackageVersion);
                break;
            case OutputMode.AzurePipelines:
                foreach (var (name, value) in Values(metadata))
                {
                    // Sets one pipeline variable per line, for example
                    // ArtifactDecision.PublishNuGet to false.
                    Console.WriteLine($"##vso[task.setvariable variable={name}]{value}");
                }

                break;
            default:
                foreach (var (name, value) in Values(metadata))
                {
                    Console.WriteLine($"{name}: {value}");
                }

                break;
        }
    }

    // Scalar values of the metadata by property name, then those of each decision as Decision.Property.
    private static IEnumerable<(string Name, string Value)> Values(BuildMetadata metadata) =>
        ScalarValues(metadata, string.Empty)
            .Concat(ScalarValues(metadata.ArtifactDecision, nameof(BuildMetadata.ArtifactDecision) + "."))
            .Concat(ScalarValues(metadata.DependencyChannelDecision, nameof(BuildMetadata.DependencyChannelDecision) + "."));

    /// <summary>
    /// A null decision adds no lines, and properties that are not scalar, such as the list of
    /// included pull requests, are left out.
    /// </summary>
    private static IEnumerable<(string Name, string Value)> ScalarValues(object? owner, string prefix) =>
        owner is null
            ? []
            : owner.GetType().GetProperties()
                .Where(property => IsScalar(property.PropertyType))
                .Select(property => (prefix + property.Name, Format(property.GetValue(owner))));

    private static bool IsScalar(Type type)
    {
        // Unwrapping Nullable lets an int? such as PullRequestId count as scalar; a list counts
        // only if its declared type is exactly IReadOnlyList<string>.
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(IReadOnlyList<string>);
    }

    /// <summary>
    /// Lowercasing turns True into true and Minor into minor, so bools and enums print as the tests
    /// expect; numbers are unchanged.
    /// </summary>
    private static string Format(object? value) => value switch
    {
        null => string.Empty,
        string text => text,
        IEnumerable<string> values => string.Join(",", values),
        _ => value.ToString()!.ToLowerInvariant()
    };
}
