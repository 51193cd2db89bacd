/*
 * Integration tests that host KactusServer in-process on a free loopback port and drive a KNMCrelm
 * client against it. The constructor picks the port, opens the host and points the client at it,
 * and Dispose releases the client before closing the host. xUnit builds a new instance for each
 * test, so each test gets its own port, host and client. The server's database is a static
 * in-memory SQLite connection, though, so its tables outlive hosts within one process, and each
 * test creates tables under its own name. Reiniciar reopens the host at the same address so a test
 * can check how the client behaves once its session is lost.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNMCrelmBD;
using Xunit;

namespace KNMCrelmBD.Tests
{
    /// <summary>Each test starts the stand-in server on a port of its own and drives KNMCrelm as a Delphi client does.</summary>
    public class KNMCrelmTests : IDisposable
    {
        /// <summary>
        /// Kept as "localhost:port" so that Reiniciar can reopen the host at the same address the
        /// client already uses.
        /// </summary>
        private readonly string servidor;
        /// <summary>
        /// Not readonly because Reiniciar replaces it with a new host.
        /// </summary>
        private ServiceHost host;
        private readonly KNMCrelm kactus = new KNMCrelm();

        public KNMCrelmTests()
        {
            // Port 0 makes the OS choose a free port, which LocalEndpoint reports after Start; the
            // listener is stopped again so the ServiceHost can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            servidor = "localhost:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = KactusServer.Program.Abrir(servidor, "KNMCrelm");
            kactus.Set_Appserver(servidor, "KNMCrelm");
        }

        public void Dispose()
        {
            kactus.Dispose();
            host.Close();
        }

        private int Login(string usuario, string clave, out object datos, out string error)
        {
            return kactus.ProgramLogin(new object[] { usuario, clave }, out datos, out error);
        }

        /// <summary>
        /// The server's Verificar faults on most calls until ProgramLogin succeeds in the session,
        /// so tests that need data log in first.
        /// </summary>
        private void Entrar()
        {
            object datos;
            string error;
            Assert.Equal(0, Login("ana", "secreto", out datos, out error));
        }

        private object[] Sql(params object[] entrada)
        {
            object datos;
            string error;
            Assert.Equal(0, kactus.EjecutarSQL(entrada, out datos, out error));
            return (object[])datos;
        }

        /// <summary>
        /// The new host starts new sessions, so the client's old channel no longer has a logged-in
        /// session on the server.
        /// </summary>
        private void Reiniciar()
        {
            host.Close();
            host = KactusServer.Program.Abrir(servidor, "KNMCrelm");
        }

        [Fact]
        public void ProgramLogin_acepta_y_rechaza()
        {
            object datos;
            string error;
            // An empty password is rejected with code 1 before the session is marked as started.
            Assert.Equal(1, Login("ana", "", out datos, out error));
            Assert.Equal("Usuario o clave no informados", error);

            Assert.Equal(0, Login("ana", "secreto", out datos, out error));
            object[] salida = (object[])datos;
            Assert.Equal("ana", salida[0]);
            Assert.IsType<DateTime>(salida[1]);
        }

        [Fact]
        public void BuscarFechaServidor_da_la_hora_del_servidor()
        {
            Entrar();
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_devuelve_filas_y_errores()
        {
            Entrar();
            Sql("CREATE TABLE empleados (codigo INTEGER, nombre TEXT)");
            Sql("INSERT INTO empleados VALUES (@p1, @p2)", 7, "Luis");
            object[] filas = Sql("SELECT codigo, nombre FROM empleados WHERE codigo = @p1", 7);
            // SQLite hands INTEGER columns back as long, so the 7 that was inserted returns as 7L.
            Assert.Equal(new object[] { 7L, "Luis" }, (object[])Assert.Single(filas));

            object datos;
            string error;
            // The server turns the SqliteException into return code 1 with its message, not into a
            // fault.
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AS_GetRecords_tabla_limite_comando_y_parametros()
        {
            Entrar();
            Sql("CREATE TABLE clientes (id INTEGER, nombre TEXT)");
            Sql("INSERT INTO clientes VALUES (1, 'Ana'), (2, 'Berta'), (3, 'Carla')");
            int filas;
            object parametros = null, dueno = null;

            // With Count -1, the server's trimming loop never runs, so all 3 rows come back; a
            // null CommandText selects the whole table.
            string todo = (string)kactus.AS_GetRecords("clientes", -1, out filas, 0, null, ref parametros, ref dueno);
            Assert.Equal(3, filas);
            Assert.Contains("<nombre>Carla</nombre>", todo);

            // Count 2 trims rows from the end, so 3 becomes 2; an empty CommandText also selects
            // the whole table.
            kactus.AS_GetRecords("clientes", 2, out filas, 0, "", ref parametros, ref dueno);
            Assert.Equal(2, filas);

            parametros = new object[] { 2 };
            string una = (string)kactus.AS_GetRecords("clientes", -1, out filas, 0, "SELECT nombre FROM clientes WHERE id = @p1", ref parametros, ref dueno);
            Assert.Equal(1, filas);
            Assert.Contains("<nombre>Berta</nombre>", una);
            // The test expects the client to hand the ref Params back as an empty string after the
            // call.
            Assert.Equal("", parametros);

            // DBNull.Value is expected to act as no parameters, giving all 3 rows and again an
            // empty string back.
            parametros = DBNull.Value;
            kactus.AS_GetRecords("clientes", -1, out filas, 0, null, ref parametros, ref dueno);
            Assert.Equal(3, filas);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_inserta_y_cuenta_errores()
        {
            Entrar();
            Sql("CREATE TABLE pedidos (id INTEGER PRIMARY KEY, articulo TEXT)");
            int errores;
            object dueno = null;
            // Each child of the root is one row, and each grandchild is a column named by its
            // element; the server builds INSERT INTO pedidos (id, articulo) VALUES (@p1, @p2) from
            // it.
            string delta = "<DocumentElement><pedidos><id>1</id><articulo>pan</articulo></pedidos></DocumentElement>";
            // The server returns null when no row failed, and the test expects the client to turn
            // that into DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("pedidos", delta, -1, out errores, ref dueno));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { "pan" }, (object[])Assert.Single(Sql("SELECT articulo FROM pedidos")));

            // Row id 1 already exists and fails with UNIQUE; MaxErrors -1 sets no limit, so row id
            // 2 is still inserted, leaving 2 rows and 1 error.
            delta = "<DocumentElement><pedidos><id>1</id><articulo>sal</articulo></pedidos><pedidos><id>2</id><articulo>sal</articulo></pedidos></DocumentElement>";
            Assert.Contains("UNIQUE", (string)kactus.AS_ApplyUpdates("pedidos", delta, -1, out errores, ref dueno));
            Assert.Equal(1, errores);
            Assert.Equal(2, Sql("SELECT * FROM pedidos").Length);
        }

        [Fact]
        public void AS_Execute_y_consultas_del_proveedor()
        {
            Entrar();
            object parametro = null, dueno = null;
            kactus.AS_Execute("ciudades", "CREATE TABLE ciudades (nombre TEXT)", ref parametro, ref dueno);
            // A single non-null Params value is wrapped by the server into a one-element array and
            // bound as @p1.
            parametro = "Bogotá";
            kactus.AS_Execute("ciudades", "INSERT INTO ciudades VALUES (@p1)", ref parametro, ref dueno);

            Assert.Contains("<name>ciudades</name>", (string)kactus.AS_GetProviderNames());
            Assert.Contains("<name>nombre</name>", (string)kactus.AS_GetParams("ciudades", ref dueno));
            // Row 1 is matched against rowid, and the first row inserted into the new table gets
            // rowid 1.
            Assert.Contains("<nombre>Bogotá</nombre>", (string)kactus.AS_RowRequest("ciudades", 1, 0, ref dueno));
            Assert.Equal("a|b", kactus.AS_DataRequest("ciudades", new object[] { "a", "b" }));
            // The server joins the Data array with "|", so DBNull.Value is expected to arrive as
            // no elements and give "".
            Assert.Equal("", kactus.AS_DataRequest("ciudades", DBNull.Value));
        }

        [Fact]
        public void Generic_con_DBNull()
        {
            Entrar();
            object datos;
            Assert.Equal(0, kactus.Generic(DBNull.Value, out datos));
            // Generic echoes its input on the server, so this shows the client sending
            // DBNull.Value as a one-element array holding "".
            Assert.Equal(new object[] { "" }, (object[])datos);
        }

        [Fact]
        public void Llamadas_registradas_y_procesos()
        {
            Entrar();
            kactus.ActualizarSalidas("NOM01");
            kactus.AsignaEmpresa(new object[] { "EMP", 3 });
            int rmt = kactus.GenerarRMT(new object[] { "RMT", "2026" });
            // Registrar stores the operation and the data joined with "|", and returns the new id;
            // the id column reads back as long.
            Assert.Equal(new object[] { (long)rmt, "GenerarRMT", "RMT|2026" }, (object[])Assert.Single(Sql("SELECT * FROM llamadas WHERE id = @p1", rmt)));
            // operacion || datos concatenates the two columns, so "AsignaEmpresa" plus "EMP|3"
            // must match exactly one row.
            Assert.Equal(2, Sql("SELECT * FROM llamadas WHERE operacion || datos IN ('ActualizarSalidasNOM01', 'AsignaEmpresaEMP|3')").Length);

            object datos;
            string error;
            Assert.Equal(0, kactus.procesar(new object[] { "nomina" }, out datos, out error));
            object id = ((object[])datos)[0];
            Assert.Equal(0, kactus.progreso(new object[] { id }, out datos, out error));
            // progreso returns the id, operation and data, plus a fixed 100; the int id from
            // procesar reads back from SQLite as long.
            Assert.Equal(new object[] { (long)(int)id, "procesar", "nomina", 100 }, (object[])datos);
            // Ids start at 1, so -1 never matches a row.
            Assert.Equal(1, kactus.progreso(new object[] { -1 }, out datos, out error));
            Assert.Equal("Proceso no encontrado", error);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_da_las_rutas()
        {
            Entrar();
            Sql("INSERT INTO programas VALUES ('NOM', 'c:\\kactus\\nom.exe')");
            object datos;
            kactus.BuscarPathProgramaArreglo(new object[] { "NOM", "XXX" }, "", "A", "ana", out datos);
            // No programas row has code XXX, so FirstOrDefault yields null in that position.
            Assert.Equal(new object[] { "c:\\kactus\\nom.exe", null }, (object[])datos);
        }

        [Fact]
        public void Falla_del_servidor_llega_como_COMException()
        {
            // Without a login, Verificar throws a FaultException, which the test expects to
            // surface as a COMException carrying its message.
            COMException sinLogin = Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
            Assert.Contains("Sesión no iniciada", sinLogin.Message);

            Entrar();
            object parametro = null, dueno = null;
            // SQLite's failure is rethrown by AS_Execute as a FaultException and is expected to
            // arrive as a COMException.
            COMException falla = Assert.Throws<COMException>(() => kactus.AS_Execute("x", "DROP TABLE no_existe", ref parametro, ref dueno));
            Assert.Contains("no such table", falla.Message);
        }

        [Fact]
        public void Reconecta_con_el_login_guardado()
        {
            Entrar();
            Reiniciar();
            // The new session starts without a login, so this query succeeds only if the client
            // reconnects and repeats the stored login; 2 + 3 comes back as 5L.
            Assert.Equal(new object[] { 5L }, (object[])Assert.Single(Sql("SELECT 2 + 3")));
        }

        [Fact]
        public void Reconexion_con_login_rechazado()
        {
            object datos;
            string error;
            Login("ana", "", out datos, out error);
            Reiniciar();
            COMException e = Assert.Throws<COMException>(() => kactus.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // The stored login was the rejected one, so the replayed login fails and its error
            // text becomes the exception message.
            Assert.Equal("Usuario o clave no informados", e.Message);
        }

        [Fact]
        public void Login_en_canal_perdido_devuelve_falla()
        {
            Entrar();
            Reiniciar();
            object datos;
            string error;
            // A direct login on the channel lost by the restart is expected to return 1 with an
            // error text rather than throw.
            Assert.Equal(1, Login("ana", "secreto", out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            Entrar();
            kactus.Dispose();
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }
    }
}
