// Hace lo que el cliente Delphi Midas: crea KNmCalac, se conecta, ingresa y llama al servidor de aplicaciones.
// Uso: dotnet run --project example -- <host:puerto> <servicio> <usuario> <clave>
using System;
using System.Linq;

public static class Program
{
    /// <summary>
    /// Renders a value for the console: an object[] becomes its items in braces, separated by
    /// commas, each item rendered the same way, so a nested row prints as {{1, Ana}, {2, Luis}}.
    /// Any other value goes through Convert.ToString, which turns null into an empty string.
    /// </summary>
    private static string Texto(object valor)
    {
        return valor is object[] arreglo ? "{" + string.Join(", ", arreglo.Select(Texto)) + "}" : Convert.ToString(valor);
    }

    public static int Main(string[] args)
    {
        KNmCalacBD.KNmCalac servidor = new KNmCalacBD.KNmCalac();
        // Host:port and service come from the first two arguments; with fewer than four arguments,
        // indexing args throws before anything is sent.
        servidor.Set_Appserver(args[0], args[1]);
        object dataOut;
        string txtError;
        int retorno = servidor.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out txtError);
        Console.WriteLine("ProgramLogin: " + retorno + " " + Texto(dataOut) + " " + txtError);
        // A login result of 1 ends the program with exit code 1 before any other call, so Dispose
        // is not reached on this path.
        if (retorno == 1)
        {
            return 1;
        }
        servidor.AsignaEmpresa(new object[] { "EMPRESA01" });
        object ownerData = null;
        int errores;
        // Each inner array is one row, and its first value is the key that the later AS_RowRequest
        // ({2}) and AS_DataRequest ({1}) calls look up.
        object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
        Console.WriteLine("AS_ApplyUpdates: " + Texto(servidor.AS_ApplyUpdates("Empleados", delta, 0, out errores, ref ownerData)) + " errores " + errores);
        Console.WriteLine("AS_GetProviderNames: " + Texto(servidor.AS_GetProviderNames()));
        int registros;
        object parametros = new object[] { "ACTIVO" };
        // parametros and ownerData go by ref, so the call can replace them, which is why
        // parametros is assigned anew before AS_Execute.
        Console.WriteLine("AS_GetRecords: " + Texto(servidor.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref ownerData)) + " registros " + registros);
        Console.WriteLine("AS_GetParams: " + Texto(servidor.AS_GetParams("Empleados", ref ownerData)));
        Console.WriteLine("AS_RowRequest: " + Texto(servidor.AS_RowRequest("Empleados", new object[] { 2 }, 0, ref ownerData)));
        Console.WriteLine("AS_DataRequest: " + Texto(servidor.AS_DataRequest("Empleados", new object[] { 1 })));
        parametros = new object[] { "RETIRADO" };
        servidor.AS_Execute("Empleados", "UPDATE EMPLEADOS SET ESTADO = :ESTADO", ref parametros, ref ownerData);
        // Reading the params again after AS_Execute shows what the server now holds for the
        // provider.
        Console.WriteLine("AS_Execute, AS_GetParams: " + Texto(servidor.AS_GetParams("Empleados", ref ownerData)));
        Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
        servidor.ActualizarSalidas("KNMCALAC");
        Console.WriteLine("ActualizarSalidas: hecho");
        servidor.BuscarPathProgramaArreglo(new object[] { "KNMCALAC", "KNMLIQUI" }, "/A", "U", args[2], out dataOut);
        Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(dataOut));
        Console.WriteLine("GenerarRMT: " + servidor.GenerarRMT(new object[] { "2026", "12" }));
        Console.WriteLine("Generic: " + servidor.Generic(new object[] { "NOMINA", 12 }, out dataOut) + " " + Texto(dataOut));
        Console.WriteLine("EjecutarSQL: " + servidor.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out dataOut, out txtError) + " " + Texto(dataOut) + " " + txtError);
        // Dispose runs only when every earlier call has returned; an exception from any call ends
        // Main without it.
        servidor.Dispose();
        return 0;
    }
}
