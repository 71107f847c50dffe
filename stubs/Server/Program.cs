// Stand-in servers entry point: dotnet run --project stubs/Server [-- --urls http://127.0.0.1:5080] [--seed seed.json]
// [--smtp-port 2525] [--dados folder]
using TelsaNo.Server;

string Opcao(string nome) => args.SkipWhile(a => a != nome).Skip(1).FirstOrDefault();

var endereco = Opcao("--urls") ?? Servidor.EnderecoPadrao;
var app = await Servidor.IniciarAsync(endereco, Opcao("--seed"), int.Parse(Opcao("--smtp-port") ?? ReceptorSmtp.PortaPadrao.ToString()), Opcao("--dados"));
Console.WriteLine("Servidores stand-in em " + endereco);
Console.WriteLine("SMTP em 127.0.0.1:" + ReceptorSmtp.Porta + ", mensagens em " + ReceptorSmtp.Pasta);
await app.WaitForShutdownAsync();
