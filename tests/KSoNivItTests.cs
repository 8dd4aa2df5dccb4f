/*
 * Drives a KSoNivIt client the way a COM program would, against one server process that xUnit
 * starts once through the class fixture and shares across all tests in this class. Connect only
 * points the client at the server; LogIn also logs in as "ana", which the server requires before
 * every call except ProgramLogin and BuscarFechaServidor. Results are checked both from what the
 * client hands back and from the lines the server prints, through ServerFixture.Printed. The
 * server keeps providers and params in memory across sessions, so most tests use a provider name
 * of their own.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace KSoNivItBD.Tests
{
    /// <summary>Each job of KSoNivIt as a COM program runs it, against the stand-in server.</summary>
    public class KSoNivItTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Kept so a test can read the server's printed lines or restart the process.
        /// </summary>
        readonly ServerFixture server;

        public KSoNivItTests(ServerFixture server)
        {
            this.server = server;
        }

        KSoNivIt Connect()
        {
            KSoNivIt client = new KSoNivIt();
            // The second argument becomes the service path in the address, so it must equal the
            // name ServerFixture gives the process, or no endpoint answers.
            client.Set_Appserver("localhost:" + server.Port, ServerFixture.Name);
            return client;
        }

        KSoNivIt LogIn()
        {
            KSoNivIt client = Connect();
            // Asserting code 0 here makes a failed login show up at once rather than as a later
            // refusal.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out object dataOut, out string error));
            return client;
        }

        [Fact]
        public void SetAppserver_BuildsANewChannelToTheGivenServer()
        {
            using KSoNivIt client = Connect();
            // Each login runs in its own server session, and the server puts that session's id
            // second in the login output.
            client.ProgramLogin(new object[] { "ana", "secreto" }, out object first, out string error);
            // Calling Set_Appserver again, even with the same address, gives a new session id, and
            // the server must print the first session's closing within ten seconds.
            client.Set_Appserver("localhost:" + server.Port, ServerFixture.Name);
            client.ProgramLogin(new object[] { "ana", "secreto" }, out object second, out error);
            Assert.NotEqual(((object[])first)[1], ((object[])second)[1]);
            Assert.True(SpinWait.SpinUntil(() => server.Printed("Sesión cerrada " + ((object[])first)[1]), TimeSpan.FromSeconds(10)));

            // Nothing listens on port 1, so the login fails, and the test expects the failure as a
            // COMException.
            client.Set_Appserver("localhost:1", ServerFixture.Name);
            Assert.Throws<COMException>(() => client.ProgramLogin(new object[] { "ana", "secreto" }, out first, out error));
        }

        [Fact]
        public void ProgramLogin_HandsBackCodeOutputAndError()
        {
            using KSoNivIt client = Connect();
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out object dataOut, out string error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.Equal("", error);

            // An empty password comes back as code 1 with the server's text, not as an exception;
            // a lone string instead of an array throws.
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario o clave vacíos", error);
            Assert.Throws<COMException>(() => client.ProgramLogin("ana", out dataOut, out error));

            // The right port with a wrong service name reaches no endpoint and also throws.
            client.Set_Appserver("localhost:" + server.Port, "Otro");
            Assert.Throws<COMException>(() => client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
        }

        [Fact]
        public void Generic_SendsDBNullAsEmptyStringAndArraysAsTheyAre()
        {
            using KSoNivIt client = LogIn();
            // DBNull reaches the server as a one-element array holding an empty string; the server
            // echoes its input and returns its length, giving 1 and {""}.
            Assert.Equal(1, client.Generic(DBNull.Value, out object dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(2, client.Generic(new object[] { 7, "x" }, out dataOut));
            Assert.Equal(new object[] { 7, "x" }, dataOut);
        }

        [Fact]
        public void ASGetProviderNames_ListsTheProviders()
        {
            using KSoNivIt client = LogIn();
            object ownerData = null;
            // ApplyUpdates creates the provider on the server; Contains is used because the shared
            // server also lists other tests' providers.
            client.AS_ApplyUpdates("Nombres", "fila", 0, out int errorCount, ref ownerData);
            Assert.Contains("Nombres", (object[])client.AS_GetProviderNames());
        }

        [Fact]
        public void ASGetRecords_WrapsParamsAndClearsThem()
        {
            using KSoNivIt client = LogIn();
            object ownerData = null;
            // The two updates append "uno" then "dos" to this provider's rows.
            client.AS_ApplyUpdates("Registros", "uno", 0, out int errorCount, ref ownerData);
            client.AS_ApplyUpdates("Registros", "dos", 0, out errorCount, ref ownerData);

            object parameters = DBNull.Value;
            // Count -1 reaches the server's Take as int.MaxValue, so both rows come back and
            // recsOut is 2.
            Assert.Equal(new object[] { "uno", "dos" }, client.AS_GetRecords("Registros", -1, out int recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            // Afterwards the ref argument holds an empty string, while the server kept the DBNull
            // as {""}, as AS_GetParams shows.
            Assert.Equal("", parameters);
            Assert.Equal(new object[] { "" }, client.AS_GetParams("Registros", ref ownerData));

            // A single value is sent wrapped in an array, and Count 1 keeps only the first row.
            parameters = 5;
            Assert.Equal(new object[] { "uno" }, client.AS_GetRecords("Registros", 1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { 5 }, client.AS_GetParams("Registros", ref ownerData));
        }

        [Fact]
        public void ASApplyUpdates_NullAnswerBecomesDBNull()
        {
            using KSoNivIt client = LogIn();
            object ownerData = null;
            // The server answers null, and the client turns that into DBNull.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Cambios", new object[] { 1, "a" }, 0, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void ASDataRequest_SendsDBNullAsEmptyStringAndArraysAsTheyAre()
        {
            using KSoNivIt client = LogIn();
            // DBNull arrives as {""}, as in Generic, and the server echoes whatever it got.
            Assert.Equal(new object[] { "" }, client.AS_DataRequest("Datos", DBNull.Value));
            Assert.Equal(new object[] { 3, "b" }, client.AS_DataRequest("Datos", new object[] { 3, "b" }));
        }

        [Fact]
        public void ASGetParams_ReturnsAnArrayAsItWasSent()
        {
            using KSoNivIt client = LogIn();
            object ownerData = null;
            // The server's AS_GetRecords refuses a provider with no rows, so one row is added
            // first.
            client.AS_ApplyUpdates("Parametros", "fila", 0, out int errorCount, ref ownerData);
            object parameters = new object[] { 1, "c" };
            // An array parameter is stored as sent, with no second wrapping.
            client.AS_GetRecords("Parametros", -1, out int recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal(new object[] { 1, "c" }, client.AS_GetParams("Parametros", ref ownerData));
        }

        [Fact]
        public void ASRowRequest_SendsTheRow()
        {
            using KSoNivIt client = LogIn();
            object ownerData = null;
            // The server echoes the row unchanged, whatever the RequestType.
            Assert.Equal(new object[] { "fila", 4 }, client.AS_RowRequest("Filas", new object[] { "fila", 4 }, 1, ref ownerData));
        }

        [Fact]
        public void ASExecute_SendsCommandAndParams()
        {
            using KSoNivIt client = LogIn();
            object parameters = new object[] { "d" }, ownerData = null;
            client.AS_Execute("Ejecutar", "UPDATE", ref parameters, ref ownerData);
            // Printed matches by prefix against the line the server wrote for this call.
            Assert.True(server.Printed("AS_Execute Ejecutar UPDATE"));
            // The server keeps the params under the provider name, so AS_GetParams reads back what
            // AS_Execute sent.
            Assert.Equal(new object[] { "d" }, client.AS_GetParams("Ejecutar", ref ownerData));
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerDateWithoutLogin()
        {
            using KSoNivIt client = Connect();
            // No login happens here, since the server answers this call without its session check;
            // the one-minute window relies on client and server sharing this machine's clock.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_SendsTheProgramCode()
        {
            using KSoNivIt client = LogIn();
            client.ActualizarSalidas("PRG01");
            Assert.True(server.Printed("ActualizarSalidas PRG01"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsTheServerArray()
        {
            using KSoNivIt client = LogIn();
            // The server appends ".exe" to each entry and prints the three strings joined by
            // spaces.
            client.BuscarPathProgramaArreglo(new object[] { "nomina", "personal" }, "p", "A", "ana", out object dataOut);
            Assert.Equal(new object[] { "nomina.exe", "personal.exe" }, dataOut);
            Assert.True(server.Printed("BuscarPathProgramaArreglo p A ana"));
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServerNumber()
        {
            using KSoNivIt client = LogIn();
            // The server answers with the array's length, 3 here.
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_SendsTheArray()
        {
            using KSoNivIt client = LogIn();
            // The server prints the array's elements joined by spaces.
            client.AsignaEmpresa(new object[] { "EMP", 9 });
            Assert.True(server.Printed("AsignaEmpresa EMP 9"));
        }

        [Fact]
        public void EjecutarSQL_HandsBackCodeOutputAndError()
        {
            using KSoNivIt client = LogIn();
            // A non-empty SQL text is echoed with code 0; an empty first element gives code 1 and
            // an error text instead of an exception.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Texto SQL vacío", error);
        }

        [Fact]
        public void LostConnection_ASCallsReconnectAndLogInAgain_OthersFail()
        {
            using KSoNivIt client = LogIn();
            // This first call succeeds, so the client already has a working channel when the
            // server goes away.
            client.AS_GetProviderNames();
            // Restarting replaces the process on the same port: its sessions, providers and params
            // are gone.
            server.Dispose();
            server.Start();

            // After the restart, Generic fails with a COMException whose text includes the
            // inactivity message, and AS_Execute fails as well.
            COMException lost = Assert.Throws<COMException>(() => client.Generic(DBNull.Value, out object dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", lost.Message);
            object parameters = "", ownerData = null;
            Assert.Throws<COMException>(() => client.AS_Execute("Ejecutar", "UPDATE", ref parameters, ref ownerData));
            // AS_GetProviderNames succeeds; the new process refuses Generic without a login, so
            // Generic then returning 1 shows the client has logged in again by itself.
            Assert.IsType<object[]>(client.AS_GetProviderNames());
            Assert.Equal(1, client.Generic(DBNull.Value, out object afterReconnect));
        }

        [Fact]
        public void ServiceFault_BecomesCOMExceptionWithItsText()
        {
            using KSoNivIt client = LogIn();
            object parameters = "", ownerData = null;
            // The FaultException text from the server reaches the caller unchanged as the
            // COMException message.
            COMException fault = Assert.Throws<COMException>(() => client.AS_GetRecords("Desconocido", -1, out int recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Proveedor desconocido: Desconocido", fault.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KSoNivIt client = LogIn();
            // BuscarFechaServidor needs no login, so this failure comes from the disposed channel
            // itself.
            client.Dispose();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
