using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using Kactus.Gateway;
using Xunit;

namespace Gateway.Tests
{
    /// <summary>
    /// The gateway as a client creates it, against the stand-in application server started in-process.
    /// </summary>
    public class AppServerGatewayTests : IDisposable
    {
        /// <summary>
        /// The tests match this text with Contains in the COMException message, both after a
        /// timeout and after a dropped connection.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado";
        private readonly StandInServer server = new StandInServer();
        private readonly int port;
        private readonly AppServerGateway gateway = new AppServerGateway();
        private object dataOut;
        private string error;
        private object ownerData = "owner";

        public AppServerGatewayTests()
        {
            // Port 0 lets the listener pick a free port. The port is kept so that LoseConnection
            // and the reconnect in the Dispose test can reuse the same address.
            port = server.Start(0);
            gateway.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            gateway.Dispose();
            server.Stop();
        }

        private void LogIn()
        {
            Assert.Equal(0, gateway.ProgramLogin(new object[] { "USER" }, out dataOut, out error));
        }

        private void LoseConnection()
        {
            // Stop closes the listener and every open TcpClient, so the gateway's session is gone.
            // Restarting on the same port lets a fresh connection to the same address succeed.
            server.Stop();
            server.Start(port);
        }

        private void TimeOutCalls()
        {
            // The stand-in prints each call before it answers, so holding the console for a second
            // holds the next reply back past the channel's timeout; a resent call would be answered.
            IContextChannel channel = (IContextChannel)typeof(AppServerGateway).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gateway);
            // The field is read by its private name "com", so renaming that field in
            // AppServerGateway breaks these tests. The 100 ms timeout stays in force for the rest
            // of the test.
            channel.OperationTimeout = TimeSpan.FromMilliseconds(100);
            ManualResetEventSlim held = new ManualResetEventSlim();
            new Thread(() => { lock (Console.Out) { held.Set(); Thread.Sleep(1000); } }).Start();
            // Waiting for the flag ensures the other thread holds the lock before the test makes
            // its call. Otherwise the reply could slip through in time.
            held.Wait();
        }

        [Fact]
        public void Connect_OpensASessionAndAPortWithoutServerRefusesTheLogin()
        {
            LogIn();
            // One open session shows the login opened exactly one connection.
            Assert.Equal(1, server.Sessions);

            AppServerGateway nowhere = new AppServerGateway();
            nowhere.Set_Appserver("localhost", "1");
            // Nothing listens on port 1, so the gateway is expected to return 1 with an error text
            // rather than throw.
            Assert.Equal(1, nowhere.ProgramLogin(new object[] { "USER" }, out dataOut, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void ProgramLogin_ReturnsZeroAndRefusesAnEmptyUserWithTheServerText()
        {
            Assert.Equal(1, gateway.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Usuario no informado", error);

            LogIn();
            Assert.Equal(new object[] { "USER" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Errors_AServerFaultBecomesACOMExceptionWithItsText()
        {
            COMException ex = Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
            Assert.Contains("La sesión no ha iniciado", ex.Message);
            Assert.Throws<COMException>(() => gateway.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_SendsNullCommandAsEmptyAndWrapsParams()
        {
            LogIn();
            int recsOut;
            object parameters = DBNull.Value;
            object result = gateway.AS_GetRecords("dspClientes", 5, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { "dspClientes", "", new object[] { "" } }, result);
            Assert.Equal(5, recsOut);
            // In both calls, parameters is expected to be "" afterwards, whatever was sent.
            Assert.Equal("", parameters);

            parameters = new object[] { "A", 1 };
            result = gateway.AS_GetRecords("dspClientes", 5, out recsOut, 0, "SELECT 1", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "dspClientes", "SELECT 1", new object[] { "A", 1 } }, result);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDBNullForANullResultAndIsNotResentAfterATimeout()
        {
            LogIn();
            int errorCount;
            Assert.Equal(DBNull.Value, gateway.AS_ApplyUpdates("dspClientes", new object[] { "delta" }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            TimeOutCalls();
            // A resent call would be answered once the console is released, so getting the
            // Inactivity error shows that AS_ApplyUpdates was not retried.
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => gateway.AS_ApplyUpdates("dspClientes", new object[] { "delta" }, -1, out errorCount, ref ownerData)).Message);
        }

        [Fact]
        public void AS_Execute_ReachesTheServer()
        {
            LogIn();
            object parameters = new object[] { 1 };
            gateway.AS_Execute("dspBorrar", "DELETE FROM T", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "dspBorrar" }, gateway.AS_GetProviderNames());
        }

        [Fact]
        public void ProviderRequests_ReturnTheServerAnswers()
        {
            LogIn();
            Assert.Equal(new object[] { "" }, gateway.AS_DataRequest("dspA", DBNull.Value));
            Assert.Equal(new object[] { "x", 2 }, gateway.AS_DataRequest("dspA", new object[] { "x", 2 }));
            Assert.Equal("owner", gateway.AS_GetParams("dspB", ref ownerData));
            Assert.Equal("row", gateway.AS_RowRequest("dspC", "row", 1, ref ownerData));
            // Names come back in the order of first use: dspA, then dspB, then dspC.
            Assert.Equal(new object[] { "dspA", "dspB", "dspC" }, gateway.AS_GetProviderNames());
        }

        [Fact]
        public void Generic_SendsDBNullAsOneEmptyString()
        {
            LogIn();
            Assert.Equal(1, gateway.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(2, gateway.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerDate()
        {
            LogIn();
            Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramCalls_ReachTheServer()
        {
            LogIn();
            gateway.ActualizarSalidas("PROG01");
            gateway.BuscarPathProgramaArreglo(new object[] { "PROG01" }, "p", "T", "USER", out dataOut);
            Assert.Equal(new object[] { new object[] { "PROG01" }, "p", "T", "USER" }, dataOut);
            Assert.Equal(3, gateway.GenerarRMT(new object[] { "T1", "T2", "T3" }));
            gateway.AsignaEmpresa(new object[] { "EMP01" });
        }

        [Fact]
        public void SqlProcessAndCount_ReturnTheServerAnswersAndSqlIsNotResentAfterATimeout()
        {
            LogIn();
            object[] input = { "SELECT 1", 7 };
            // Echo returns the length of the input, 2, and sends the input back unchanged.
            Assert.Equal(2, gateway.EjecutarSQL(input, out dataOut, out error));
            Assert.Equal(input, dataOut);
            Assert.Equal(2, gateway.Procesar(input, out dataOut, out error));
            Assert.Equal(input, dataOut);
            Assert.Equal(2, gateway.GenerarCount(input, out dataOut, out error));
            Assert.Equal(input, dataOut);
            Assert.Equal("", error);

            TimeOutCalls();
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => gateway.EjecutarSQL(input, out dataOut, out error)).Message);
        }

        [Fact]
        public void LostConnection_RetryingCallsConnectLogInAgainAndReturnTheResult()
        {
            LogIn();
            int count;
            object parameters = "x";

            LoseConnection();
            // The dropped session must be replaced by a new connection and a new login before the
            // result arrives. The "x" parameter comes back wrapped as a one-element array.
            Assert.Equal(new object[] { "dspA", "", new object[] { "x" } }, gateway.AS_GetRecords("dspA", 1, out count, 0, "", ref parameters, ref ownerData));
            LoseConnection();
            Assert.Equal(DBNull.Value, gateway.AS_ApplyUpdates("dspA", "delta", 0, out count, ref ownerData));
            LoseConnection();
            Assert.Equal(1, gateway.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // Each LoseConnection drops every session, so one open session at the end means the
            // last reconnect left no extra sessions behind.
            Assert.Equal(1, server.Sessions);
        }

        [Fact]
        public void LostConnection_OtherCallsReportIt()
        {
            LogIn();
            LoseConnection();
            // Generic and BuscarFechaServidor are expected to throw rather than reconnect.
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => gateway.Generic(new object[] { 1 }, out dataOut)).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => gateway.BuscarFechaServidor()).Message);
            object parameters = "";
            Assert.Throws<COMException>(() => gateway.AS_Execute("dspA", "", ref parameters, ref ownerData));
            // Procesar reports the lost connection differently: it returns 0 and fills error
            // instead of throwing.
            Assert.Equal(0, gateway.Procesar(new object[] { 1 }, out dataOut, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void Dispose_EndsTheSessionAndAbortsAFaultedChannel()
        {
            LogIn();
            gateway.Dispose();
            SpinWait.SpinUntil(() => server.Sessions == 0, 5000);
            Assert.Equal(0, server.Sessions);

            // The gateway is expected to work again after Dispose once it is pointed at the
            // server.
            gateway.Set_Appserver("localhost", port.ToString());
            LogIn();
            LoseConnection();
            // The first call on the dropped connection leaves the channel open; the second faults it.
            Assert.Throws<COMException>(() => gateway.Generic(new object[] { 1 }, out dataOut));
            Assert.Throws<COMException>(() => gateway.Generic(new object[] { 1 }, out dataOut));
            // The test passes only if Dispose does not throw on the channel the previous call
            // faulted.
            gateway.Dispose();
        }
    }
}
