/*
 * Shared serializer options: web defaults plus case-insensitive property name matching.
 */
using System.Text.Json;

namespace CyroRio.DevOps.Versioning.Infrastructure.AzureDevOps;

internal static class AzureJson
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true
    };
}
