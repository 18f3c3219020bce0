// Stand-in for the Taldanix servers in the stub LAN (started by stubs/lan): the REST API over
// HTTPS on port 443, with the certificate and key the script makes (the two arguments). It serves
// the ApiQueryPath of the settings file that OBREFEN_CHECK_SETTINGS names; the same port answers
// TCP for the whitelisted domains.
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

var settings = JsonDocument.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("OBREFEN_CHECK_SETTINGS")!)).RootElement;
var certificate = X509Certificate2.CreateFromPemFile(args[0], args[1]);

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenAnyIP(443, listen => listen.UseHttps(certificate)));
var app = builder.Build();
app.MapGet("/" + settings.GetProperty("ApiQueryPath").GetString(), () => Results.Json(new { status = "ok", time = DateTimeOffset.UtcNow }));
app.Run();
