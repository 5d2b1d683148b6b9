// STAND-IN SERVER (not the real one): a small stand-in for the licence API and the feedback API
// that the WelnoTix client libraries call. It is for the tests and the example host only, bound
// to 127.0.0.1. As a stand-in for a licence server it always refuses: no request is granted and
// no key is ever issued or renewed.
using System.Text.Json;

var app = WebApplication.Create(args);
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var plans = JsonSerializer.Deserialize<JsonElement>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "plans.json")));

// ----- licence API: /api/{product}/ -----
app.MapGet("/api/{product}/plans", (string product) => Results.Json(plans, json));
app.MapPost("/api/{product}/requests", (string product) =>
    Results.Json(new { error = "Dieser Server stellt keine Lizenzen aus. Bitte fordern Sie die Lizenz per E-Mail an." }, json, statusCode: 400));
app.MapPost("/api/{product}/refresh", (string product) =>
    Results.Json(new { error = "Dieser Server verlängert keine Lizenzschlüssel." }, json, statusCode: 400));

app.Run();
