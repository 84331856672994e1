/*
 * Runs the git executable in a fixed working directory and captures its exit code, standard output
 * and standard error. Run returns the output and throws VersioningException on a nonzero exit,
 * with git's error text in the message. Succeeds reports only whether the exit code was zero.
 */
using System.Diagnostics;
using CyroRio.DevOps.Versioning.Domain;

namespace CyroRio.DevOps.Versioning.Infrastructure.Git;

internal sealed class GitProcess(string workingDirectory)
{
    public string Run(params string[] arguments)
    {
        var result = RunAllowFailure(arguments);
        if (result.ExitCode != 0)
        {
            throw new VersioningException($"git {string.Join(' ', arguments)} failed. {result.Error}");
        }

        return result.Output;
    }

    public bool Succeeds(params string[] arguments)
    {
        var result = RunAllowFailure(arguments);
        return result.ExitCode == 0;
    }

    private ProcessResult RunAllowFailure(params string[] arguments)
    {
        var start = new ProcessStartInfo
        {
            FileName = "git",
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        foreach (var argument in arguments)
        {
            // Each argument is passed separately through ArgumentList, so values containing spaces
            // or wildcards, such as a tag pattern, need no quoting.
            start.ArgumentList.Add(argument);
        }

        using var process = Process.Start(start) ?? throw new VersioningException("Could not start git process.");
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        // Waiting after both streams are read makes ExitCode available when the result is built.
        process.WaitForExit();

        return new ProcessResult(process.ExitCode, output, error);
    }

    private readonly record struct ProcessResult(int ExitCode, string Output, string Error);
}
