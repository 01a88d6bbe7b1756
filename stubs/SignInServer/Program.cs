// Stand-in for the company's sign-in service (test/dev only): answers the multipart form POST that
// FrmAutenticarAdmin.Autenticar sends, for the one account it was started with.
using System.Net;
using System.Text;
using System.Text.Json;

var opcoes = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2)
    opcoes[args[i].TrimStart('-')] = args[i + 1];

string porta = opcoes.GetValueOrDefault("port", "18080");
string email = opcoes["email"];
string senha = opcoes["password"];

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{porta}/");
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{porta}");

while (true)
{
    var contexto = listener.GetContext();
    object resposta;
    try
    {
        var campos = LerFormulario(contexto.Request);
        string emailInformado = campos.GetValueOrDefault("Email", "");
        if (string.IsNullOrWhiteSpace(campos.GetValueOrDefault("IdentificadorAplicacao")))
            resposta = new { success = false, message = "Aplicação não informada." };
        else if (emailInformado.Equals(email, StringComparison.OrdinalIgnoreCase) && campos.GetValueOrDefault("Senha") == senha)
            resposta = new { success = true, data = new { token = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) } };
        else
            resposta = new { success = false, message = "E-mail ou senha inválidos." };
    }
    catch (Exception ex)
    {
        resposta = new { success = false, message = ex.Message };
    }

    byte[] corpo = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(resposta));
    contexto.Response.ContentType = "application/json; charset=utf-8";
    contexto.Response.OutputStream.Write(corpo);
    contexto.Response.Close();
}

// The fields of a multipart/form-data body, by name.
static Dictionary<string, string> LerFormulario(HttpListenerRequest requisicao)
{
    string boundary = "--" + requisicao.ContentType.Split("boundary=")[1].Trim('"');
    string corpo = new StreamReader(requisicao.InputStream, Encoding.UTF8).ReadToEnd();
    var campos = new Dictionary<string, string>();
    foreach (string parte in corpo.Split(boundary))
    {
        int fimCabecalho = parte.IndexOf("\r\n\r\n");
        int inicioNome = parte.IndexOf("name=");
        if (fimCabecalho < 0 || inicioNome < 0 || inicioNome > fimCabecalho)
            continue;
        string nome = parte.Substring(inicioNome + 5).Split(';', '\r')[0].Trim('"');
        campos[nome] = parte.Substring(fimCabecalho + 4).TrimEnd('\r', '\n');
    }
    return campos;
}
