using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyroRio.DevOps.Versioning.Cli.Models;

/// <summary>
/// Standard Azure DevOps list-response wrapper: <c>{count, value: [...]}</c>.
/// </summary>
/// <typeparam name="T">Element type of the <c>value</c> array.</typeparam>
/// <param name="Count">Number of items in <paramref name="Value"/>.</param>
/// <param name="Value">The list items.</param>
public sealed record AzureListResponse<T>(
    [property: JsonPropertyName("count")] int Count,
    [property: JsonPropertyName("value")] IReadOnlyList<T> Value);
