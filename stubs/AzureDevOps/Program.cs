// Stand-in for the Azure DevOps REST API, for runs and tests on a machine that cannot reach Azure DevOps.
// It serves only the four pull request calls that AzureDevOpsPullRequestRepository makes, from a JSON data
// file (--data) that holds the pull requests with their labels. An added label is written back to that file.
// It is not Azure DevOps: no authentication, no other routes, no other fields.
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var dataFile = builder.Configuration["data"] ?? throw new ArgumentException("Start with --data <file>.");
var app = builder.Build();

var json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { WriteIndented = true };
var pullRequests = JsonSerializer.Deserialize<List<PullRequestData>>(File.ReadAllText(dataFile), json) ?? [];
var gate = new object();

const string Repository = "{organization}/{project}/_apis/git/repositories/{repositoryId}";

app.MapGet(Repository + "/pullrequests", (HttpRequest request) =>
{
    var status = request.Query["searchCriteria.status"].ToString();
    var target = request.Query["searchCriteria.targetRefName"].ToString();
    var top = int.TryParse(request.Query["$top"], out var value) ? value : 100;
    lock (gate)
    {
        var found = pullRequests
            .Where(pr => status is "" or "all" || string.Equals(pr.Status, status, StringComparison.OrdinalIgnoreCase))
            .Where(pr => target == "" || string.Equals(pr.TargetRefName, target, StringComparison.OrdinalIgnoreCase))
            .Take(top)
            .Select(Resource)
            .ToArray();
        return Results.Ok(new { count = found.Length, value = found });
    }
});

app.MapGet(Repository + "/pullRequests/{id:int}", (int id) =>
{
    lock (gate)
    {
        return Find(id) is { } pullRequest ? Results.Ok(Resource(pullRequest)) : NotFound(id);
    }
});

app.MapGet(Repository + "/pullRequests/{id:int}/labels", (int id) =>
{
    lock (gate)
    {
        if (Find(id) is not { } pullRequest)
        {
            return NotFound(id);
        }

        var labels = pullRequest.Labels.Select(name => new LabelData(name)).ToArray();
        return Results.Ok(new { count = labels.Length, value = labels });
    }
});

app.MapPost(Repository + "/pullRequests/{id:int}/labels", async (int id, HttpRequest request) =>
{
    // The CLI sends the body chunked, so it is read as a stream.
    var label = (await JsonSerializer.DeserializeAsync<LabelData>(request.Body, json))!;
    lock (gate)
    {
        if (Find(id) is not { } pullRequest)
        {
            return NotFound(id);
        }

        if (!pullRequest.Labels.Contains(label.Name, StringComparer.OrdinalIgnoreCase))
        {
            pullRequest.Labels.Add(label.Name);
            File.WriteAllText(dataFile, JsonSerializer.Serialize(pullRequests, json));
        }

        return Results.Ok(label);
    }
});

app.Run();

PullRequestData? Find(int id) => pullRequests.FirstOrDefault(pr => pr.PullRequestId == id);

static IResult NotFound(int id) =>
    Results.NotFound(new { message = $"TF401180: The requested pull request {id} was not found." });

// The pull request as Azure DevOps returns it, without the labels, which have their own route.
static object Resource(PullRequestData pr) => new
{
    pr.PullRequestId,
    pr.Status,
    pr.Title,
    pr.Description,
    pr.SourceRefName,
    pr.TargetRefName,
    pr.LastMergeCommit
};

record CommitData(string CommitId);

record LabelData(string Name);

record PullRequestData(
    int PullRequestId,
    string Status,
    string Title,
    string Description,
    string SourceRefName,
    string TargetRefName,
    CommitData? LastMergeCommit)
{
    public List<string> Labels { get; init; } = [];
}
