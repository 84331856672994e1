/*
 * Declares the options both verbs accept, bound by CommandLineParser from the Option attributes.
 * Where no Default is given, the property stays null after parsing, and for the connection values
 * the help text names the pipeline variable used instead.
 */
using CommandLine;
using CyroRio.DevOps.Versioning.Infrastructure.AzureDevOps;

namespace CyroRio.DevOps.Versioning.Cli.Options;

/// <summary>
/// Options shared by the pipelines and local verbs.
/// </summary>
public abstract class CliOptions
{
    [Option("working-directory", HelpText = "Git working directory. Default: the current directory.")]
    public string? WorkingDirectory { get; set; }

    /// <summary>
    /// The Default attribute applies when parsing; the initializer keeps the same value when an
    /// instance is built in code.
    /// </summary>
    [Option("tag-prefix", Default = "v", HelpText = "Prefix of the stable tags, stripped before the version is parsed.")]
    public string TagPrefix { get; set; } = "v";

    /// <summary>
    /// A git glob, not a regex; its leading v has to agree with tag-prefix, because a tag found
    /// here without that prefix makes the run fail.
    /// </summary>
    [Option("stable-tag-pattern", Default = "v[0-9]*.[0-9]*.[0-9]*", HelpText = "git tag --list pattern of the stable tags.")]
    public string StableTagPattern { get; set; } = "v[0-9]*.[0-9]*.[0-9]*";

    [Option("target-branch", Default = "refs/heads/main", HelpText = "Full ref of the target branch of the pull requests.")]
    public string TargetBranch { get; set; } = "refs/heads/main";

    [Option("collection-uri", HelpText = "Azure DevOps collection URI. Default: SYSTEM_COLLECTIONURI.")]
    public string? CollectionUri { get; set; }

    [Option("project", HelpText = "Azure DevOps project. Default: SYSTEM_TEAMPROJECT.")]
    public string? Project { get; set; }

    [Option("repository-id", HelpText = "Azure DevOps repository ID. Default: BUILD_REPOSITORY_ID.")]
    public string? RepositoryId { get; set; }

    [Option("access-token", HelpText = "Azure DevOps access token. Default: SYSTEM_ACCESSTOKEN.")]
    public string? AccessToken { get; set; }

    [Option("access-token-type", Default = AccessTokenType.Bearer, HelpText = "Access token type: bearer, pat.")]
    public AccessTokenType AccessTokenType { get; set; }

    /// <summary>
    /// Kept as text and turned into an OutputMode; text is the form OutputWriter prints when no
    /// other mode matches.
    /// </summary>
    [Option('o', "output", Default = "text", HelpText = "Output: text, json, azure-pipelines, value.")]
    public string Output { get; set; } = "text";

    [Option("write-msbuild-props", HelpText = "Also write the versions to this MSBuild props file.")]
    public string? WriteMsBuildProps { get; set; }
}
