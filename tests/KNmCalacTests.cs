/*
 * Runs xUnit tests of KNmCalac against the KactusServer stub, which is started under mono as a
 * separate process on a free loopback port. One ServidorKactus is shared by all tests of
 * KNmCalacTests, so data stored by one test stays on that server for the others, and each test
 * uses its own provider name. Tests that stop, restart or pause a server create a private
 * ServidorKactus in a using block. Failures are expected as COMException, whose message carries
 * either the server's fault text or the name of the exception type.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
namespace KNmCalacBD.Tests
{
    /// <summary>
    /// Servidor Kactus de stubs/KactusServer, corriendo con mono en un puerto libre de esta maquina
    /// </summary>
    public sealed class ServidorKactus : IDisposable
    {
        private readonly int puerto;
        private System.Diagnostics.Process proceso;
        public string Direccion { get { return "localhost:" + puerto; } }
        public ServidorKactus()
        {
            // Binding to port 0 makes the OS pick a free port, which is read back and then
            // released; it is free only at that moment, and the stub process binds it a little
            // later.
            System.Net.Sockets.TcpListener libre = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((System.Net.IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }
        private void Iniciar()
        {
            // The path climbs four levels from the test output folder to the stub's Debug net48
            // build, so the stub must be built before the tests run.
            string exe = System.IO.Path.Combine(AppContext.BaseDirectory, "../../../../stubs/KactusServer/bin/Debug/net48/KactusServer.exe");
            // Direccion and "KNmCalac" become the stub's args[0] and args[1], which form its
            // net.tcp address; standard output is redirected so the start can be awaited.
            proceso = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "\"" + exe + "\" " + Direccion + " KNmCalac") { RedirectStandardOutput = true });
            // The stub prints its listening line only after host.Open, so this read blocks until
            // the endpoint accepts connections; null means the process ended first.
            Assert.NotNull(proceso.StandardOutput.ReadLine());
        }
        public void Detener()
        {
            // Waiting for the exit means the old process is gone before Reiniciar starts another
            // one on the same port.
            proceso.Kill();
            proceso.WaitForExit();
        }
        public void Pausar()
        {
            // SIGSTOP freezes the process but leaves its socket open, so calls do not fail on
            // connecting and instead wait until their operation timeout.
            System.Diagnostics.Process.Start("sh", "-c \"kill -STOP " + proceso.Id + "\"").WaitForExit();
        }
        /// <summary>
        /// The restart keeps the same port, so a client that stored the address reaches a new
        /// process with none of the old session state.
        /// </summary>
        public void Reiniciar()
        {
            Detener();
            Iniciar();
        }
        public void Dispose()
        {
            Detener();
        }
    }

    /// <summary>
    /// xUnit creates a new instance of this class for each test, so the ownerData field is per test
    /// while the ServidorKactus fixture lives across all of them and is disposed at the end.
    /// </summary>
    public class KNmCalacTests : IClassFixture<ServidorKactus>
    {
        private readonly ServidorKactus servidor;
        private object ownerData;
        public KNmCalacTests(ServidorKactus servidor)
        {
            this.servidor = servidor;
        }
        private static KNmCalac Conectar(ServidorKactus servidor, string usuario)
        {
            KNmCalac kactus = new KNmCalac();
            kactus.Set_Appserver(servidor.Direccion, "KNmCalac");
            object dataOut;
            string txtError;
            // Login must return 0, and the stub echoes the user back as the only element of
            // dataOut.
            Assert.Equal(0, kactus.ProgramLogin(new object[] { usuario, "clave" }, out dataOut, out txtError));
            Assert.Equal(new object[] { usuario }, dataOut);
            return kactus;
        }
        private void Guardar(KNmCalac kactus, string proveedor, object[] filas)
        {
            int errores;
            // The stub's AS_ApplyUpdates returns null, so this expects KNmCalac to turn a null
            // result into DBNull.Value.
            Assert.Equal(System.DBNull.Value, kactus.AS_ApplyUpdates(proveedor, filas, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
        }
        // conecta a un servidor que se detiene, para que la siguiente llamada venza su plazo;
        // el nuevo ingreso tras el plazo va al servidor comun
        private KNmCalac ConectarYDetener(ServidorKactus detenido)
        {
            KNmCalac kactus = Conectar(detenido, "ana");
            // The private fields are looked up by their string names, so renaming com or
            // g_servidor in KNmCalac makes GetField return null and these tests fail; com is cast
            // to IContextChannel so its OperationTimeout can be cut to 200 ms.
            System.Reflection.BindingFlags privado = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            ((System.ServiceModel.IContextChannel)typeof(KNmCalac).GetField("com", privado).GetValue(kactus)).OperationTimeout = TimeSpan.FromMilliseconds(200);
            typeof(KNmCalac).GetField("g_servidor", privado).SetValue(kactus, servidor.Direccion);
            // The pause comes after the login, so the login succeeds and only the next call hits
            // the frozen server.
            detenido.Pausar();
            return kactus;
        }

        [Fact]
        public void ProgramLogin_acepta_y_rechaza_con_el_texto_del_servidor()
        {
            Conectar(servidor, "ana");
            KNmCalac kactus = new KNmCalac();
            kactus.Set_Appserver(servidor.Direccion, "KNmCalac");
            object dataOut;
            string txtError;
            // A rejected login comes back as return value 1 with the server's text in txtError,
            // not as an exception.
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "" }, out dataOut, out txtError));
            Assert.Equal("Usuario o clave no validos", txtError);
        }

        [Fact]
        public void Lee_los_datos_del_proveedor()
        {
            KNmCalac kactus = Conectar(servidor, "ana");
            Guardar(kactus, "Leer", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" }, new object[] { 3, "Eva" } });
            Assert.Contains("Leer", (object[])kactus.AS_GetProviderNames());
            int registros;
            object parametros = new object[] { "ACTIVO" };
            // Count 2 takes the first two of the three stored rows.
            object filas = kactus.AS_GetRecords("Leer", 2, out registros, 0, null, ref parametros, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, filas);
            Assert.Equal(2, registros);
            // After the call the ref argument is expected to be the empty string, while the
            // {"ACTIVO"} that was sent is what the server stored and AS_GetParams returns.
            Assert.Equal("", parametros);
            Assert.Equal(new object[] { "ACTIVO" }, kactus.AS_GetParams("Leer", ref ownerData));
            // Rows are matched on their first element, so the key 3 picks {3, "Eva"}.
            Assert.Equal(new object[] { 3, "Eva" }, kactus.AS_RowRequest("Leer", new object[] { 3 }, 0, ref ownerData));
            // Rows come back in stored order when their first element is in the list: {1, 3} gives
            // the Ana and Eva rows.
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 3, "Eva" } }, kactus.AS_DataRequest("Leer", new object[] { 1, 3 }));
        }

        [Fact]
        public void Escribe_los_datos_del_proveedor()
        {
            KNmCalac kactus = Conectar(servidor, "ana");
            Guardar(kactus, "Escribir", new object[] { new object[] { 7, "Eva" } });
            int registros;
            object parametros = new object[] { "X" };
            // With Count -1 the stub returns every row, and the only row stored under this
            // provider is {7, "Eva"}.
            Assert.Equal(new object[] { new object[] { 7, "Eva" } }, kactus.AS_GetRecords("Escribir", -1, out registros, 0, "", ref parametros, ref ownerData));
            parametros = new object[] { "RETIRADO" };
            kactus.AS_Execute("Escribir", "UPDATE EMPLEADOS SET ESTADO = :ESTADO", ref parametros, ref ownerData);
            Assert.Equal(new object[] { "RETIRADO" }, kactus.AS_GetParams("Escribir", ref ownerData));
            // vencido el plazo el servidor pudo haber aplicado el delta: no se envia de nuevo
            using (ServidorKactus detenido = new ServidorKactus())
            {
                KNmCalac lento = ConectarYDetener(detenido);
                int errores;
                // The timeout reaches the caller as a COMException whose message starts with the
                // exception type name.
                Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => lento.AS_ApplyUpdates("Escribir", new object[] { new object[] { 8, "Luis" } }, 0, out errores, ref ownerData)).Message);
            }
        }

        [Fact]
        public void AS_GetRecords_y_AS_DataRequest_envuelven_DBNull_y_valores_sueltos()
        {
            KNmCalac kactus = Conectar(servidor, "ana");
            Guardar(kactus, "Nulos", new object[] { new object[] { "", "vacio" }, new object[] { 5, "cinco" } });
            int registros;
            object parametros = System.DBNull.Value;
            // DBNull sent as parameters is expected to reach the server as {""}, and the single
            // value "SUELTO" as {"SUELTO"}.
            kactus.AS_GetRecords("Nulos", -1, out registros, 0, null, ref parametros, ref ownerData);
            Assert.Equal(2, registros);
            Assert.Equal(new object[] { "" }, kactus.AS_GetParams("Nulos", ref ownerData));
            parametros = "SUELTO";
            // Count 0 returns no rows, but the server still stores the parameters that were sent.
            kactus.AS_GetRecords("Nulos", 0, out registros, 0, null, ref parametros, ref ownerData);
            Assert.Equal(new object[] { "SUELTO" }, kactus.AS_GetParams("Nulos", ref ownerData));
            // DBNull as Data is expected to be wrapped as {""}, which matches the row whose key is
            // the empty string.
            Assert.Equal(new object[] { new object[] { "", "vacio" } }, kactus.AS_DataRequest("Nulos", System.DBNull.Value));
        }

        [Fact]
        public void Llamadas_Kactus()
        {
            KNmCalac kactus = Conectar(servidor, "luis");
            kactus.AsignaEmpresa(new object[] { "EMPRESA01" });
            object dataOut;
            // The stub puts the user and the company from AsignaEmpresa in front of the input and
            // returns the input length: two items give 2 and {"luis", "EMPRESA01", "NOMINA", 12}.
            Assert.Equal(2, kactus.Generic(new object[] { "NOMINA", 12 }, out dataOut));
            Assert.Equal(new object[] { "luis", "EMPRESA01", "NOMINA", 12 }, dataOut);
            // The server runs on the same machine, so its clock must fall within one minute of the
            // local one.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            kactus.ActualizarSalidas("KNMCALAC");
            kactus.BuscarPathProgramaArreglo(new object[] { "KNMCALAC" }, "/A", "U", "luis", out dataOut);
            // The stub joins its base folder, "Programas" and the program name, then adds a space
            // and the parameters; the forward slash in the expected text assumes a Unix path
            // separator.
            Assert.EndsWith("Programas/KNMCALAC /A", (string)Assert.Single((object[])dataOut));
            Assert.Equal(3, kactus.GenerarRMT(new object[] { "2026", "12", "01" }));
            string error;
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1", "luis" }, dataOut);
            using (ServidorKactus detenido = new ServidorKactus())
            {
                KNmCalac lento = ConectarYDetener(detenido);
                // A call that returns an error code still fails with the timeout as a
                // COMException, rather than returning a value.
                Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => lento.EjecutarSQL(new object[] { "DELETE FROM EMPLEADOS" }, out dataOut, out error)).Message);
            }
        }

        [Fact]
        public void Los_fallos_llegan_como_COMException()
        {
            KNmCalac kactus = Conectar(servidor, "ana");
            int registros;
            object parametros = "";
            COMException fallo = Assert.Throws<COMException>(() => kactus.AS_GetRecords("NoExiste", -1, out registros, 0, "", ref parametros, ref ownerData));
            // The server's FaultException text becomes the COMException message unchanged.
            Assert.Equal("El proveedor NoExiste no existe", fallo.Message);
            fallo = Assert.Throws<COMException>(() => kactus.GenerarRMT("sin arreglo"));
            // A string where an array is expected must fail, with a message that starts with
            // System.InvalidCastException.
            Assert.StartsWith("System.InvalidCastException", fallo.Message);
        }

        [Fact]
        public void Recupera_la_sesion_perdida_ingresando_de_nuevo()
        {
            using (ServidorKactus propio = new ServidorKactus())
            {
                KNmCalac kactus = Conectar(propio, "eva");
                // The restarted server has no session for this client, yet the call must succeed
                // and report "eva", so KNmCalac is expected to log in again with the user it used
                // before.
                propio.Reiniciar();
                object dataOut;
                string error;
                Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "SELECT 1", "eva" }, dataOut);
                // After this rejected login, the next automatic login is expected to use the empty
                // password, so after the second restart the server's rejection text is raised as
                // the exception.
                Assert.Equal(1, kactus.ProgramLogin(new object[] { "eva", "" }, out dataOut, out error));
                propio.Reiniciar();
                Assert.Equal("Usuario o clave no validos", Assert.Throws<COMException>(() => kactus.AS_GetProviderNames()).Message);
                // sin servidor el nuevo ingreso falla con el texto de la conexion
                propio.Detener();
                // With no server process at all, the new login fails, and the connection error
                // text includes the address.
                Assert.Contains(propio.Direccion, Assert.Throws<COMException>(() => kactus.AS_GetProviderNames()).Message);
            }
        }

        [Fact]
        public void Dispose_cierra_o_aborta_el_canal()
        {
            // Dispose on an instance that never connected must not throw.
            new KNmCalac().Dispose();
            using (ServidorKactus propio = new ServidorKactus())
            {
                KNmCalac cerrado = Conectar(propio, "ana");
                KNmCalac caido = Conectar(propio, "luis");
                cerrado.Dispose();
                // A call after Dispose fails, and the message names ObjectDisposedException.
                Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => cerrado.BuscarFechaServidor()).Message);
                propio.Detener();
                // la segunda llamada sobre la conexion caida deja el canal en Faulted
                Assert.Throws<COMException>(() => caido.BuscarFechaServidor());
                Assert.Throws<COMException>(() => caido.BuscarFechaServidor());
                // Dispose must not throw on the faulted channel.
                caido.Dispose();
            }
        }
    }
}
