/*
 * Tests three pieces without the CLI process: BuildMetadataFactory turning a next version and a
 * run kind into version strings, GitVersionRepository reading stable tags and history from a
 * TempRepo, and LocalVersionCache accepting a cached result only for the same context and target
 * branch. The factory helper also builds the metadata that the cache test stores.
 */
using CyroRio.DevOps.Versioning.Application.Commands;
using CyroRio.DevOps.Versioning.Application.Results;
using CyroRio.DevOps.Versioning.Application.Services;
using CyroRio.DevOps.Versioning.Cli.Execution;
using CyroRio.DevOps.Versioning.Domain;
using CyroRio.DevOps.Versioning.Domain.Versions;
using CyroRio.DevOps.Versioning.Infrastructure.Git;

namespace CyroRio.DevOps.Versioning.Tests;

public sealed class BuildMetadataFactoryTests
{
    /// <summary>
    /// Twenty characters long, so the tests show that versions use only its first twelve.
    /// </summary>
    private const string GitSha = "0123456789abcdef0123";

    [Fact]
    public void VersionsFollowTheRunKind()
    {
        // The run's own value abcdef, not GitSha, goes into the informational version, and build
        // id 15 is both the prerelease suffix and the fourth file-version part.
        var pr = Create(new PullRequestRun(7, "15", UnknownBumpPolicy.Fail, "abcdef"));
        Assert.Equal(("1.3.0-pr.7.15", "1.3.0.15", "1.3.0+channel.pr.pr.7.sha.abcdef.build.15", 7),
            (pr.PackageVersion, pr.FileVersion, pr.InformationalVersion, pr.PullRequestId));

        // A blank second value falls back to the repository sha, so CommitSha is GitSha and the
        // version carries its first twelve characters.
        var main = Create(new MainRun("21", " "));
        Assert.Equal(("1.3.0-ci.21", GitSha, "0123456789ab", "1.3.0+channel.ci.sha.0123456789ab.build.21"),
            (main.PackageVersion, main.CommitSha, main.ShortCommitSha, main.InformationalVersion));

        // The release build id appears in none of the versions, and their fourth part is 0.
        var release = Create(new ReleaseRun("20261211.3"));
        Assert.Equal(("1.3.0", "1.3.0.0", "1.3.0.0", "release", null), (release.PackageVersion, release.AssemblyVersion, release.FileVersion, release.BuildChannel, release.PullRequestId));

        Assert.Equal("1.3.0-dev.0123456789ab", Create(new LocalBuildRun("dev")).PackageVersion);
    }

    [Fact]
    public void PrereleaseLabelIsNormalized()
    {
        // The outer spaces and the '!' disappear, the slash and the inner space become hyphens,
        // and case is kept.
        Assert.Equal("1.3.0-feature-My-Label.0123456789ab", Create(new LocalBuildRun(" feature/My Label! ")).PackageVersion);
        // A label that normalizes to nothing falls back to dev.
        Assert.Equal("1.3.0-dev.0123456789ab", Create(new LocalBuildRun("//")).PackageVersion);
    }

    /// <summary>
    /// Inputs are fixed at base 1.2.0 bumped Minor to 1.3.0 from tag v1.2.0, so only the run and
    /// the sha vary.
    /// </summary>
    internal static BuildMetadata Create(VersioningRun run, string gitSha = GitSha) =>
        new BuildMetadataFactory().Create(
            SemanticVersion.Parse("1.2.0"), SemanticVersion.Parse("1.3.0"), VersionBump.Minor, "v1.2.0", [], null!, run, gitSha);
}

public sealed class GitVersionRepositoryTests
{
    [Fact]
    public void WithoutStableTagTheBaseIsZeroAndEveryMergeIsUnreleased()
    {
        using var repo = new TempRepo();
        // Neither tag matches the default pattern: v1.0 has one dot and release-2.0.0 lacks the v,
        // so there is no stable tag and HEAD counts as unreleased.
        repo.Git("tag", "v1.0");
        repo.Git("tag", "release-2.0.0");

        var git = Repository(repo);
        var context = git.GetVersionContext();
        Assert.Equal((null, new SemanticVersion(0, 0, 0), repo.Head, "main"),
            (context.LastStableTag, context.BaseVersion, context.HeadCommit, context.BranchName));
        Assert.True(git.IsAfterLastStableTag(repo.Head));
    }

    [Fact]
    public void TheHighestStableTagIsTheBaseAndMustCarryThePrefix()
    {
        using var repo = new TempRepo();
        // As text v1.9.0 sorts after v1.10.0, so a base of 1.10.0 shows the tags are compared as
        // versions.
        repo.Git("tag", "v1.10.0");
        repo.Git("tag", "v1.9.0");
        Assert.Equal(new SemanticVersion(1, 10, 0), Repository(repo).GetVersionContext().BaseVersion);

        // The pattern still finds the v tags, so the changed prefix does not match them and the
        // run fails.
        var error = Assert.Throws<VersioningException>(() => Repository(repo, "release-").GetVersionContext());
        Assert.Equal("Stable tag 'v1.10.0' does not start with configured tag prefix 'release-'.", error.Message);
    }

    [Fact]
    public void OnlyCommitsAfterTheStableTagAndInHeadHistoryCount()
    {
        using var repo = new TempRepo();
        var released = repo.Merge("fix/a");
        repo.Git("tag", "v1.0.0");
        var unreleased = repo.Merge("feat/b");
        repo.Git("checkout", "-q", "-b", "elsewhere");
        repo.Git("commit", "-q", "--allow-empty", "-m", "elsewhere");
        var elsewhere = repo.Head;
        repo.Git("checkout", "-q", "main");

        var git = Repository(repo);
        Assert.False(git.IsAfterLastStableTag(released));
        // The root commit lies before the tag as well.
        Assert.False(git.IsAfterLastStableTag(repo.Git("rev-list", "--max-parents=0", "HEAD").Trim()));
        Assert.True(git.IsAfterLastStableTag(unreleased));
        Assert.True(git.IsCommitInHeadHistory(unreleased));
        Assert.False(git.IsCommitInHeadHistory(elsewhere));
    }

    private static GitVersionRepository Repository(TempRepo repo, string prefix = "v") =>
        new(new GitRepositorySettings(repo.Path, prefix, "v[0-9]*.[0-9]*.[0-9]*"));
}

public sealed class LocalVersionCacheTests
{
    [Fact]
    public void ACacheFromAnotherHeadTagOrTargetBranchIsNotUsed()
    {
        var file = Path.GetTempFileName();
        try
        {
            var context = new VersionContext("v1.2.0", "tagsha", new SemanticVersion(1, 2, 0), "headsha", "main");
            var metadata = BuildMetadataFactoryTests.Create(new LocalBuildRun("dev"), "headsha");
            LocalVersionCache.Write(file, context, "refs/heads/main", metadata);

            Assert.True(LocalVersionCache.TryReadValid(file, context, "refs/heads/main", out var cached));
            Assert.Equal(metadata.PackageVersion, cached!.PackageVersion);
            // Each with expression changes one value, and a change of HEAD, of the last stable tag
            // or of the target branch alone invalidates the cache.
            Assert.False(LocalVersionCache.TryReadValid(file, context with { HeadCommit = "othersha" }, "refs/heads/main", out _));
            Assert.False(LocalVersionCache.TryReadValid(file, context with { LastStableTag = "v1.3.0" }, "refs/heads/main", out _));
            Assert.False(LocalVersionCache.TryReadValid(file, context, "refs/heads/develop", out _));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
