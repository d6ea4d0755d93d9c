/*
 * Checks how the bridge behaves when the server it is logged in to is replaced by a new process on
 * the same port. The new process holds no sessions, so the old channel is gone and any new session
 * starts without a login. Each test logs in as ana through the shared Servidor fixture, restarts
 * it with a given USER=PASSWORD list, and then makes one call. It checks whether the bridge logs
 * in again and retries the call, or reports a COMException.
 */
using System;
using System.Runtime.InteropServices;
using KNmFirreBD;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test drops the bridge's connection by starting the stand-in again on the same port.
    /// </summary>
    public class ReconexionTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;

        public ReconexionTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void EjecutarSQL_ReconectaIngresaYReintenta()
        {
            KNmFirre bd = servidor.Conectar();
            servidor.Reiniciar("ana=clave");
            object salida;
            string error;
            // The new session has had no AsignaEmpresa, so the company slot comes back as "". The
            // ana in the result shows that the retried call ran after a fresh login.
            Assert.Equal(1, bd.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "ana", "", "SELECT 1" }, salida);
        }

        [Fact]
        public void AS_ApplyUpdates_ReconectaIngresaYReintenta()
        {
            KNmFirre bd = servidor.Conectar();
            servidor.Reiniciar("ana=clave");
            int errores;
            object dueno = null;
            Assert.Equal(DBNull.Value, bd.AS_ApplyUpdates("Empleados", new object[] { "Ana" }, 0, out errores, ref dueno));
            // The provider names come from the session that took the retried update, so they show
            // that the rows were stored after the new login.
            Assert.Equal("Empleados", bd.AS_GetProviderNames());
        }

        [Fact]
        public void Generic_SinReintento_DaTextoDeInactividad()
        {
            KNmFirre bd = servidor.Conectar();
            servidor.Reiniciar("ana=clave");
            object salida;
            COMException e = Assert.Throws<COMException>(() => bd.Generic(new object[] { 1 }, out salida));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
        }

        [Fact]
        public void Reintento_IngresoRechazado_DaTextoDelServidor()
        {
            KNmFirre bd = servidor.Conectar();
            // The restarted server knows only otro, so the bridge's new login as ana fails, and
            // the server's rejection text is expected as the whole exception message.
            servidor.Reiniciar("otro=clave");
            object salida;
            string error;
            COMException e = Assert.Throws<COMException>(() => bd.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal("Usuario o clave incorrectos: ana", e.Message);
        }
    }
}
