// Stand-in for the application server, which can't be had here. It serves the contract from src/
// over net.tcp, one instance per session, backed by an in-memory SQLite database filled from
// AppServer.sql; each provider is a table of it. Start it as: mono AppServer.exe PORT
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using KNmLiptuBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Service : IKNmLiptuWCF
    {
        static SqliteConnection db;
        string user = "", company = "";

        static void Main(string[] args)
        {
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            Exec(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.sql")));
            string address = "net.tcp://localhost:" + args[0] + "/";
            ServiceHost host = new ServiceHost(typeof(Service));
            host.AddServiceEndpoint(typeof(IKNmLiptuWCF), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            // Mono's net.tcp listener can leave a connection unaccepted when it comes while the accept
            // path is still cold, until the next connection arrives. So the server calls itself once
            // before it says it listens, and each bare connection made while that call waits wakes the
            // listener up. That session stays open: the listener can lose a connection that comes while
            // another session is closing.
            IKNmLiptuWCF self = new KactusDiscovery.ServiceWrapper<IKNmLiptuWCF>("localhost", args[0]).Channel;
            Task warmUp = Task.Run(() => self.BuscarFechaServidor());
            while (!warmUp.Wait(500)) new TcpClient("localhost", int.Parse(args[0])).Close();
            Console.WriteLine("AppServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Runs sql with values bound in order to its '?'; a database error becomes a fault.</summary>
        static T Run<T>(string sql, object[] values, Func<SqliteDataReader, T> read)
        {
            lock (db)
                try
                {
                    using (SqliteCommand cmd = new SqliteCommand(sql, db))
                    {
                        foreach (object v in values) cmd.Parameters.Add(new SqliteParameter { Value = v });
                        using (SqliteDataReader r = cmd.ExecuteReader()) return read(r);
                    }
                }
                catch (SqliteException ex) { throw new FaultException(ex.Message); }
        }

        static int Exec(string sql, params object[] values) => Run(sql, values, r => r.RecordsAffected);

        static object[] Rows(string sql, params object[] values) => Run(sql, values, ReadRows);

        static object[] ReadRows(SqliteDataReader r)
        {
            List<object> rows = new List<object>();
            while (r.Read())
            {
                object[] row = new object[r.FieldCount];
                r.GetValues(row);
                rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
            }
            return rows.ToArray();
        }

        /// <summary>The data packet: the rows as DataTable.WriteXml writes them, with the schema.</summary>
        static string Packet(string name, string sql, object[] values, int count, out int recsOut)
        {
            DataTable table = Run(sql, values, r => { DataTable t = new DataTable(name); t.Load(r); return t; });
            while (count > -1 && table.Rows.Count > count) table.Rows.RemoveAt(count);
            recsOut = table.Rows.Count;
            StringWriter packet = new StringWriter();
            table.WriteXml(packet, XmlWriteMode.WriteSchema);
            return packet.ToString();
        }

        static string[] Columns(string provider) =>
            Run("SELECT * FROM [" + provider + "] LIMIT 0", new object[0], r => Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray());

        /// <summary>The packet of the provider's rows whose first column is one of keys.</summary>
        static string RowsByKey(string provider, object[] keys)
        {
            string sql = "SELECT * FROM [" + provider + "] WHERE [" + Columns(provider)[0] + "] IN (" + string.Join(",", keys.Select(k => "?")) + ")";
            return Packet(provider, sql, keys, -1, out int recsOut);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DataTable delta = new DataTable();
            delta.ReadXml(new StringReader((string)Delta));
            string[] columns = delta.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "]").ToArray();
            string sql = "INSERT OR REPLACE INTO [" + ProviderName + "] (" + string.Join(",", columns) + ") VALUES (" + string.Join(",", columns.Select(c => "?")) + ")";
            List<string> errors = new List<string>();
            foreach (DataRow row in delta.Rows)
            {
                try { Exec(sql, row.ItemArray); }
                catch (FaultException ex) { errors.Add(ex.Message); }
                if (MaxErrors != -1 && errors.Count > MaxErrors) break;
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = CommandText != "" ? CommandText : "SELECT * FROM [" + ProviderName + "]";
            return Packet(ProviderName, sql, Params, Count, out RecsOut);
        }

        public object AS_DataRequest(string ProviderName, object[] Data) => RowsByKey(ProviderName, Data);

        public object AS_GetProviderNames() =>
            string.Join("\n", Rows("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(r => ((object[])r)[0]));

        public object AS_GetParams(string ProviderName, ref object OwnerData) => string.Join("\n", Columns(ProviderName));

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) => RowsByKey(ProviderName, new[] { Row });

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) =>
            Exec(CommandText, Params as object[] ?? new[] { Params });

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            if (Rows("SELECT 1 FROM users WHERE user = ? AND password = ?", pDataIN).Length == 0)
            {
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public void ActualizarSalidas(string pStCodProg) => Exec("INSERT INTO exits VALUES (?, ?, ?, ?)", pStCodProg, user, company, DateTime.Now);

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p =>
            {
                object[] found = Rows("SELECT path FROM programs WHERE program = ?", p);
                return found.Length == 0 ? "" : (string)((object[])found[0])[0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams);
            }).ToArray<object>();
        }

        public int GenerarRMT(object[] pDataIN) => pDataIN.Length;

        public void AsignaEmpresa(object[] pDataIN) => company = Convert.ToString(pDataIN[0]);

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray(), r => r.FieldCount > 0 ? ReadRows(r) : new object[] { r.RecordsAffected });
                return 0;
            }
            catch (FaultException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
