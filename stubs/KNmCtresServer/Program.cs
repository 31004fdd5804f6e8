// Stand-in for the application server: dotnet run -- PORT USER:PASSWORD [IDLE_SECONDS]
using System;
using System.Threading;
using KNmCtresServer;

string[] credencial = args[1].Split(':', 2);
using var servidor = new Servidor(int.Parse(args[0]), credencial[0], credencial[1], args.Length > 2 ? int.Parse(args[2]) : 600);
Console.WriteLine($"Escuchando en net.tcp://127.0.0.1:{servidor.Puerto}/KNmCtresWCF");
Thread.Sleep(Timeout.Infinite);
