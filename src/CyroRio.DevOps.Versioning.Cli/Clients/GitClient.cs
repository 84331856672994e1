/*
 * Runs the git command-line tool in a fixed working directory to read tags, resolve commits and
 * test ancestry. Queries that need output go through Git, which throws VersioningException on any
 * non-zero exit. Ancestry checks call GitAllowFailure directly because there the exit code itself
 * is the answer. Each call starts a separate git process.
 */
using System.Diagnostics;
using CyroRio.DevOps.Versioning.Cli.Models;
using CyroRio.DevOps.Versioning.Domain;

namespace CyroRio.DevOps.Versioning.Cli.Clients;

public sealed class GitClient
{
    private readonly string workingDirectory;

    public GitClient(string workingDirectory)
    {
        this.workingDirectory = workingDirectory;
    }

    public string? GetLastStableTag(string stableTagPattern)
    {
        // -v:refname sorts tags by version, highest first, so v1.10.0 comes before v1.9.0; if no
        // tag matches, the output is empty and the result is null.
        var output = Git("tag", "--list", stableTagPattern, "--sort=-v:refname");

        return output
            .Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .FirstOrDefault();
    }

    public string GetCommitForRef(string gitRef)
    {
        // rev-list -n 1 turns a ref, including an annotated tag, into the hash of the commit it
        // points to.
        return Git("rev-list", "-n", "1", gitRef).Trim();
    }

    public string GetHeadCommit()
    {
        return Git("rev-parse", "HEAD").Trim();
    }

    public bool IsAncestor(string ancestorCommit, string descendantCommit)
    {
        // merge-base --is-ancestor exits 0 only when the first commit is an ancestor; any other
        // exit code, including an error for an unknown commit, gives false instead of throwing.
        var result = GitAllowFailure("merge-base", "--is-ancestor", ancestorCommit, descendantCommit);
        return result.ExitCode == 0;
    }

    public bool IsCommitInHeadHistory(string commit)
    {
        var result = GitAllowFailure("merge-base", "--is-ancestor", commit, "HEAD");
        return result.ExitCode == 0;
    }

    private string Git(params string[] args)
    {
        var result = GitAllowFailure(args);
        if (result.ExitCode != 0)
        {
            throw new VersioningException($"git {string.Join(' ', args)} failed. {result.Error}");
        }

        return result.Output;
    }

    private ProcessResult GitAllowFailure(params string[] args)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = "git",
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };

        foreach (var arg in args)
        {
            // ArgumentList passes each argument to git as it is, with no shell in between, so a
            // tag pattern such as v* is never expanded.
            startInfo.ArgumentList.Add(arg);
        }

        using var process = Process.Start(startInfo) ?? throw new VersioningException("Could not start git process.");
        // Both streams are read to the end before WaitForExit, so ExitCode is only read once git
        // has finished.
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();

        return new ProcessResult(process.ExitCode, output, error);
    }
}
