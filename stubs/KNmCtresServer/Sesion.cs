// Stand-in for the application server: the state of one session and what each operation does,
// over the in-memory SQLite database that all sessions share.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmCtresBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KNmCtresServer
{
    /// <summary>
    /// One connection's session; a provider is a table of the database.
    /// </summary>
    public class Sesion : IKNmCtresWCF
    {
        private readonly SqliteConnection conexion;
        private readonly string usuario, clave;
        private object empresa;

        /// <summary>
        /// The user logged in, or null before the login.
        /// </summary>
        public string Usuario { get; private set; }

        public Sesion(SqliteConnection conexion, string usuario, string clave)
        {
            this.conexion = conexion;
            this.usuario = usuario;
            this.clave = clave;
        }

        /// <summary>
        /// Runs sql with the values bound to ?1, ?2, ...; gives the rows read, at most max (-1: all),
        /// and returns their number, or the rows changed when the statement reads none.
        /// </summary>
        private int Ejecutar(string sql, IEnumerable<object> valores, int max, out object[] filas)
        {
            lock (conexion)
            {
                using var comando = conexion.CreateCommand();
                comando.CommandText = sql;
                int i = 0;
                foreach (object valor in valores)
                    comando.Parameters.AddWithValue("?" + ++i, valor ?? DBNull.Value);
                using var lector = comando.ExecuteReader();
                var leidas = new List<object>();
                while ((max < 0 || leidas.Count < max) && lector.Read())
                {
                    var fila = new object[lector.FieldCount];
                    lector.GetValues(fila);
                    leidas.Add(Array.ConvertAll(fila, v => v is DBNull ? null : v));
                }
                filas = leidas.ToArray();
                return lector.FieldCount > 0 ? filas.Length : lector.RecordsAffected;
            }
        }

        /// <summary>
        /// The first column of the rows that sql reads.
        /// </summary>
        private object[] Columna(string sql, params object[] valores)
        {
            Ejecutar(sql, valores, -1, out object[] filas);
            return filas.Select(f => ((object[])f)[0]).ToArray();
        }

        private static string Tabla(string nombre) => "\"" + nombre.Replace("\"", "\"\"") + "\"";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecutar($"INSERT INTO {Tabla(ProviderName)} VALUES ({string.Join(", ", fila.Select((v, i) => "?" + (i + 1)))})", fila, 0, out _);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Ejecutar(CommandText == "" ? "SELECT * FROM " + Tabla(ProviderName) : CommandText, Params, Count, out object[] filas);
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data) => Columna("SELECT COUNT(*) FROM " + Tabla(ProviderName))[0];

        public object AS_GetProviderNames() => string.Join(",", Columna("SELECT name FROM sqlite_master WHERE type = 'table'"));

        public object AS_GetParams(string ProviderName, ref object OwnerData) => Columna("SELECT name FROM pragma_table_info(?1)", ProviderName);

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Ejecutar("SELECT * FROM " + Tabla(ProviderName) + " WHERE rowid = ?1", new[] { Row }, 1, out object[] filas);
            return filas.FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Ejecutar(CommandText, Params as object[] ?? new[] { Params }, 0, out _);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length > 1 && Equals(pDataIN[0], usuario) && Equals(pDataIN[1], clave))
            {
                Usuario = usuario;
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("INSERT INTO SALIDAS VALUES (?1, ?2, ?3, ?4)", new[] { pStCodProg, Usuario, empresa, DateTime.Now }, 0, out _);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => Columna("SELECT RUTA || ' ' || ?2 FROM PROGRAMAS WHERE CODIGO = ?1", codigo, pStParams).FirstOrDefault()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN) => Convert.ToInt32(Columna("INSERT INTO RMT(DATOS) VALUES (?1) RETURNING ID", string.Join("|", pDataIN))[0]);

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                return Ejecutar((string)pDataIN[0], pDataIN.Skip(1), -1, out pDataOUT);
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return -1;
            }
        }
    }
}
