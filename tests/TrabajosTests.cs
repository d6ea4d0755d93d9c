/*
 * Runs each operation of the bridge against the test server and checks the values that come back.
 * The expected values follow from what the server does with its input. Each test instance gets a
 * new bridge, which starts its own per-session server instance. The tests therefore rely on a
 * session that starts with no providers and an empty company. ConFilas seeds the Empleados
 * provider through AS_ApplyUpdates and returns the same bridge, so calls can be chained. Server
 * faults, failures after Dispose and bad logins are checked as COMException messages or as error
 * texts.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using KNmFirreBD;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test gets its own bridge, logged in as ana, and disposes it as the COM client does.
    /// </summary>
    public class TrabajosTests : IClassFixture<Servidor>, IDisposable
    {
        readonly Servidor servidor;
        readonly KNmFirre bd;

        public TrabajosTests(Servidor servidor)
        {
            this.servidor = servidor;
            bd = servidor.Conectar();
        }

        public void Dispose()
        {
            bd.Dispose();
        }

        KNmFirre ConFilas(params object[] filas)
        {
            int errores;
            object dueno = null;
            bd.AS_ApplyUpdates("Empleados", filas, 0, out errores, ref dueno);
            return bd;
        }

        [Fact]
        public void ProgramLogin_ConectaEIngresa()
        {
            KNmFirre bd = new KNmFirre();
            bd.Set_Appserver("127.0.0.1", servidor.Puerto);
            object datos;
            string error;
            Assert.Equal(0, bd.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void ProgramLogin_FallasDevuelvenTexto()
        {
            KNmFirre bd = new KNmFirre();
            bd.Set_Appserver("127.0.0.1", servidor.Puerto);
            object datos;
            string error;
            Assert.Equal(1, bd.ProgramLogin(new object[] { "ana", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos: ana", error);

            // Port 1 has no listener. The bridge is expected to return 0 and set datos to 0, not
            // to the server's 1, and to give a non-empty error text.
            KNmFirre sinServidor = new KNmFirre();
            sinServidor.Set_Appserver("127.0.0.1", "1");
            Assert.Equal(0, sinServidor.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void Generic()
        {
            object salida;
            Assert.Equal(2, bd.Generic(new object[] { 1, "a" }, out salida));
            // The server returns the input reversed and its length as the result: {1,"a"} gives 2
            // and {"a",1}.
            Assert.Equal(new object[] { "a", 1 }, salida);
        }

        [Fact]
        public void DBNull_SeEnviaComoCadenaVacia()
        {
            object salida;
            // DBNull reaches the server as a one-element array holding "". The server's reply
            // shows this: length 1 and {""}. AS_DataRequest then gives {row count 1, ""}.
            Assert.Equal(1, bd.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
            Assert.Equal(new object[] { 1, "" }, ConFilas("x").AS_DataRequest("Empleados", DBNull.Value));
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            // The server answers with its own clock on the same machine. One minute either side
            // covers the round trip.
            Assert.InRange(bd.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            bd.ActualizarSalidas("NM0123");
            // The server prints this line to its standard output, and Servidor queues it
            // asynchronously. The loop polls for up to 50 × 100 ms, 5 seconds, before the
            // assertion.
            for (int i = 0; i < 50 && !servidor.Salida.Contains("Salida de ana: NM0123"); i++)
                Thread.Sleep(100);
            Assert.Contains("Salida de ana: NM0123", servidor.Salida);
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            object salida;
            bd.BuscarPathProgramaArreglo(new object[] { "NMPRO" }, "-p", "ADM", "ana", out salida);
            // The server builds TipUsua\Programa.exe Params CodUsua for each program:
            // ADM\NMPRO.exe -p ana.
            Assert.Equal(new object[] { "ADM\\NMPRO.exe -p ana" }, salida);
        }

        [Fact]
        public void GenerarRMT()
        {
            // The server converts each value to int and adds them: 2 + 3 = 5.
            Assert.Equal(5, bd.GenerarRMT(new object[] { 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            bd.AsignaEmpresa(new object[] { "07" });
            object salida;
            string error;
            bd.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error);
            // Index 1 of EjecutarSQL's reply is the company that AsignaEmpresa stored in this
            // session.
            Assert.Equal("07", ((object[])salida)[1]);
        }

        [Fact]
        public void EjecutarSQL()
        {
            object salida;
            string error;
            // The server joins the inputs with spaces into "SELECT 1" and returns the input count,
            // 2.
            Assert.Equal(2, bd.EjecutarSQL(new object[] { "SELECT", "1" }, out salida, out error));
            Assert.Equal(new object[] { "ana", "", "SELECT 1" }, salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            Assert.Equal("Empleados", ConFilas("x").AS_GetProviderNames());
        }

        [Fact]
        public void AS_ApplyUpdates_AS_GetRecords()
        {
            int errores, leidos;
            object dueno = null, parametros = DBNull.Value;
            // The server returns null for AS_ApplyUpdates, and the bridge is expected to turn it
            // into DBNull.Value.
            Assert.Equal(DBNull.Value, bd.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis" }, 0, out errores, ref dueno));
            Assert.Equal(0, errores);
            // Count 1 takes only the first of the two stored rows.
            Assert.Equal(new object[] { "Ana" }, bd.AS_GetRecords("Empleados", 1, out leidos, 0, null, ref parametros, ref dueno));
            Assert.Equal(1, leidos);
        }

        [Fact]
        public void AS_GetRecords_NormalizaParams()
        {
            ConFilas("x");
            int leidos;
            object dueno = null;
            // Whatever is passed in Params, whether DBNull, a number or an array, the bridge is
            // expected to set it to "" on return. Count -1 reads every row.
            foreach (object valor in new object[] { DBNull.Value, 5, new object[] { 1, "a" } })
            {
                object parametros = valor;
                Assert.Equal(new object[] { "x" }, bd.AS_GetRecords("Empleados", -1, out leidos, 0, "", ref parametros, ref dueno));
                Assert.Equal("", parametros);
            }
        }

        [Fact]
        public void AS_DataRequest()
        {
            // The server puts the provider's row count, 2, in front of the request data.
            Assert.Equal(new object[] { 2, "q" }, ConFilas("x", "y").AS_DataRequest("Empleados", new object[] { "q" }));
        }

        [Fact]
        public void AS_GetParams()
        {
            object dueno = null;
            Assert.Equal(new object[] { "Empleados", 2 }, ConFilas("x", "y").AS_GetParams("Empleados", ref dueno));
        }

        [Fact]
        public void AS_RowRequest()
        {
            object dueno = null;
            // Row is a zero-based index into the stored rows, so 1 gives the second row, "y".
            Assert.Equal("y", ConFilas("x", "y").AS_RowRequest("Empleados", 1, 0, ref dueno));
        }

        [Fact]
        public void AS_Execute()
        {
            object parametros = null, dueno = null;
            ConFilas("x", "y").AS_Execute("Empleados", "DELETE", ref parametros, ref dueno);
            // The server replaces Params with the command text and the provider's row count.
            Assert.Equal(new object[] { "DELETE", 2 }, parametros);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            object dueno = null;
            // No rows were ever stored under Nada, so the server faults. The bridge is expected to
            // carry the fault's text unchanged as the COMException message.
            COMException e = Assert.Throws<COMException>(() => bd.AS_GetParams("Nada", ref dueno));
            Assert.Equal("Proveedor desconocido: Nada", e.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            bd.Dispose();
            // After Dispose, a call is expected to fail with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => bd.GenerarRMT(new object[] { 1 })).Message);
        }
    }
}
