// Plays the COM client: creates the bridge, connects, logs in and makes a client session's calls.
// Usage: dotnet run --project examples/Cliente -- HOST PORT USER PASSWORD
using System;
using KNmFirreBD;

KNmFirre bd = new KNmFirre();
bd.Set_Appserver(args[0], args[1]);
object datos;
string error;
if (bd.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) != 0 || !(datos is object[]))
{
    Console.WriteLine("Ingreso rechazado: " + error);
    bd.Dispose();
    return 1;
}
Console.WriteLine("Ingreso de " + string.Join(",", (object[])datos));
Console.WriteLine("Fecha del servidor: " + bd.BuscarFechaServidor());
bd.AsignaEmpresa(new object[] { "01" });

int errores, leidos;
object dueno = null, parametros = DBNull.Value;
bd.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis" }, 0, out errores, ref dueno);
object filas = bd.AS_GetRecords("Empleados", -1, out leidos, 0, "", ref parametros, ref dueno);
Console.WriteLine("Filas leidas (" + leidos + "): " + string.Join(",", (object[])filas));
Console.WriteLine("Proveedores: " + bd.AS_GetProviderNames());

object salida;
string errorSQL;
bd.EjecutarSQL(new object[] { "SELECT * FROM Empleados" }, out salida, out errorSQL);
Console.WriteLine("EjecutarSQL: " + string.Join(" | ", (object[])salida));
bd.Dispose();
return 0;
