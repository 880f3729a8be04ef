/*
 * xUnit tests that run KNmLaumt against AppServerService over net.tcp on loopback. xUnit creates a
 * new instance of the class for every test, so the constructor starts a host and points the bridge
 * at it. Each test logs in through the bridge, then calls it through its own members or through
 * its IAppServer view. It compares each answer with what the server computes from the arguments
 * and from the session. RestartServer puts a new host on the same port, and the restart tests
 * check which calls still succeed after that and which fail with a message.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Midas;
using Xunit;

using AppServer;
using KNmLaumtBD;

namespace KNmLaumtBD.Tests
{
    /// <summary>
    /// Each test gets its own stand-in server on its own loopback port, and a KNmLaumt set to it as
    /// the COM client sets it.
    /// </summary>
    public class KNmLaumtTests : IDisposable
    {
        const string Service = "KNmLaumtWCF";
        /// <summary>
        /// nextPort is static and shared by every instance. Interlocked.Increment gives each
        /// instance its own port even when tests run in parallel: the first gets 18621, the next
        /// 18622.
        /// </summary>
        static int nextPort = 18620;
        readonly int port = Interlocked.Increment(ref nextPort);
        readonly string Provider;
        readonly KNmLaumt laumt = new KNmLaumt();
        ServiceHost host;

        public KNmLaumtTests()
        {
            // The provider name carries the port because the server keeps its tables in static
            // dictionaries shared by every host in this process. Rows from one test therefore
            // never show up in another.
            Provider = "Ciudades" + port;
            host = AppServerService.Start(port, Service);
            laumt.Set_Appserver("127.0.0.1:" + port, Service);
        }

        public void Dispose()
        {
            // Abort ends the host at once instead of waiting for open sessions to close.
            host.Abort();
        }

        void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, laumt.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        }

        void RestartServer()
        {
            // The new host on the same port has no sessions, so the user that the old session held
            // is gone, while the static tables survive.
            host.Close();
            host = AppServerService.Start(port, Service);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheUserOrRefusesAnEmptyOne()
        {
            object dataOut;
            string error;
            Assert.Equal(1, laumt.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Login refused: no user was given", error);
            Assert.Equal(0, laumt.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);

            RestartServer();
            // The new host would accept "ana", so this expected 1 cannot be the server's refusal
            // of an empty user. It is what the test expects the bridge to return after its old
            // session was lost.
            Assert.Equal(1, laumt.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        }

        [Fact]
        public void ProviderCalls_ReachTheServersTable()
        {
            Login();
            IAppServer provider = laumt;
            int errorCount, recsOut;
            object ownerData = null;
            object delta = new object[] { new object[] { 1, "Bogota" }, new object[] { 2, "Cali" } };
            // The server returns null here, and the test expects the bridge to hand that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, provider.AS_ApplyUpdates(Provider, delta, 0, out errorCount, ref ownerData));

            object parameters = DBNull.Value;
            Assert.Equal(delta, provider.AS_GetRecords(Provider, -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Contains(Provider, ((string)provider.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { 2, "Cali" }, provider.AS_RowRequest(Provider, 1, 0, ref ownerData));
            // The server answers with the row count followed by the data array. DBNull.Value is
            // expected to arrive as one empty-string element, which gives { 2, "" }.
            Assert.Equal(new object[] { 2, "" }, provider.AS_DataRequest(Provider, DBNull.Value));

            object executeParams = new object[] { "codigo", 3 };
            provider.AS_Execute(Provider, "", ref executeParams, ref ownerData);
            // AS_Execute stores the params for the provider, and AS_GetParams returns the params
            // stored last.
            Assert.Equal(executeParams, provider.AS_GetParams(Provider, ref ownerData));
        }

        [Fact]
        public void ProgramServices_ReachTheSession()
        {
            Login();
            DateTime before = DateTime.Now;
            // Server and test share one clock and one process, so the server time must fall within
            // a second either side of the call.
            Assert.InRange(laumt.BuscarFechaServidor(), before.AddSeconds(-1), DateTime.Now.AddSeconds(1));

            object dataOut;
            laumt.AsignaEmpresa(new object[] { "EMP01" });
            laumt.ActualizarSalidas("NM001");
            laumt.ActualizarSalidas("NM002");
            Assert.Equal(0, laumt.Generic(new object[] { "x" }, out dataOut));
            // Generic prefixes the input with the session's user, its company and the comma-joined
            // programs that ActualizarSalidas recorded.
            Assert.Equal(new object[] { "ana", "EMP01", "NM001,NM002", "x" }, dataOut);

            laumt.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "p=1", "A", "ana", out dataOut);
            // Each path is "/" + user type + "/" + user code + "/" + program + "?" + params, for
            // example "/A/ana/NM001?p=1".
            Assert.Equal(new object[] { "/A/ana/NM001?p=1", "/A/ana/NM002?p=1" }, dataOut);
            // GenerarRMT returns the number of input elements, 3 here.
            Assert.Equal(3, laumt.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheServersAnswer()
        {
            Login();
            object dataOut;
            string error;
            // Longer than the default 8 KB string quota.
            string statement = "UPDATE Ciudades SET Nombre = '" + new string('x', 9000) + "'";
            Assert.Equal(0, laumt.EjecutarSQL(new object[] { statement }, out dataOut, out error));
            // The third element is pDataIN.Length, 1 here, and the statement comes back whole
            // despite its size.
            Assert.Equal(new object[] { "ana", statement, 1 }, dataOut);
        }

        [Fact]
        public void ServerRestart_ReconnectsAndReplaysTheLogin()
        {
            Login();
            RestartServer();
            int recsOut;
            object parameters = DBNull.Value, ownerData = null;
            // A call on a new session faults unless ProgramLogin ran on it first. The empty answer
            // here, and "ana" as the user below, mean the test expects the bridge to log in again
            // by itself after each restart.
            Assert.Empty((object[])((IAppServer)laumt).AS_GetRecords(Provider, -1, out recsOut, 0, "", ref parameters, ref ownerData));

            RestartServer();
            object dataOut;
            string error;
            Assert.Equal(0, laumt.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            Login();
            laumt.Dispose();
            // After Dispose, a call is expected to throw COMException instead of reaching the
            // server.
            Assert.Throws<COMException>(() => laumt.BuscarFechaServidor());
        }

        [Fact]
        public void AS_GetRecords_SendsParamsAsAnArrayAndClearsThem()
        {
            Login();
            IAppServer provider = laumt;
            int recsOut;
            object ownerData = null;
            // Each case pairs the params that are sent with what the server should store.
            // DBNull.Value becomes { "" }, a scalar 5 becomes { 5 }, and an array stays as it is.
            object[][] cases = { new object[] { DBNull.Value, new object[] { "" } }, new object[] { 5, new object[] { 5 } }, new object[] { new object[] { 1, "a" }, new object[] { 1, "a" } } };
            foreach (object[] item in cases)
            {
                object parameters = item[0];
                provider.AS_GetRecords(Provider, -1, out recsOut, 0, "", ref parameters, ref ownerData);
                // Whatever params go in, the ref argument comes back as an empty string.
                Assert.Equal("", parameters);
                Assert.Equal(item[1], provider.AS_GetParams(Provider, ref ownerData));
            }
        }

        [Fact]
        public void CallBeforeLogin_GivesTheServersFaultText()
        {
            COMException e = Assert.Throws<COMException>(() => laumt.BuscarFechaServidor());
            // The text of the server's FaultException is expected to arrive unchanged as the
            // COMException message.
            Assert.Equal("Log in first: call ProgramLogin before BuscarFechaServidor", e.Message);
        }

        [Fact]
        public void WrongInputTypes_ThrowInvalidCast()
        {
            Login();
            // A string where an array is needed throws InvalidCastException straight from
            // AS_DataRequest. From BuscarPathProgramaArreglo it arrives as a COMException whose
            // message names that exception.
            Assert.Throws<InvalidCastException>(() => laumt.AS_DataRequest(Provider, "texto"));
            object dataOut;
            COMException e = Assert.Throws<COMException>(() => laumt.BuscarPathProgramaArreglo("texto", "", "", "", out dataOut));
            Assert.Contains("InvalidCastException", e.Message);
        }

        [Fact]
        public void ServerRestart_WithoutReconnect_GivesTheInactivityMessage()
        {
            Login();
            RestartServer();
            COMException e = Assert.Throws<COMException>(() => laumt.AS_GetProviderNames());
            // In this test a call made after a restart is expected to fail, and its message must
            // contain this inactivity text.
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }
    }
}
