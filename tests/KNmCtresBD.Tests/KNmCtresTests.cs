/*
 * Runs each operation of KNmCtres, through both its IKNmCtres and IAppServer faces, against an
 * in-process Servidor on a free loopback port with user ana and password clave. The constructor
 * starts a fresh server for each test and points the client at it, and Dispose closes the client
 * before stopping the server. Each server has its own in-memory SQLite database, so no rows carry
 * over between tests. Most tests first log in through Entrar, because the server rejects every
 * call except login and the server date until then. Consultar wraps EjecutarSQL for setup and for
 * checking rows.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using KNmCtresBD;
using KNmCtresServer;
using Midas;
using Xunit;

namespace KNmCtresBD.Tests
{
    /// <summary>
    /// Each test starts the stand-in server on a free port and works through KNmCtres as the COM
    /// client does.
    /// </summary>
    public class KNmCtresTests : IDisposable
    {
        private readonly Servidor servidor;
        /// <summary>
        /// A new client for each test, since xUnit builds a new instance of the class for each
        /// test.
        /// </summary>
        private readonly KNmCtres knmCtres = new KNmCtres();
        private IKNmCtres Cliente => knmCtres;
        private IAppServer Proveedor => knmCtres;

        /// <summary>
        /// Six hundred idle seconds keep the server from closing a connection during an ordinary
        /// test.
        /// </summary>
        public KNmCtresTests() : this(600)
        {
        }

        /// <summary>
        /// Port 0 lets the system pick a free port, read back through Puerto before the client is
        /// pointed at it.
        /// </summary>
        private KNmCtresTests(int inactividad)
        {
            servidor = new Servidor(0, "ana", "clave", inactividad);
            Cliente.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());
        }

        public void Dispose()
        {
            knmCtres.Dispose();
            servidor.Dispose();
        }

        /// <summary>
        /// Fails the test unless the server answers 0, the code Sesion gives for matching
        /// credentials.
        /// </summary>
        private void Entrar() => Assert.Equal(0, Cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));

        /// <summary>
        /// Builds the layout EjecutarSQL expects, with sql first and its values after it:
        /// Consultar("INSERT ...", "y", 2) sends {"INSERT ...", "y", 2}.
        /// </summary>
        private object[] Consultar(string sql, params object[] valores)
        {
            var datos = new object[valores.Length + 1];
            datos[0] = sql;
            valores.CopyTo(datos, 1);
            Assert.True(Cliente.EjecutarSQL(datos, out object filas, out string error) >= 0, error);
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_SinServidor_DevuelveCeroConElError()
        {
            // Binding to port 0 and stopping at once gives a port that most likely has no listener
            // when the client tries it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string puerto = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Cliente.Set_Appserver("127.0.0.1", puerto);

            int codigo = Cliente.ProgramLogin(new object[] { "ana", "clave" }, out _, out string error);

            // An unreachable server is not reported through the code: ProgramLogin returns 0 and
            // the failure, naming the port, goes in the error text.
            Assert.Equal(0, codigo);
            Assert.Contains(puerto, error);
        }

        [Fact]
        public void ProgramLogin_ValidaUsuarioYClave()
        {
            Assert.Equal(1, Cliente.ProgramLogin(new object[] { "ana", "otra" }, out object vacio, out string error));
            Assert.Empty((object[])vacio);
            Assert.Equal("Usuario o clave incorrectos", error);

            Assert.Equal(0, Cliente.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out _));
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHoraDelServidor()
        {
            Assert.InRange(Cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_DevuelveLoEnviado()
        {
            Entrar();
            Assert.Equal(2, Cliente.Generic(new object[] { "a", 3 }, out object datos));
            Assert.Equal(new object[] { "a", 3 }, datos);
            // DBNull.Value in place of an array reaches the server as a one-element array holding
            // an empty string, so 1 comes back.
            Assert.Equal(1, Cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void EjecutarSQL_EscribeYLeeConParametros()
        {
            Entrar();
            Consultar("CREATE TABLE T(A, B)");
            // An INSERT reads no columns, so the count is the number of rows changed: 1.
            Assert.Equal(1, Cliente.EjecutarSQL(new object[] { "INSERT INTO T VALUES (?1, ?2)", "x", 1 }, out _, out _));
            Consultar("INSERT INTO T VALUES (?1, ?2)", "y", 2);

            Assert.Equal(2, Cliente.EjecutarSQL(new object[] { "SELECT A, B FROM T ORDER BY B" }, out object filas, out _));
            // SQLite returns integers as long, hence 1L and 2L.
            Assert.Equal(new object[] { new object[] { "x", 1L }, new object[] { "y", 2L } }, filas);

            // A failing statement returns -1 with SQLite's message instead of throwing.
            Assert.Equal(-1, Cliente.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out _, out string error));
            Assert.Contains("no such table: NADA", error);
        }

        [Fact]
        public void ActualizarSalidas_GuardaProgramaUsuarioYEmpresa()
        {
            Entrar();
            Cliente.AsignaEmpresa(new object[] { "E1" });
            Cliente.ActualizarSalidas("NOM01");

            // The date column of SALIDAS is left out because it changes on every run.
            Assert.Equal(new object[] { new object[] { "NOM01", "ana", "E1" } }, Consultar("SELECT PROGRAMA, USUARIO, EMPRESA FROM SALIDAS"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveRutaYParametros()
        {
            Entrar();
            Consultar("INSERT INTO PROGRAMAS VALUES (?1, ?2)", "NOM01", "/bin/nom01");

            Cliente.BuscarPathProgramaArreglo(new object[] { "NOM01", "OTRO" }, "-x", "A", "ana", out object rutas);

            // NOM01's path is joined to "-x" with a space, while OTRO matches no row and so its
            // slot is null.
            Assert.Equal(new object[] { "/bin/nom01 -x", null }, rutas);
        }

        [Fact]
        public void GenerarRMT_GuardaCadaLlamada()
        {
            Entrar();
            int primero = Cliente.GenerarRMT(new object[] { "a", 1 });
            int segundo = Cliente.GenerarRMT(new object[] { "b" });

            Assert.NotEqual(primero, segundo);
            // The values of each call are joined with "|", so {"a", 1} is stored as a|1.
            Assert.Equal(new object[] { new object[] { "a|1" }, new object[] { "b" } }, Consultar("SELECT DATOS FROM RMT ORDER BY ID"));
        }

        [Fact]
        public void Proveedor_LeeDatos()
        {
            Entrar();
            Consultar("CREATE TABLE CLIENTES(NOMBRE, CIUDAD)");
            Consultar("INSERT INTO CLIENTES VALUES ('a', 'x'), ('b', 'y'), ('c', 'z')");
            object dueno = null;
            object parametros = DBNull.Value;

            Assert.Contains("CLIENTES", ((string)Proveedor.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "NOMBRE", "CIUDAD" }, Proveedor.AS_GetParams("CLIENTES", ref dueno));
            // Count 2 stops the read after two of the three rows, and RecsOut counts the rows
            // read.
            var filas = (object[])Proveedor.AS_GetRecords("CLIENTES", 2, out int leidas, 0, null, ref parametros, ref dueno);
            Assert.Equal(2, leidas);
            Assert.Equal(new object[] { "a", "x" }, filas[0]);
            // DBNull.Value sent as Params comes back as an empty string.
            Assert.Equal("", parametros);
            Assert.Equal(3L, Proveedor.AS_DataRequest("CLIENTES", DBNull.Value));
            // Row is matched against rowid, so 2 selects the second row inserted, b.
            Assert.Equal(new object[] { "b", "y" }, Proveedor.AS_RowRequest("CLIENTES", 2, 0, ref dueno));
        }

        [Fact]
        public void Proveedor_EscribeDatos()
        {
            Entrar();
            Consultar("CREATE TABLE CLIENTES(NOMBRE PRIMARY KEY)");
            object dueno = null;
            object parametros = new object[] { "b" };

            // With no errors the server returns null, which reaches the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, Proveedor.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { "a" } }, -1, out int errores, ref dueno));
            Assert.Equal(0, errores);
            // Inserting "a" again breaks the primary key: that row counts as one error, and "c" is
            // still inserted because each row is tried separately.
            Proveedor.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { "a" }, new object[] { "c" } }, -1, out errores, ref dueno);
            Assert.Equal(1, errores);
            // The single value in parametros is bound to ?1, so "a" becomes "b".
            Proveedor.AS_Execute("CLIENTES", "UPDATE CLIENTES SET NOMBRE = ?1 WHERE NOMBRE = 'a'", ref parametros, ref dueno);

            Assert.Equal(new object[] { new object[] { "b" }, new object[] { "c" } }, Consultar("SELECT NOMBRE FROM CLIENTES ORDER BY NOMBRE"));
        }

        [Fact]
        public void Fallos_LleganComoCOMExceptionConElMensajeDelServidor()
        {
            object dueno = null;
            object parametros = null;
            // Before login the server answers with a fault, which reaches the caller as a
            // COMException carrying the fault's message.
            Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => Proveedor.AS_GetProviderNames()).Message);

            Entrar();
            var ex = Assert.Throws<COMException>(() => Proveedor.AS_Execute("X", "DELETE FROM NADA", ref parametros, ref dueno));
            Assert.Contains("no such table: NADA", ex.Message);
        }

        [Fact]
        public void SesionCerrada_SeReconectaOSeInforma()
        {
            // The dropped channel stays open, so KNmCtres.Dispose would throw on Close: only the
            // server is stopped.
            var prueba = new KNmCtresTests(1);
            // With a one-second idle limit, each two-second sleep outlasts it, so the server
            // closes the connection before the next call.
            prueba.Entrar();
            object dueno = null;
            object parametros = DBNull.Value;

            Thread.Sleep(2000);
            Assert.Single((object[])prueba.Proveedor.AS_GetRecords("RMT", -1, out _, 0, "SELECT 1", ref parametros, ref dueno));
            Thread.Sleep(2000);
            Assert.Single(prueba.Consultar("SELECT 1"));
            Thread.Sleep(2000);
            // After the first two drops the calls still return a row, but after the third
            // BuscarFechaServidor throws with the inactivity message.
            var ex = Assert.Throws<COMException>(() => prueba.Cliente.BuscarFechaServidor());
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            prueba.servidor.Dispose();
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Entrar();
            knmCtres.Dispose();

            // After Dispose, calls fail with a COMException instead of opening a new channel.
            Assert.Throws<COMException>(() => Cliente.BuscarFechaServidor());
        }
    }
}
