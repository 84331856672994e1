/*
 * Drives the built CLI dll as a child process inside a TempRepo, pointed at a StandIn server, and
 * checks exit codes, stdout, stderr and the labels a run writes back into the server's data file.
 * xUnit builds a new instance for each test, so each gets its own repository and server, and
 * Dispose removes both.
 */
using System.Text.Json.Nodes;

namespace CyroRio.DevOps.Versioning.Tests;

/// <summary>
/// Each verb as a user runs it: the CLI's own entry against a git repository and the Azure DevOps stand-in.
/// The repository has PR #1 merged before the stable tag v1.2.0, then PRs #2 (minor) and #3 (patch).
/// </summary>
public sealed class CliJobTests : IDisposable
{
    private static readonly string CliDll = Path.Combine(AppContext.BaseDirectory, "CyroRio.DevOps.Versioning.Cli.dll");
    /// <summary>
    /// Every required connection option except the collection URI, which Run adds for the shared
    /// server and the error test leaves out or points elsewhere; the server never checks the token.
    /// </summary>
    private static readonly string[] Connection =
        ["--project", "demo", "--repository-id", "5d3f0b8e-3c1a-4b8e-9f49-1f2b7c3d4e5a", "--access-token", "token"];

    private readonly TempRepo repo = new();
    private readonly string searchMerge;
    private readonly string typoMerge;
    private readonly StandIn standIn;

    public CliJobTests()
    {
        var oldMerge = repo.Merge("fix/old");
        repo.Git("tag", "v1.2.0");
        searchMerge = repo.Merge("feat/search");
        typoMerge = repo.Merge("fix/typo");
        // PRs 7 and 8 are active with no merge commit; 8 has no labels, only semver:major in its
        // description.
        standIn = new StandIn(new JsonArray(
            StandIn.PullRequest(1, "completed", "fix/old", oldMerge, "", "semver:major"),
            StandIn.PullRequest(2, "completed", "feat/search", searchMerge, "", "semver:minor", "artifact:docker", "dependency:ci"),
            StandIn.PullRequest(3, "completed", "fix/typo", typoMerge, "", "semver:patch"),
            StandIn.PullRequest(7, "active", "fix/crash", null, "", "artifact:nuget"),
            StandIn.PullRequest(8, "active", "topic/rewrite", null, "Rewrites the API. semver:major")));
    }

    [Fact]
    public void PrRunTakesTheHigherBumpOfUnreleasedAndCurrentPullRequestsAndLabelsTheCurrentOne()
    {
        // PR 7 has no semver label, so its patch bump is inferred and written back as
        // semver:patch; the unreleased PRs 2 (minor) and 3 (patch) give minor, the higher, so
        // 1.2.0 becomes 1.3.0.
        var patch = Run("pipelines", "--mode", "pr", "--pull-request-id", "7", "--build-id", "15", "--include-artifact-decisions");
        Assert.Equal(0, patch.ExitCode);
        Assert.Contains("PackageVersion: 1.3.0-pr.7.15", Lines(patch.Output));
        Assert.Contains("VersionBump: minor", Lines(patch.Output));
        Assert.Contains("ArtifactDecision.Decision: publish-nuget", Lines(patch.Output));
        Assert.Equal(["artifact:nuget", "semver:patch"], standIn.Labels(7));

        // PR 8's description gives major, which beats the unreleased minor, so 1.2.0 becomes
        // 2.0.0.
        var major = Run("pipelines", "--mode", "pr", "--pull-request-id", "8", "--build-id", "16", "-o", "value");
        Assert.Equal("2.0.0-pr.8.16", major.Output.Trim());
        Assert.Equal(["semver:major"], standIn.Labels(8));
    }

    [Fact]
    public void MainRunTakesTheDecisionsFromThePullRequestOfTheSourceVersion()
    {
        // The source version is PR 2's merge commit, so the decisions come from its
        // artifact:docker and dependency:ci labels.
        var result = Run("pipelines", "--mode", "main", "--build-id", "21", "--source-version", searchMerge,
            "--include-artifact-decisions", "-o", "azure-pipelines");

        // Splits each setvariable command at the first ] into variable name and value.
        var variables = Lines(result.Output)
            .Where(line => line.StartsWith("##vso[task.setvariable variable="))
            .Select(line => line["##vso[task.setvariable variable=".Length..].Split(']', 2))
            .ToDictionary(parts => parts[0], parts => parts[1]);
        Assert.Equal("1.3.0-ci.21", variables["PackageVersion"]);
        Assert.Equal("1.3.0.21", variables["FileVersion"]);
        Assert.Equal("publish-docker", variables["ArtifactDecision.Decision"]);
        Assert.Equal("false", variables["ArtifactDecision.PublishNuGet"]);
        Assert.Equal("ci", variables["DependencyChannelDecision.Channel"]);
        Assert.Equal("2", variables["DependencyChannelDecision.TriggeringPullRequestId"]);
    }

    [Fact]
    public void ReleaseRunPrintsThePlainVersionAndPublishesAllByDefault()
    {
        var result = Run("pipelines", "--mode", "release", "--include-artifact-decisions", "-o", "json");

        var lines = Lines(result.Output).ToList();
        // Keeps the lines from the first line that is just { to the first line that is just };
        // nested braces are indented and so do not end the slice.
        var json = JsonNode.Parse(string.Join('\n', lines.Skip(lines.IndexOf("{")).Take(lines.IndexOf("}") - lines.IndexOf("{") + 1)))!;
        Assert.Equal("1.3.0", (string?)json["packageVersion"]);
        Assert.Equal("minor", (string?)json["versionBump"]);
        // PR 1 was merged before v1.2.0, so only 2 and 3 are included.
        Assert.Equal([2, 3], json["includedPullRequests"]!.AsArray().Select(pr => (int)pr!["pullRequestId"]!));
        Assert.Equal("publish-all", (string?)json["artifactDecision"]!["decision"]);
    }

    [Fact]
    public void LocalRunWritesPropsAndCacheAndAnswersFromTheCacheWithTheServerStopped()
    {
        var cache = Path.Combine(repo.Path, ".git", "version-cache.json");
        var props = Path.Combine(repo.Path, ".git", "version.props");
        var expected = "1.3.0-dev." + repo.Head[..12];

        var first = Run("local", "--cache-file", cache, "--write-msbuild-props", props, "-o", "value");
        Assert.Equal(expected, first.Output.Trim());
        Assert.Contains($"<Version>{expected}</Version>", File.ReadAllText(props));
        Assert.Contains("<CyroRioVersionBump>minor</CyroRioVersionBump>", File.ReadAllText(props));

        standIn.Dispose();
        // With the server stopped, the answer can only come from the cache file, still valid
        // because HEAD, tag and target branch are unchanged.
        var second = Run("local", "--cache-file", cache, "-o", "value");
        Assert.Equal(0, second.ExitCode);
        Assert.Equal(expected, second.Output.Trim());
    }

    [Fact]
    public void UserMistakesEndTheRunWithTheToolsMessage()
    {
        // Connection alone omits the collection URI.
        var missing = Cli(["pipelines", "--mode", "release", .. Connection]);
        Assert.NotEqual(0, missing.ExitCode);
        Assert.Equal("Missing required option --collection-uri.", missing.Error.Trim());

        // A separate server where PR 3 has no labels; a main run must fail rather than infer the
        // bump.
        using var unlabeled = new StandIn(new JsonArray(StandIn.PullRequest(3, "completed", "fix/typo", typoMerge)));
        var result = Cli(["pipelines", "--mode", "main", "--source-version", typoMerge, "--collection-uri", unlabeled.CollectionUri, .. Connection]);
        Assert.NotEqual(0, result.ExitCode);
        Assert.Equal("PR #3 does not have a semver:* label. Run the PR validation pipeline before main/release.", result.Error.Trim());
    }

    public void Dispose()
    {
        standIn.Dispose();
        repo.Dispose();
    }

    private (int ExitCode, string Output, string Error) Cli(string[] arguments) =>
        Processes.Run(repo.Path, "dotnet", [CliDll, .. arguments]);

    private (int ExitCode, string Output, string Error) Run(params string[] arguments) =>
        Cli([.. arguments, "--collection-uri", standIn.CollectionUri, .. Connection]);

    /// <summary>
    /// Trims the \r that Windows line endings leave.
    /// </summary>
    private static IEnumerable<string> Lines(string output) => output.Split('\n').Select(line => line.TrimEnd('\r'));
}
