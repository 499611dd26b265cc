// Stand-in for the exchange's orders API: POST api/{Area}/{Method} with a JSON object of the arguments, answered by registered handlers.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ElvaTor.Server
{
    public static class Api
    {
        public static Dictionary<string, Func<JsonNode, HttpContext, object>> Handlers { get; } = new Dictionary<string, Func<JsonNode, HttpContext, object>>(StringComparer.OrdinalIgnoreCase);
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions();

        public static async Task<IResult> Handle(string area, string method, HttpContext context)
        {
            if (!Handlers.TryGetValue(area + "/" + method, out Func<JsonNode, HttpContext, object> handler))
                return Results.NotFound();
            try
            {
                JsonNode body = await JsonNode.ParseAsync(context.Request.Body);
                string json;
                lock (Store.Current)
                    json = JsonSerializer.Serialize(handler(body, context), JsonOptions);
                return Results.Content(json, "application/json");
            }
            catch (UnauthorizedAccessException e)
            {
                return Results.Text(e.Message, statusCode: 401);
            }
            catch (Exception e)
            {
                return Results.Text(e.Message, statusCode: 400);
            }
        }
    }
}
