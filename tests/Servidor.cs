/*
 * Runs the test server as a child process under mono and takes lines from its standard output.
 * Iniciar starts it and does not return until the server prints its listening line. Reiniciar
 * kills the process and starts a new one on the same port with other users. Conectar gives a
 * bridge that is already logged in against the current process. Salida keeps every output line
 * from every process started by this fixture, because it is never cleared.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using KNmFirreBD;

namespace Tests
{
    /// <summary>
    /// Runs the stand-in server under Mono on a free port of 127.0.0.1, and starts it again on the
    /// same port when asked.
    /// </summary>
    public class Servidor : IDisposable
    {
        public readonly string Puerto;
        public readonly ConcurrentQueue<string> Salida = new ConcurrentQueue<string>();
        Process proceso;

        public Servidor()
        {
            // Binding to port 0 lets the OS pick a free port. Stopping the listener frees the port
            // again, so the server can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar("ana=clave");
        }

        public void Iniciar(string usuario)
        {
            DirectoryInfo salida = new DirectoryInfo(AppContext.BaseDirectory).Parent;
            // For a base directory tests/bin/Debug/<framework>/, salida is tests/bin/Debug and its
            // Name is Debug. Three Parent steps from there reach the folder that holds tests, so
            // the path is stubs/KNmFirreWCF/bin/Debug/net48/KNmFirreWCF.exe.
            string exe = Path.Combine(salida.Parent.Parent.Parent.FullName, "stubs", "KNmFirreWCF", "bin", salida.Name, "net48", "KNmFirreWCF.exe");
            // usuario is passed as a single argument, one USER=PASSWORD pair.
            proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto + " " + usuario) { RedirectStandardOutput = true });
            ManualResetEventSlim escuchando = new ManualResetEventSlim();
            proceso.OutputDataReceived += (s, e) =>
            {
                // A null Data marks the end of the output stream when the process exits.
                if (e.Data == null)
                    return;
                Salida.Enqueue(e.Data);
                // The server prints its listening line only after host.Open, so calls made after
                // Iniciar returns find the endpoint already open.
                if (e.Data.Contains("escuchando"))
                    escuchando.Set();
            };
            proceso.BeginOutputReadLine();
            // After 30 seconds without that line, this throws, and the fixture constructor or the
            // test that called it fails.
            if (!escuchando.Wait(TimeSpan.FromSeconds(30)))
                throw new InvalidOperationException("El servidor no inicio");
        }

        public void Reiniciar(string usuario)
        {
            Dispose();
            Iniciar(usuario);
        }

        /// <summary>
        /// A bridge connected to the stand-in and logged in as ana, as the COM client does it.
        /// </summary>
        public KNmFirre Conectar()
        {
            KNmFirre bd = new KNmFirre();
            bd.Set_Appserver("127.0.0.1", Puerto);
            object datos;
            string error;
            if (bd.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error) != 0)
                throw new InvalidOperationException(error);
            return bd;
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
