/*
 * Decides whether a build publishes NuGet packages, a Docker image, both or neither, based on a
 * pull request's artifact labels or on a configured default. The policy indexes its label
 * definitions case-insensitively. FromLabels drops blank and unknown labels, falls back to
 * FromDefault when nothing matches, and throws when more than one distinct definition matches.
 * Both paths build the result through Create, which derives the overall PublishArtifacts flag.
 */
using CyroRio.DevOps.Versioning.Domain.PullRequests;

namespace CyroRio.DevOps.Versioning.Domain.ArtifactDecisions;

public sealed record ArtifactDecision(
    bool PublishArtifacts,
    bool PublishNuGet,
    bool PublishDockerImage,
    string Decision,
    string Source,
    IReadOnlyList<string> Labels,
    int? TriggeringPullRequestId);

public sealed class ArtifactDecisionPolicy
{
    /// <summary>
    /// Each entry's decision name is one of the four names that FromDefault also produces, so both
    /// paths report the same decision strings.
    /// </summary>
    public static IReadOnlyList<ArtifactLabelDefinition> DefaultDefinitions { get; } =
    [
        new("artifact:publish", true, true, "publish-all"),
        new("artifact:nuget", true, false, "publish-nuget"),
        new("artifact:docker", false, true, "publish-docker"),
        new("artifact:none", false, false, "none")
    ];

    private readonly IReadOnlyDictionary<string, ArtifactLabelDefinition> _definitions;

    /// <summary>
    /// Keys compare case-insensitively, so two definitions whose labels differ only in case collide
    /// and make ToDictionary throw.
    /// </summary>
    public ArtifactDecisionPolicy(IEnumerable<ArtifactLabelDefinition> definitions) =>
        _definitions = definitions.ToDictionary(definition => definition.Label, StringComparer.OrdinalIgnoreCase);

    public ArtifactDecision FromLabels(
        int? triggeringPullRequestId,
        IReadOnlyList<string> labels,
        ArtifactDefault artifactDefault)
    {
        // Unknown labels become null through GetValueOrDefault and are filtered out. Duplicates
        // count once, so "artifact:nuget" plus "ARTIFACT:NUGET" is one match. Sorting keeps the
        // error listing independent of label order.
        var matches = labels
            .Where(label => !string.IsNullOrWhiteSpace(label))
            .Select(label => _definitions.GetValueOrDefault(label))
            .Where(definition => definition is not null)
            .Cast<ArtifactLabelDefinition>()
            .DistinctBy(definition => definition.Label, StringComparer.OrdinalIgnoreCase)
            .OrderBy(definition => definition.Label, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        if (matches.Length == 0)
        {
            return FromDefault(artifactDefault, "default", triggeringPullRequestId);
        }

        // Conflicting labels are rejected, not merged: "artifact:nuget" plus "artifact:docker"
        // throws rather than publishing both.
        if (matches.Length > 1)
        {
            throw new VersioningException(
                $"PR #{triggeringPullRequestId} has multiple artifact decision labels: {string.Join(", ", matches.Select(match => match.Label))}. Use at most one artifact:* decision label.");
        }

        var match = matches[0];
        // The reported label is the definition's own spelling, not the casing used on the pull
        // request.
        return Create(
            match.PublishNuGet,
            match.PublishDockerImage,
            match.Decision,
            "pull-request-label",
            [match.Label],
            triggeringPullRequestId);
    }

    /// <summary>
    /// The caller supplies the source. Labels are always empty here, and an undefined enum value
    /// throws.
    /// </summary>
    public ArtifactDecision FromDefault(ArtifactDefault artifactDefault, string source, int? triggeringPullRequestId = null) =>
        artifactDefault switch
        {
            ArtifactDefault.None => Create(
                false,
                false,
                "none",
                source,
                Array.Empty<string>(),
                triggeringPullRequestId),
            ArtifactDefault.NuGet => Create(
                true,
                false,
                "publish-nuget",
                source,
                Array.Empty<string>(),
                triggeringPullRequestId),
            ArtifactDefault.Docker => Create(
                false,
                true,
                "publish-docker",
                source,
                Array.Empty<string>(),
                triggeringPullRequestId),
            ArtifactDefault.All => Create(
                true,
                true,
                "publish-all",
                source,
                Array.Empty<string>(),
                triggeringPullRequestId),
            _ => throw new ArgumentOutOfRangeException(nameof(artifactDefault))
        };

    /// <summary>
    /// PublishArtifacts is true when either target publishes. For example, NuGet only gives (true,
    /// true, false), and none gives all false.
    /// </summary>
    private static ArtifactDecision Create(
        bool publishNuGet,
        bool publishDocker,
        string decision,
        string source,
        IReadOnlyList<string> labels,
        int? triggeringPullRequestId) => new(
            publishNuGet || publishDocker,
            publishNuGet,
            publishDocker,
            decision,
            source,
            labels,
            triggeringPullRequestId);
}
