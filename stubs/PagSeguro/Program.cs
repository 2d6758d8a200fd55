// Stand-in for PagSeguro's public-key service (GET /public-keys/card), which can't be had here.
// It makes its own RSA key at start and hands out its public half to callers that send
// "Authorization: Bearer <token>" with the token given on the command line; others get 401.
// Run: dotnet PagSeguro.dll --urls http://127.0.0.1:8091 --token <token>
using System.Security.Cryptography;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
string token = app.Configuration["token"];
using RSA rsa = RSA.Create(2048);
string chavePublica = Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo());
long criadaEm = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

app.MapGet("/public-keys/card", (HttpRequest request) =>
    request.Headers.Authorization.ToString() == "Bearer " + token
        ? Results.Json(new { public_key = chavePublica, created_at = criadaEm })
        : Results.Json(new { error_messages = new[] { new { code = "UNAUTHORIZED", description = "Invalid credential" } } }, statusCode: 401));

app.Run();
