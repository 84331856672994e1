/*
 * Holds what is needed to reach one Azure DevOps repository. Its text form lists every field
 * except the access token, which it prints as redacted.
 */
namespace CyroRio.DevOps.Versioning.Infrastructure.AzureDevOps;

public sealed record AzureDevOpsConnection(
    string CollectionUri,
    string Project,
    Guid RepositoryId,
    string AccessToken,
    AccessTokenType AccessTokenType)
{
    /// <inheritdoc />
    public override string ToString()
    {
        return $"CollectionUri={CollectionUri}, Project={Project}, RepositoryId={RepositoryId:D}, " +
               $"AccessToken=<redacted>, AccessTokenType={AccessTokenType}";
    }
}
