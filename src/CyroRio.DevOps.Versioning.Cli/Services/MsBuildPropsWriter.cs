/*
 * Builds MSBuild props XML from a BuildMetadata result, setting the standard version properties
 * plus CyroRio-prefixed ones, and overwrites the target file after creating its directory if
 * needed.
 */
using CyroRio.DevOps.Versioning.Application.Results;
using CyroRio.DevOps.Versioning.Cli.Models;
using System.Security;

namespace CyroRio.DevOps.Versioning.Cli.Services;

/// <summary>
/// Generates an MSBuild props file containing the calculated version properties.
/// </summary>
public static class MsBuildPropsWriter
{
    public static void Write(string path, BuildMetadata result)
    {
        string? directory = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // Each value is XML-escaped so characters such as & or < in a version or tag cannot break
        // the generated XML.
        string packageVersion = SecurityElement.Escape(result.PackageVersion);
        string baseVersion = SecurityElement.Escape(result.BaseVersion);
        string nextVersion = SecurityElement.Escape(result.NextVersion);
        string versionBump = SecurityElement.Escape(result.VersionBump.ToString().ToLowerInvariant());
        string lastStableTag = SecurityElement.Escape(result.LastStableTag);

        string content = $"""
            <Project>
              <PropertyGroup>
                <Version>{packageVersion}</Version>
                <PackageVersion>{packageVersion}</PackageVersion>
                <InformationalVersion>{packageVersion}</InformationalVersion>
                <AssemblyVersion>{nextVersion}.0</AssemblyVersion>
                <FileVersion>{nextVersion}.0</FileVersion>
                <CyroRioBaseVersion>{baseVersion}</CyroRioBaseVersion>
                <CyroRioNextVersion>{nextVersion}</CyroRioNextVersion>
                <CyroRioVersionBump>{versionBump}</CyroRioVersionBump>
                <CyroRioLastStableTag>{lastStableTag}</CyroRioLastStableTag>
              </PropertyGroup>
            </Project>
            """;

        File.WriteAllText(path, content);
    }
}
