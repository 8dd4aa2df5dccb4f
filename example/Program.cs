// Plays the COM program's part: dotnet run --project example -- HOST:PORT NAME USER PASSWORD
using System;
using KSoNivItBD;

using (KSoNivIt server = new KSoNivIt())
{
    server.Set_Appserver(args[0], args[1]);
    int result = server.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
    Console.WriteLine("ProgramLogin: " + result + " " + string.Join(", ", (object[])dataOut) + " " + error);
    if (result != 0)
        return;
    Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
    Console.WriteLine("AS_GetProviderNames: " + string.Join(", ", (object[])server.AS_GetProviderNames()));
}
