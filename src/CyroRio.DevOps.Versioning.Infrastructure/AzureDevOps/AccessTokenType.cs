/*
 * Names the two ways an access token is sent in the Authorization header.
 */
namespace CyroRio.DevOps.Versioning.Infrastructure.AzureDevOps;

public enum AccessTokenType
{
	Bearer,
	Pat
}
