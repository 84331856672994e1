/*
 * Tests the domain rules in memory: where a pull request's bump comes from, the stricter
 * exactly-one-semver-label rule for merged pull requests, SemanticVersion parsing and bumping, and
 * the artifact and dependency channel decisions taken from labels or defaults.
 */
using CyroRio.DevOps.Versioning.Domain;
using CyroRio.DevOps.Versioning.Domain.ArtifactDecisions;
using CyroRio.DevOps.Versioning.Domain.Dependencies;
using CyroRio.DevOps.Versioning.Domain.PullRequests;
using CyroRio.DevOps.Versioning.Domain.Versions;

namespace CyroRio.DevOps.Versioning.Tests;

public sealed class PullRequestBumpPolicyTests
{
    private readonly PullRequestBumpPolicy policy = new(new SemverLabelPolicy());

    [Fact]
    public void BumpComesFromLabelThenDescriptionThenBranchThenTitleThenTheUnknownBumpPolicy()
    {
        // The semver:patch label wins over a major description and a breaking branch, and the
        // artifact label beside it is ignored.
        Assert.Equal((VersionBump.Patch, "label"), Decide("feat: x", "semver:major", "breaking/x", ["artifact:nuget", "semver:patch"]));
        // Without a label, semver:major in the description beats the feat/ branch.
        Assert.Equal((VersionBump.Major, "description"), Decide("fix: x", "Breaks it. semver:major", "feat/x"));
        // The feat/ branch gives minor before the fix: title is read.
        Assert.Equal((VersionBump.Minor, "branch"), Decide("fix: x", "", "feat/x"));
        // A chore/ branch decides None, and the feat: title is not consulted.
        Assert.Equal((VersionBump.None, "branch"), Decide("feat: x", "", "chore/x"));
        // A topic branch gives nothing, so the title decides: BREAKING CHANGE gives major and fix:
        // gives patch.
        Assert.Equal((VersionBump.Major, "title"), Decide("Drop v1 API (BREAKING CHANGE)", "", "topic"));
        Assert.Equal((VersionBump.Patch, "title"), Decide("fix: x", "", "topic"));
        // Nothing matched, so the policy's bump is used and the source names it.
        Assert.Equal((VersionBump.Minor, "default:minor"), Decide("Update", "", "topic", [], UnknownBumpPolicy.Minor));

        // With the default Fail policy the same pull request throws.
        var error = Assert.Throws<VersioningException>(() => Decide("Update", "", "topic"));
        Assert.Contains("Cannot infer SemVer bump for PR #5", error.Message);
    }

    [Fact]
    public void MergedPullRequestsNeedExactlyOneSemverLabel()
    {
        // The label matches whatever its case.
        var decision = policy.DecideFromRequiredLabel(PullRequest("Update", "", "topic"), ["artifact:nuget", "SEMVER:MINOR"]);
        Assert.Equal((VersionBump.Minor, "label"), (decision.Bump, decision.BumpSource));

        // The feat/ branch that would give minor under Decide does not help here.
        var unlabeled = Assert.Throws<VersioningException>(() => policy.DecideFromRequiredLabel(PullRequest("feat: x", "", "feat/x"), []));
        Assert.Equal("PR #5 does not have a semver:* label. Run the PR validation pipeline before main/release.", unlabeled.Message);

        // Decide also throws on two semver labels, listing both.
        var several = Assert.Throws<VersioningException>(() => Decide("Update", "", "topic", ["semver:minor", "semver:patch"]));
        Assert.Equal("PR #5 has multiple semver:* labels: semver:minor, semver:patch.", several.Message);
    }

    private (VersionBump, string) Decide(
        string title,
        string description,
        string branch,
        string[]? labels = null,
        UnknownBumpPolicy unknownPolicy = UnknownBumpPolicy.Fail)
    {
        var decision = policy.Decide(PullRequest(title, description, branch), labels ?? [], unknownPolicy);
        return (decision.Bump, decision.BumpSource);
    }

    /// <summary>
    /// Id 5 is the number in the error messages; the last merge commit is null.
    /// </summary>
    private static PullRequest PullRequest(string title, string description, string branch) =>
        new(5, "active", title, description, "refs/heads/" + branch, "refs/heads/main", null);
}

public sealed class SemanticVersionTests
{
    [Fact]
    public void ParseRejectsAnythingButThreeNumbers()
    {
        // Two parts are rejected, with the input in the message.
        Assert.Equal("Invalid semantic version: 1.2", Assert.Throws<VersioningException>(() => SemanticVersion.Parse("1.2")).Message);
        Assert.Throws<VersioningException>(() => SemanticVersion.Parse("1.2.x"));
    }

    [Fact]
    public void ApplyResetsTheLowerParts()
    {
        var version = SemanticVersion.Parse("1.2.3");
        // A major bump zeroes minor and patch, a minor bump zeroes patch, and None leaves the
        // version as it was.
        Assert.Equal("2.0.0", version.Apply(VersionBump.Major).ToString());
        Assert.Equal("1.3.0", version.Apply(VersionBump.Minor).ToString());
        Assert.Equal("1.2.4", version.Apply(VersionBump.Patch).ToString());
        Assert.Equal("1.2.3", version.Apply(VersionBump.None).ToString());
    }
}

public sealed class DecisionPolicyTests
{
    /// <summary>
    /// Uses the built-in label definitions, which include the four labels below.
    /// </summary>
    private readonly ArtifactDecisionPolicy artifacts = new(ArtifactDecisionPolicy.DefaultDefinitions);
    private readonly DependencyChannelPolicy dependencies = new();

    [Fact]
    public void EachArtifactLabelDecidesOverTheDefault()
    {
        // Every label beats the All default and matches in any case, and PublishArtifacts is true
        // when either artifact is published.
        foreach (var (label, nuget, docker, name) in new[]
        {
            ("artifact:publish", true, true, "publish-all"),
            ("Artifact:NuGet", true, false, "publish-nuget"),
            ("artifact:docker", false, true, "publish-docker"),
            ("artifact:none", false, false, "none")
        })
        {
            var decision = artifacts.FromLabels(4, ["semver:minor", label], ArtifactDefault.All);
            Assert.Equal((nuget || docker, nuget, docker, name, "pull-request-label", 4),
                (decision.PublishArtifacts, decision.PublishNuGet, decision.PublishDockerImage, decision.Decision, decision.Source, decision.TriggeringPullRequestId));
        }
    }

    [Fact]
    public void ArtifactDefaultsApplyWithoutLabelsAndExcludeDecidesAsNone()
    {
        // No artifact label, so the Docker default decides and the source is default.
        var docker = artifacts.FromLabels(4, ["semver:minor"], ArtifactDefault.Docker);
        Assert.Equal(("publish-docker", "default", false, true), (docker.Decision, docker.Source, docker.PublishNuGet, docker.PublishDockerImage));
        Assert.Equal("publish-all", artifacts.FromDefault(ArtifactDefault.All, "default").Decision);
        // Exclude is the same enum value as None, so the two decisions are equal records.
        Assert.Equal(artifacts.FromDefault(ArtifactDefault.None, "local"), artifacts.FromDefault(ArtifactDefault.Exclude, "local"));
        Assert.False(artifacts.FromDefault(ArtifactDefault.Exclude, "local").PublishArtifacts);
    }

    [Fact]
    public void TwoDifferentDecisionLabelsAreRejected()
    {
        // The same label twice in different case counts once; two different labels throw, and the
        // message lists docker before nuget although nuget came first.
        Assert.Equal("publish-nuget", artifacts.FromLabels(4, ["artifact:nuget", "ARTIFACT:NUGET"], ArtifactDefault.None).Decision);
        Assert.Contains("multiple artifact decision labels: artifact:docker, artifact:nuget",
            Assert.Throws<VersioningException>(() => artifacts.FromLabels(4, ["artifact:nuget", "artifact:docker"], ArtifactDefault.None)).Message);
        Assert.Contains("multiple dependency channel labels",
            Assert.Throws<VersioningException>(() => dependencies.FromLabels(4, ["dependency:stable", "dependency:ci"])).Message);
    }

    [Fact]
    public void DependencyLabelsChooseTheChannelAndStableIsTheDefault()
    {
        var ci = dependencies.FromLabels(4, ["Dependency:CI"]);
        Assert.Equal((true, "ci", "pull-request-label"), (ci.UseCiChannel, ci.Channel, ci.Source));
        var stable = dependencies.FromLabels(4, ["dependency:stable"]);
        Assert.Equal((false, "stable", "pull-request-label"), (stable.UseCiChannel, stable.Channel, stable.Source));
        // Without a dependency label the channel is stable, and the decision still carries PR 4.
        var fallback = dependencies.FromLabels(4, ["semver:minor"]);
        Assert.Equal((false, "stable", "default", 4), (fallback.UseCiChannel, fallback.Channel, fallback.Source, fallback.TriggeringPullRequestId));
    }
}
