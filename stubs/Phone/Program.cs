// The phone (stand-in for an Android device running TelsaNo): reads typed commands from standard input and
// prints what the screen shows. Usage: dotnet run --project stubs/Phone -- --data <pasta> --server <endereço>
using System;
using TelsaNo.Phone;

var opcoes = Opcoes.Ler(args);
var telefone = Telefone.Iniciar(opcoes);
Console.Write(telefone.Executar("show"));
while (!telefone.Encerrado)
{
    if (!Console.IsInputRedirected)
        Console.Write("> ");
    var linha = Console.ReadLine();
    if (linha == null)
        break;
    if (Console.IsInputRedirected)
        Console.WriteLine("> " + linha);
    Console.Write(telefone.Executar(linha));
}
telefone.Encerrar();
