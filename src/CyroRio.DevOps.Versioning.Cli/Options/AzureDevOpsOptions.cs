/*
 * Holds the Azure DevOps settings as the CLI gathered them and turns them into an
 * AzureDevOpsConnection only on demand. That conversion checks that all four strings are present
 * and that the repository id parses as a GUID.
 */
using CyroRio.DevOps.Versioning.Domain;
using CyroRio.DevOps.Versioning.Infrastructure.AzureDevOps;

namespace CyroRio.DevOps.Versioning.Cli.Options;

public sealed record AzureDevOpsOptions(
    string CollectionUri,
    string Project,
    string RepositoryId,
    string AccessToken,
    AccessTokenType AccessTokenType
)
{
    public AzureDevOpsConnection RequireConnection()
    {
        // Checks run in this order, so the first missing option is the one reported.
        Required(CollectionUri, "collection-uri");
        Required(Project, "project");
        Required(RepositoryId, "repository-id");
        Required(AccessToken, "access-token");

        // For example, a repository id of "abc" throws; a valid GUID string becomes the Guid
        // passed to the connection.
        return !Guid.TryParse(RepositoryId, out Guid repositoryId)
            ? throw new VersioningException("Invalid --repository-id: " + RepositoryId)
            : new AzureDevOpsConnection(
                CollectionUri,
                Project,
                repositoryId,
                AccessToken,
                AccessTokenType
            );
    }

    // Prevent accidental leakage of the access token through logs or exception messages.
    public override string ToString()
    {
        return $"CollectionUri={CollectionUri}, Project={Project}, RepositoryId={RepositoryId}, " +
            $"AccessToken=<redacted>, AccessTokenType={AccessTokenType}";
    }

    private static void Required(string value, string optionName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new VersioningException("Missing required option --" + optionName + ".");
        }
    }
}
