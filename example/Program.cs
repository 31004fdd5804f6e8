// The COM client's part: dotnet run -- HOST PORT USER PASSWORD "SQL"
using System;
using KNmCtresBD;

// Disposing closes the channel to the server.
using var knmCtres = new KNmCtres();
IKNmCtres cliente = knmCtres;
cliente.Set_Appserver(args[0], args[1]);
int codigo = cliente.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
// The error text, not the code, signals failure: with no server reachable, login returns 0 with an
// error.
if (!string.IsNullOrEmpty(error))
{
    Console.WriteLine($"Login: {error}");
    return;
}
Console.WriteLine($"Login: {codigo}");
Console.WriteLine($"Fecha del servidor: {cliente.BuscarFechaServidor()}");
// A negative count means failure; otherwise filas holds one object[] per row.
if (cliente.EjecutarSQL(new object[] { args[4] }, out object filas, out string errorSql) < 0)
    Console.WriteLine($"Error: {errorSql}");
else
    foreach (object[] fila in (object[])filas)
        Console.WriteLine(string.Join(" | ", fila));
