// Stand-in for the Kactus application server: serves IKNMCrelmWCF over net.tcp from one
// in-memory SQLite database, computing each answer from the call's input.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using KNMCrelmBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KactusServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string servidor = args.Length > 0 ? args[0] : "localhost:8090";
            string servicio = args.Length > 1 ? args[1] : "KNMCrelm";
            Abrir(servidor, servicio);
            Console.WriteLine("Escuchando en net.tcp://" + servidor + "/" + servicio);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Abre el servidor en net.tcp://{servidor}/{servicio} (servidor = host:puerto).</summary>
        public static ServiceHost Abrir(string servidor, string servicio)
        {
            ServiceHost host = new ServiceHost(typeof(Servicio));
            host.AddServiceEndpoint(typeof(IKNMCrelmWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://" + servidor + "/" + servicio);
            host.Open();
            return host;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNMCrelmWCF
    {
        private static readonly SqliteConnection Db = Crear();
        private bool iniciado;

        private static SqliteConnection Crear()
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            new SqliteCommand("CREATE TABLE llamadas (id INTEGER PRIMARY KEY, operacion TEXT, datos TEXT);" +
                "CREATE TABLE programas (codigo TEXT, ruta TEXT)", db).ExecuteNonQuery();
            return db;
        }

        #region "Base de datos"
        private void Verificar()
        {
            if (!iniciado)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private SqliteCommand Comando(string sql, IList<object> valores)
        {
            Verificar();
            SqliteCommand cmd = new SqliteCommand(sql, Db);
            for (int i = 0; valores != null && i < valores.Count; i++)
            {
                cmd.Parameters.AddWithValue("@p" + (i + 1), valores[i] ?? DBNull.Value);
            }
            return cmd;
        }

        private List<object[]> Filas(string sql, IList<object> valores)
        {
            List<object[]> filas = new List<object[]>();
            lock (Db)
            {
                using (SqliteDataReader r = Comando(sql, valores).ExecuteReader())
                {
                    while (r.Read())
                    {
                        object[] fila = new object[r.FieldCount];
                        r.GetValues(fila);
                        filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
            }
            return filas;
        }

        private void Ejecutar(string sql, IList<object> valores)
        {
            lock (Db)
            {
                Comando(sql, valores).ExecuteNonQuery();
            }
        }

        private int Registrar(string operacion, IEnumerable<object> datos)
        {
            lock (Db)
            {
                Ejecutar("INSERT INTO llamadas (operacion, datos) VALUES (@p1, @p2)", new object[] { operacion, string.Join("|", datos) });
                return (int)(long)new SqliteCommand("SELECT last_insert_rowid()", Db).ExecuteScalar();
            }
        }

        /// <summary>Filas de la consulta como XML de un DataTable con el nombre del proveedor.</summary>
        private string Xml(string tabla, string sql, IList<object> valores, int maximo, out int filas)
        {
            try
            {
                DataTable t = new DataTable(tabla);
                lock (Db)
                {
                    using (SqliteDataReader r = Comando(sql, valores).ExecuteReader())
                    {
                        t.Load(r);
                    }
                }
                while (maximo >= 0 && t.Rows.Count > maximo)
                {
                    t.Rows.RemoveAt(t.Rows.Count - 1);
                }
                filas = t.Rows.Count;
                StringWriter texto = new StringWriter();
                t.WriteXml(texto);
                return texto.ToString();
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        private string Xml(string tabla, string sql, params object[] valores)
        {
            int filas;
            return Xml(tabla, sql, valores, -1, out filas);
        }
        #endregion

        #region "Appserver"
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ErrorCount = 0;
            List<string> errores = new List<string>();
            foreach (XElement fila in XDocument.Parse((string)Delta).Root.Elements())
            {
                XElement[] columnas = fila.Elements().ToArray();
                string sql = "INSERT INTO " + ProviderName + " (" + string.Join(", ", columnas.Select(c => c.Name.LocalName)) +
                    ") VALUES (" + string.Join(", ", columnas.Select((c, i) => "@p" + (i + 1))) + ")";
                try
                {
                    Ejecutar(sql, columnas.Select(c => (object)c.Value).ToArray());
                }
                catch (SqliteException e)
                {
                    ErrorCount++;
                    errores.Add(e.Message);
                    if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                    {
                        break;
                    }
                }
            }
            return ErrorCount == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText;
            return Xml(ProviderName, sql, Params, Count, out RecsOut);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verificar();
            return string.Join("|", Data);
        }

        public object AS_GetProviderNames()
        {
            return Xml("Proveedores", "SELECT name FROM sqlite_master WHERE type = 'table'");
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Xml(ProviderName, "PRAGMA table_info(" + ProviderName + ")");
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Xml(ProviderName, "SELECT * FROM " + ProviderName + " WHERE rowid = @p1", Row);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                Ejecutar(CommandText, Params == null ? null : new object[] { Params });
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }
        #endregion

        #region "Metodos"
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave no informados";
                return 1;
            }
            iniciado = true;
            pDataOUT = new object[] { pDataIN[0], DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Verificar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", new object[] { pStCodProg });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => Filas("SELECT ruta FROM programas WHERE codigo = @p1", new[] { codigo })
                .Select(f => f[0]).FirstOrDefault()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Registrar("GenerarRMT", pDataIN);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = Filas((string)pDataIN[0], pDataIN.Skip(1).ToArray()).Cast<object>().ToArray();
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        public int procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = new object[] { Registrar("procesar", pDataIn) };
            pStError = "";
            return 0;
        }

        public int progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = null;
            pStError = "";
            List<object[]> filas = Filas("SELECT id, operacion, datos FROM llamadas WHERE id = @p1", pDataIn);
            if (filas.Count == 0)
            {
                pStError = "Proceso no encontrado";
                return 1;
            }
            pDataOut = new object[] { filas[0][0], filas[0][1], filas[0][2], 100 };
            return 0;
        }
        #endregion
    }
}
