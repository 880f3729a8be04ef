// Stand-in for the application server that KNmLaumt talks to over WCF. It is no business server
// and has no database: it keeps its tables in memory and computes every answer from the arguments
// and the session, so that each call of the bridge can run here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

using KactusDiscovery;
using KNmLaumtBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmLaumtWCF
    {
        /// <summary>
        /// The provider tables (rows of object[]) and their last params, shared by all sessions for
        /// the life of the server.
        /// </summary>
        static readonly Dictionary<string, List<Object[]>> tables = new Dictionary<string, List<Object[]>>();
        static readonly Dictionary<string, object> providerParams = new Dictionary<string, object>();

        String user;
        String company = "";
        readonly List<String> programsLeft = new List<String>();

        public static ServiceHost Start(int port, string name)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmLaumtWCF), ServiceWrapper<IKNmLaumtWCF>.CreateBinding(), "net.tcp://127.0.0.1:" + port + "/" + name);
            KnownTypesSerializerBehavior.Apply(endpoint);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            string name = args.Length > 1 ? args[1] : "KNmLaumtWCF";
            ServiceHost host = Start(port, name);
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        void CheckLogin(string operation)
        {
            if (user == null)
                throw new FaultException("Log in first: call ProgramLogin before " + operation);
        }

        static List<Object[]> Table(string ProviderName)
        {
            List<Object[]> rows;
            if (!tables.TryGetValue(ProviderName, out rows))
                tables[ProviderName] = rows = new List<Object[]>();
            return rows;
        }

        #region AppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin("AS_ApplyUpdates");
            lock (tables)
                Table(ProviderName).AddRange(((Object[])Delta).Cast<Object[]>());
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin("AS_GetRecords");
            lock (tables)
            {
                providerParams[ProviderName] = Params;
                List<Object[]> rows = Table(ProviderName);
                Object[] result = (Count == -1 ? rows : rows.Take(Count)).ToArray<object>();
                RecsOut = result.Length;
                return result;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin("AS_DataRequest");
            lock (tables)
                return new object[] { Table(ProviderName).Count }.Concat(Data).ToArray();
        }

        public object AS_GetProviderNames()
        {
            CheckLogin("AS_GetProviderNames");
            lock (tables)
                return String.Join(",", tables.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin("AS_GetParams");
            lock (tables)
            {
                object value;
                providerParams.TryGetValue(ProviderName, out value);
                return value;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin("AS_RowRequest");
            lock (tables)
                return Table(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin("AS_Execute");
            lock (tables)
                providerParams[ProviderName] = Params;
        }

        #endregion

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new Object[0];
            pStError = "";
            String name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as String : null;
            if (String.IsNullOrEmpty(name))
            {
                pStError = "Login refused: no user was given";
                return 1;
            }
            user = name;
            pDataOUT = new Object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin("Generic");
            pDataOUT = new Object[] { user, company, String.Join(",", programsLeft) }.Concat(pDataIN).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin("ActualizarSalidas");
            programsLeft.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(program => (object)("/" + pStTipUsua + "/" + pStCodUsua + "/" + program + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin("AsignaEmpresa");
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin("EjecutarSQL");
            pDataOUT = new Object[0];
            pStError = "";
            String statement = Convert.ToString(pDataIN[0]);
            if (statement.Trim().Length == 0)
            {
                pStError = "No SQL statement was given";
                return 1;
            }
            pDataOUT = new Object[] { user, statement, pDataIN.Length };
            return 0;
        }
    }
}
