// Stand-in for the bus web API (Clients, Positions, Stations, Buses): the rows are kept in memory and
// start from data.json. The first argument is the address to listen on.
using System.Text.Json.Nodes;

var db = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
var app = WebApplication.Create();

int Id(JsonNode? row, string table) => (int)row![table[..^1] + "Id"]!;

app.MapGet("/api/{table}", (string table) => db[table]);
app.MapPost("/api/{table}", (string table, JsonObject row) =>
{
    var rows = db[table]!.AsArray();
    row[table[..^1] + "Id"] = rows.Select(r => Id(r, table)).DefaultIfEmpty().Max() + 1;
    rows.Add(row);
    return row;
});
app.MapPut("/api/{table}/{id}", (string table, int id, JsonObject row) =>
{
    var rows = db[table]!.AsArray();
    var index = rows.ToList().FindIndex(r => Id(r, table) == id);
    if (index < 0) return Results.NotFound();
    rows[index] = row;
    return Results.NoContent();
});
app.Run(args.FirstOrDefault() ?? "http://127.0.0.1:5080");
