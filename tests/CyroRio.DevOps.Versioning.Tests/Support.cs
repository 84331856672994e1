/*
 * Test helpers for running external programs. Processes starts one with captured output and a
 * controlled environment; TempRepo runs git in a temporary repository on main; StandIn launches
 * the stub Azure DevOps server dll on a loopback port and reads back the data file it rewrites.
 * TempRepo and StandIn delete what they create when disposed.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace CyroRio.DevOps.Versioning.Tests;

internal static class Processes
{
    public static (int ExitCode, string Output, string Error) Run(string directory, string file, params string[] arguments)
    {
        var start = new ProcessStartInfo(file)
        {
            WorkingDirectory = directory,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        foreach (var argument in arguments)
        {
            // ArgumentList passes each argument as one, so values with spaces need no quoting.
            start.ArgumentList.Add(argument);
        }

        // A run sees only what the test passes, never the pipeline variables of the machine.
        foreach (var name in start.Environment.Keys.Where(name => name.StartsWith("SYSTEM_") || name.StartsWith("BUILD_")).ToArray())
        {
            start.Environment.Remove(name);
        }

        // A fixed git identity lets commits succeed on machines without git configuration.
        foreach (var name in new[] { "GIT_AUTHOR", "GIT_COMMITTER" })
        {
            start.Environment[name + "_NAME"] = "test";
            start.Environment[name + "_EMAIL"] = "test@example.com";
        }

        using var process = Process.Start(start)!;
        // Reading stderr in the background while stdout is read to the end keeps a full pipe from
        // stalling the child.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error.Result);
    }
}

/// <summary>A throwaway git repository on main.</summary>
internal sealed class TempRepo : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("versioning-").FullName;

    public TempRepo()
    {
        // -b main names the branch main whatever git's default is, and the initial empty commit
        // gives HEAD a commit.
        Git("init", "-q", "-b", "main");
        Git("commit", "-q", "--allow-empty", "-m", "initial");
    }

    public string Head => Git("rev-parse", "HEAD").Trim();

    public string Git(params string[] arguments)
    {
        var (exitCode, output, error) = Processes.Run(Path, "git", arguments);
        // A failing git command throws with its stderr, so a broken setup stops the test at once.
        return exitCode == 0 ? output : throw new InvalidOperationException(error);
    }

    /// <summary>Merges a branch with one commit into main, as a completed pull request does.</summary>
    public string Merge(string branch)
    {
        Git("checkout", "-q", "-b", branch);
        Git("commit", "-q", "--allow-empty", "-m", branch);
        Git("checkout", "-q", "main");
        // --no-ff makes a merge commit even where a fast-forward is possible, and that commit is
        // returned as the pull request's merge commit.
        Git("merge", "-q", "--no-ff", branch, "-m", "Merged " + branch);
        return Head;
    }

    public void Dispose() => Directory.Delete(Path, true);
}

/// <summary>The Azure DevOps stand-in from stubs/, on a free loopback port, with a data file of its own.</summary>
internal sealed class StandIn : IDisposable
{
    private readonly Process process;

    public StandIn(JsonArray pullRequests)
    {
        DataFile = System.IO.Path.GetTempFileName();
        File.WriteAllText(DataFile, pullRequests.ToJsonString());
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        // Port 0 lets the OS pick a free port, which the loop below learns from the startup log.
        foreach (var argument in new[] { System.IO.Path.Combine(AppContext.BaseDirectory, "AzureDevOps.dll"), "--urls", "http://127.0.0.1:0", "--data", DataFile })
        {
            start.ArgumentList.Add(argument);
        }

        process = Process.Start(start)!;
        const string Listening = "Now listening on: ";
        string? line;
        // Reads stdout until the listening line; if stdout ends first, line is null and the
        // constructor throws.
        while ((line = process.StandardOutput.ReadLine()) is not null && !line.Contains(Listening))
        {
        }

        // The address plus /org/ fills the organization segment of the server's routes.
        CollectionUri = (line?[(line.IndexOf(Listening) + Listening.Length)..].Trim()
            ?? throw new InvalidOperationException("The Azure DevOps stand-in did not start.")) + "/org/";
    }

    public string DataFile { get; }

    public string CollectionUri { get; }

    public static JsonObject PullRequest(int id, string status, string branch, string? mergeCommit, string description = "", params string[] labels) => new()
    {
        ["pullRequestId"] = id,
        ["status"] = status,
        ["title"] = "PR " + id,
        ["description"] = description,
        ["sourceRefName"] = "refs/heads/" + branch,
        ["targetRefName"] = "refs/heads/main",
        ["lastMergeCommit"] = mergeCommit is null ? null : new JsonObject { ["commitId"] = mergeCommit },
        ["labels"] = new JsonArray(labels.Select(label => (JsonNode)label!).ToArray())
    };

    /// <summary>
    /// Reads the data file, which the server rewrites when a label is added.
    /// </summary>
    public IEnumerable<string> Labels(int pullRequestId) =>
        JsonNode.Parse(File.ReadAllText(DataFile))!.AsArray()
            .Single(pr => (int)pr!["pullRequestId"]! == pullRequestId)!["labels"]!.AsArray()
            .Select(label => (string)label!);

    public void Dispose()
    {
        // The check lets Dispose run twice, as when a test stops the server early; Kill(true) also
        // ends child processes.
        if (!process.HasExited)
        {
            process.Kill(true);
            process.WaitForExit();
        }

        File.Delete(DataFile);
    }
}
