// Stand-in for the TLAPI service that TL-connect Edit calls: the search (POST .../search/?token=KEY&exact=&fromidx=&size=,
// Elasticsearch-style answer when the path holds "phrase") over documents.json beside it, and the admin call that changes the key.
// Usage: Tlapi <port> <apikey>
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var apiKey = args[1];
var docs = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "documents.json"))).AsArray();
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
Console.WriteLine($"TLAPI stand-in listening on port {args[0]}");
while (true)
{
    var ctx = listener.GetContext();
    try
    {
        var (status, answer) = Handle(ctx.Request);
        Reply(ctx.Response, status, answer);
    }
    catch (Exception e)
    {
        Reply(ctx.Response, 400, new JsonObject { ["error"] = e.Message });
    }
}

(int, JsonNode) Handle(HttpListenerRequest request)
{
    var query = request.QueryString;
    var body = JsonNode.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
    if (query["token"] != apiKey)
        return (403, new JsonObject { ["error"] = "Ugyldig API-nøgle" });

    if (request.Url.AbsolutePath.Contains("/admin/"))
    {
        apiKey = (string)body["apikey"];
        return (200, new JsonObject { ["apikey"] = apiKey });
    }

    var phrase = request.Url.AbsolutePath.Contains("phrase");
    var exact = query["exact"] == "true";
    var text = (string)(body["phrase"] ?? body["text"]) ?? "";
    var kommuner = body["komkode"]?.AsArray().Select(k => (string)k).ToHashSet();
    var terms = phrase ? new[] { text.Trim() } : text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // whole words (and a phrase as a whole) when exact, else every word that holds the term
    var patterns = terms.Select(t => new Regex(exact || phrase
        ? @"\b" + Regex.Escape(t).Replace(@"\ ", @"\s+") + @"\b"
        : @"\w*" + Regex.Escape(t) + @"\w*", RegexOptions.IgnoreCase)).ToList();

    var hits = new List<(double Score, JsonObject Hit)>();
    foreach (var doc in docs)
    {
        var source = doc["_source"];
        if (kommuner != null && source["komkode"]?.AsArray().Any(k => kommuner.Contains((string)k)) != true)
            continue;
        var content = (string)source["content"];
        var matches = patterns.SelectMany(p => p.Matches(content)).OrderBy(m => m.Index).ToList();
        if (matches.Count == 0)
            continue;
        // a whole-word match of a term weighs more than a word that only holds it
        var score = matches.Sum(m => terms.Any(t => string.Equals(m.Value, t, StringComparison.OrdinalIgnoreCase)) ? 6.0 : 3.5);
        var fragments = new JsonArray();
        foreach (var m in matches.Take(3))
        {
            var start = Math.Max(0, m.Index - 40);
            var end = Math.Min(content.Length, m.Index + m.Length + 40);
            fragments.Add(content[start..m.Index] + "<em>" + m.Value + "</em>" + content[(m.Index + m.Length)..end]);
        }
        hits.Add((score, new JsonObject
        {
            ["_id"] = (string)doc["_id"],
            ["_index"] = (string)doc["_index"],
            ["_type"] = "_doc",
            ["_score"] = score,
            ["highlight"] = new JsonObject { ["content"] = fragments },
            ["_source"] = source.DeepClone(),
        }));
    }

    var from = int.Parse(query["fromidx"] ?? "0");
    var size = int.Parse(query["size"] ?? "20");
    var page = new JsonArray(hits.OrderByDescending(h => h.Score).Skip(from).Take(size).Select(h => (JsonNode)h.Hit).ToArray());
    return (200, phrase ? new JsonObject { ["hits"] = new JsonObject { ["hits"] = page } } : page);
}

void Reply(HttpListenerResponse response, int status, JsonNode answer)
{
    var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
    response.StatusCode = status;
    response.ContentType = "application/json; charset=utf-8";
    response.OutputStream.Write(bytes);
    response.Close();
}
