/*
 * Reads and labels Azure DevOps Git pull requests over REST through one HttpClient. The
 * constructor sets its authorization and Accept headers once. Each query appends an endpoint to
 * the repository base URL and sends it through the shared generic GET helper, which turns failures
 * into VersioningException. The resulting DTOs are then mapped to domain PullRequest objects. The
 * instance owns the client, so disposing it ends all later calls.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

using CyroRio.DevOps.Versioning.Application.Abstractions;
using CyroRio.DevOps.Versioning.Domain;
using CyroRio.DevOps.Versioning.Domain.PullRequests;

namespace CyroRio.DevOps.Versioning.Infrastructure.AzureDevOps;

public sealed class AzureDevOpsPullRequestRepository
	: IPullRequestRepository, IDisposable
{
	/// <summary>
	/// Created and owned by this instance, so headers set at construction apply to every request it
	/// sends.
	/// </summary>
	private readonly HttpClient _client;
	/// <summary>
	/// Ends at the repository segment with no trailing slash, so each endpoint appends a path
	/// starting with '/'.
	/// </summary>
	private readonly string _baseUrl;

	public AzureDevOpsPullRequestRepository(AzureDevOpsConnection connection)
	{
		_baseUrl = BuildBaseUrl(
			connection.CollectionUri,
			connection.Project,
			connection.RepositoryId);

		_client = new HttpClient();
		_client.DefaultRequestHeaders.Authorization =
			CreateAuthorizationHeader(connection);
		_client.DefaultRequestHeaders.Accept.Add(
			new MediaTypeWithQualityHeaderValue("application/json"));
	}

	public async Task<IReadOnlyList<PullRequest>> GetCompletedAsync(
		string targetBranch,
		CancellationToken cancellationToken = default)
	{
		// The branch is URL-escaped so reserved characters survive as a query value. Up to 1000
		// results are requested in a single call, with no paging.
		var url =
			$"{_baseUrl}/pullrequests" +
			$"?searchCriteria.status=completed" +
			$"&searchCriteria.targetRefName={Uri.EscapeDataString(targetBranch)}" +
			$"&$top=1000" +
			$"&api-version=7.1";

		var response = await GetAsync<AzureListResponse<AzurePullRequestDto>>(
			url,
			cancellationToken);

		// A missing value list yields an empty array rather than null.
		return response.Value?
			.Select(Map)
			.ToArray() ?? [];
	}

	public async Task<PullRequest> GetAsync(
		int pullRequestId,
		CancellationToken cancellationToken = default)
	{
		var url =
			$"{_baseUrl}/pullRequests/{pullRequestId}" +
			$"?api-version=7.1";

		var pullRequest = await GetAsync<AzurePullRequestDto>(
			url,
			cancellationToken);

		return Map(pullRequest);
	}

	public async Task<IReadOnlyList<string>> GetLabelsAsync(
		int pullRequestId,
		CancellationToken cancellationToken = default)
	{
		// Label endpoints use a preview API version, unlike the pull request endpoints.
		var url =
			$"{_baseUrl}/pullRequests/{pullRequestId}/labels" +
			$"?api-version=7.1-preview.1";

		var response = await GetAsync<AzureListResponse<AzureLabelDto>>(
			url,
			cancellationToken);

		// Labels whose names are null or whitespace are dropped, and a missing list gives an empty
		// array.
		return response.Value?
			.Select(label => label.Name)
			.Where(name => !string.IsNullOrWhiteSpace(name))
			.ToArray() ?? [];
	}

	public async Task AddLabelAsync(
		int pullRequestId,
		string label,
		CancellationToken cancellationToken = default)
	{
		var url =
			$"{_baseUrl}/pullRequests/{pullRequestId}/labels" +
			$"?api-version=7.1-preview.1";

		var response = await _client
			.PostAsJsonAsync(url, new AzureLabelDto(label), AzureJson.Options, cancellationToken);

		using (response)
		{
			// The body is read before the status check so the failure message can include the
			// server's reply.
			var responseText = await response.Content.ReadAsStringAsync(cancellationToken);

			if (!response.IsSuccessStatusCode)
			{
				throw new VersioningException(
					$"Could not add label '{label}' to PR #{pullRequestId}. " +
					$"Status={(int)response.StatusCode}. Body={responseText}");
			}
		}
	}

	/// <summary>
	/// Shared by every read. It throws VersioningException with the status code and body on a
	/// non-success status, and also when the body deserializes to null, as the JSON literal null
	/// does.
	/// </summary>
	private async Task<T> GetAsync<T>(
		string url,
		CancellationToken cancellationToken)
	{
		var response = await _client.GetAsync(url, cancellationToken);

		using (response)
		{
			var responseText = await response.Content.ReadAsStringAsync(cancellationToken);

			if (!response.IsSuccessStatusCode)
			{
				throw new VersioningException(
					$"Azure DevOps API request failed. " +
					$"Status={(int)response.StatusCode}. Body={responseText}");
			}

			var result = JsonSerializer.Deserialize<T>(responseText, AzureJson.Options);

			if (result is null)
			{
				throw new VersioningException(
					$"Azure DevOps API returned empty or invalid JSON for {url}.");
			}

			return result;
		}
	}

	/// <summary>
	/// Null text fields become empty strings, and a missing last merge commit gives a null commit
	/// id.
	/// </summary>
	private static PullRequest Map(AzurePullRequestDto pullRequest)
	{
		return new PullRequest(
			pullRequest.PullRequestId,
			pullRequest.Status ?? string.Empty,
			pullRequest.Title ?? string.Empty,
			pullRequest.Description ?? string.Empty,
			pullRequest.SourceRefName ?? string.Empty,
			pullRequest.TargetRefName ?? string.Empty,
			pullRequest.LastMergeCommit?.CommitId);
	}

	private static string BuildBaseUrl(
		string collectionUri,
		string project,
		Guid repositoryId)
	{
		// A trailing slash is added only when absent, so "x" and "x/" both give "x/". The project
		// is escaped (a space becomes %20), and the Guid uses the hyphenated D format.
		var normalizedCollectionUri = collectionUri.EndsWith("/", StringComparison.Ordinal)
			? collectionUri
			: collectionUri + "/";

		return
			$"{normalizedCollectionUri}" +
			$"{Uri.EscapeDataString(project)}" +
			$"/_apis/git/repositories/{repositoryId:D}";
	}

	private static AuthenticationHeaderValue CreateAuthorizationHeader(
		AzureDevOpsConnection connection)
	{
		// A PAT is sent as Basic auth with an empty user name: ":" plus the token, as ASCII bytes,
		// Base64-encoded. Any other enum value throws.
		return connection.AccessTokenType switch
		{
			AccessTokenType.Bearer => new AuthenticationHeaderValue(
				"Bearer",
				connection.AccessToken),

			AccessTokenType.Pat => new AuthenticationHeaderValue(
				"Basic",
				Convert.ToBase64String(
					Encoding.ASCII.GetBytes(":" + connection.AccessToken))),

			_ => throw new ArgumentOutOfRangeException(nameof(connection.AccessTokenType))
		};
	}

	/// <summary>
	/// Disposes the owned HttpClient, after which this repository cannot send requests.
	/// </summary>
	public void Dispose()
	{
		_client.Dispose();
	}
}
