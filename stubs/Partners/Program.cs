// Stand-in for the three partners the API's integrations call, which can't be had here:
// Travel Compositor (POST /travelcompositor/token with JSON {username, password, micrositeId};
// GET /travelcompositor/booking/getBookings/{micrositeId}/{locator} with header "auth-token"),
// the Portal/FenvaVex booking API (POST /portal/token, an OAuth2 password grant as a form;
// GET /portal/Reserva/{localizador} with "Authorization: bearer <token>") and Turpag
// (GET /turpag/pagamentos?codigo=<CodigoAcesso>&hash=<Token>).
// It answers only with what a run hands it: POST /admin/{travelcompositor|portal|turpag}/{key}
// with the JSON to serve for that locator or access code (DELETE removes it); an unknown key is 404.
// Tokens are issued for the credentials given on the command line; any other token gets 401.
// Run: dotnet Partners.dll --urls http://127.0.0.1:8093 --usuario <u> --senha <s> --clientId <c> --hash <h>
using System.Collections.Concurrent;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
string Opcao(string nome) => app.Configuration[nome] ?? throw new ArgumentException("--" + nome + " is required");
string usuario = Opcao("usuario"), senha = Opcao("senha"), clientId = Opcao("clientId"), hash = Opcao("hash");
int validade = int.Parse(app.Configuration["validade"] ?? "3600");
var dados = new ConcurrentDictionary<string, string>();
var tokens = new ConcurrentDictionary<string, (string Parceiro, DateTime Expira)>();

string NovoToken(string parceiro)
{
    string token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
    tokens[token] = (parceiro, DateTime.UtcNow.AddSeconds(validade));
    return token;
}
bool TokenValido(string token, string parceiro) =>
    tokens.TryGetValue(token, out var t) && t.Parceiro == parceiro && t.Expira > DateTime.UtcNow;
IResult Dados(string parceiro, string chave, Func<IResult> naoAchou) =>
    dados.TryGetValue(parceiro + "/" + chave, out string json) ? Results.Text(json, "application/json") : naoAchou();
var parceiros = new HashSet<string> { "travelcompositor", "portal", "turpag" };

app.MapPost("/admin/{parceiro}/{chave}", (string parceiro, string chave, JsonElement json) =>
{
    if (!parceiros.Contains(parceiro)) return Results.NotFound();
    dados[parceiro + "/" + chave] = json.GetRawText();
    return Results.NoContent();
});
app.MapDelete("/admin/{parceiro}/{chave}", (string parceiro, string chave) =>
    dados.TryRemove(parceiro + "/" + chave, out _) ? Results.NoContent() : Results.NotFound());

// The token is bound to the micrositeId it was asked for, which getBookings repeats in its path.
app.MapPost("/travelcompositor/token", (JsonElement corpo) =>
{
    string Campo(string nome) => corpo.ValueKind == JsonValueKind.Object && corpo.TryGetProperty(nome, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    if (Campo("username") != usuario || Campo("password") != senha || string.IsNullOrEmpty(Campo("micrositeId")))
        return Results.Json(new { status = "UNAUTHORIZED", error = new[] { "Invalid credentials" } }, statusCode: 401);
    return Results.Json(new { token = NovoToken("travelcompositor/" + Campo("micrositeId")), expirationInSeconds = validade });
});
app.MapGet("/travelcompositor/booking/getBookings/{micrositeId}/{localizador}", (string micrositeId, string localizador, HttpRequest request) =>
    !TokenValido(request.Headers["auth-token"].ToString(), "travelcompositor/" + micrositeId)
        ? Results.Json(new { status = "UNAUTHORIZED", error = new[] { "Invalid auth-token" } }, statusCode: 401)
        : Dados("travelcompositor", localizador, () =>
            Results.Json(new { status = "NOT_FOUND", error = new[] { "Booking " + localizador + " not found" } }, statusCode: 404)));

app.MapPost("/portal/token", async (HttpRequest request) =>
{
    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    if (form == null || form["grant_type"] != "password" || form["client_id"] != clientId || form["username"] != usuario || form["password"] != senha)
        return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 400);
    return Results.Json(new { access_token = NovoToken("portal"), token_type = "bearer", expires_in = validade });
});
app.MapGet("/portal/Reserva/{localizador}", (string localizador, HttpRequest request) =>
{
    string[] autorizacao = request.Headers.Authorization.ToString().Split(' ', 2);
    if (autorizacao.Length != 2 || !autorizacao[0].Equals("bearer", StringComparison.OrdinalIgnoreCase) || !TokenValido(autorizacao[1], "portal"))
        return Results.Json(new { message = "Authorization has been denied for this request." }, statusCode: 401);
    return Dados("portal", localizador, () => Results.Json(new { message = "Reserva " + localizador + " não encontrada." }, statusCode: 404));
});

app.MapGet("/turpag/pagamentos", (HttpRequest request) =>
    request.Query["hash"] != hash
        ? Results.Json(new { status = "error", message = "Invalid hash" }, statusCode: 401)
        : Dados("turpag", request.Query["codigo"], () => Results.Json(new { status = "error", message = "Unknown access code" }, statusCode: 404)));

app.Run();
