using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KNmLiptuBD;
using Xunit;

/// <summary>
/// Each test runs against its own stand-in server, a separate process on a free port of localhost, as
/// Mono's net.tcp listener can lose a connection that comes while another session is closing.
/// </summary>
public class KNmLiptuTests : IDisposable
{
    readonly string port;
    Process server;

    public KNmLiptuTests()
    {
        // Port 0 makes the system choose an unused port. The listener is stopped at once so that
        // the server process can bind the same number.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
        free.Stop();
        StartServer();
    }

    void StartServer()
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
        // Runs the server under mono with the port as its only argument. Standard output is
        // redirected so that the next line can wait on it.
        server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
        // Blocks until the server prints its first line. The server prints that line only after
        // its own warm-up call has gone through, so no test connects before the listener accepts
        // connections.
        server.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        server.Kill();
        // Waiting for the exit makes sure the old process is gone before a later StartServer, as
        // in the reconnect test, starts a new one on the same port.
        server.WaitForExit();
    }

    KNmLiptu Login()
    {
        KNmLiptu client = new KNmLiptu();
        client.Set_Appserver("localhost", port);
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out object dataOut, out string error));
        // On success the server sets pDataOUT to an array whose single item is the user name.
        Assert.Equal(new object[] { "ana" }, (object[])dataOut);
        return client;
    }

    [Fact]
    public void LoginSucceedsAndARefusedOneGivesTheServersText()
    {
        Login();
        KNmLiptu client = new KNmLiptu();
        client.Set_Appserver("localhost", port);
        // With a wrong password the server's users query finds no row, so it returns 1 with its
        // own message, which must reach the caller unchanged.
        Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "mala" }, out object dataOut, out string error));
        Assert.Equal("Usuario o clave incorrectos", error);
    }

    [Fact]
    public void GetRecordsByProviderAndByCommandTextWithParams()
    {
        KNmLiptu client = Login();
        object parameters = DBNull.Value, owner = null;
        // Count 2 makes Packet drop every row from index 2 on, so RecsOut is 2 and the third item
        // is left out.
        string packet = (string)client.AS_GetRecords("items", 2, out int recsOut, 0, null, ref parameters, ref owner);
        Assert.Equal(2, recsOut);
        Assert.Contains("<name>Lapiz</name>", packet);
        Assert.DoesNotContain("Borrador", packet);

        parameters = new object[] { 1 };
        // With a command text, the server runs it as written and binds the parameters in order to
        // its '?'. With 1 as the bound value, only the item priced under 1 comes back.
        packet = (string)client.AS_GetRecords("items", -1, out recsOut, 0, "SELECT name FROM items WHERE price < ?", ref parameters, ref owner);
        Assert.Equal(1, recsOut);
        Assert.Contains("<name>Borrador</name>", packet);
        // The test expects the ref parameters to hold an empty string after the call.
        Assert.Equal("", parameters);
    }

    [Fact]
    public void ApplyUpdatesWritesRowsAndCountsTheFailedOnes()
    {
        KNmLiptu client = Login();
        object parameters = "", owner = null;
        // Count 0 makes Packet remove every row, so the packet carries the schema and no rows.
        // Each string.Format then adds a row element before the closing NewDataSet tag to build a
        // delta.
        string packet = (string)client.AS_GetRecords("items", 0, out int recsOut, 0, "", ref parameters, ref owner);
        string row = "<items><id>{0}</id><name>{1}</name><price>{2}</price></items></NewDataSet>";
        string delta = packet.Replace("</NewDataSet>", string.Format(row, 40, "Regla", 2));
        // When no row fails, the server returns null, and the test expects that null to come back
        // as DBNull.Value.
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("items", delta, -1, out int errors, ref owner));
        Assert.Equal(0, errors);
        Assert.Contains("<name>Regla</name>", (string)client.AS_RowRequest("items", 40, 0, ref owner));

        // The delta still holds row 40, so INSERT OR REPLACE writes it again without error. The
        // new row 41 with price -3 is refused, and only that failure is counted, so ErrorCount is
        // 1.
        delta = delta.Replace("</NewDataSet>", string.Format(row, 41, "Tijera", -3));
        Assert.Contains("CHECK", (string)client.AS_ApplyUpdates("items", delta, -1, out errors, ref owner));
        Assert.Equal(1, errors);
    }

    [Fact]
    public void ExecuteRunsAStatementWithItsParams()
    {
        KNmLiptu client = Login();
        // A single value that is not an array is bound as the only parameter, so 50 fills the one
        // '?' and becomes the id.
        object parameters = 50, owner = null;
        client.AS_Execute("items", "INSERT INTO items VALUES (?, 'Goma', 1)", ref parameters, ref owner);
        Assert.Contains("<name>Goma</name>", (string)client.AS_RowRequest("items", 50, 0, ref owner));
    }

    [Fact]
    public void ProviderNamesAndParams()
    {
        KNmLiptu client = Login();
        object owner = null;
        // Table names come from sqlite_master ordered by name and joined with newlines.
        // AS_GetParams joins the column names of one table the same way.
        Assert.Equal("exits\nitems\nprograms\nusers", client.AS_GetProviderNames());
        Assert.Equal("id\nname\nprice", client.AS_GetParams("items", ref owner));
    }

    [Fact]
    public void RowAndDataRequestsGiveTheRowsOfTheirKeys()
    {
        KNmLiptu client = Login();
        object owner = null;
        string packet = (string)client.AS_RowRequest("items", 2, 0, ref owner);
        Assert.Contains("<name>Cuaderno</name>", packet);
        Assert.DoesNotContain("Lapiz", packet);

        // Rows are chosen by their first column, here ids 1 and 3. A DBNull.Value key list must
        // give a packet with no item rows.
        packet = (string)client.AS_DataRequest("items", new object[] { 1, 3 });
        Assert.Contains("<name>Lapiz</name>", packet);
        Assert.Contains("<name>Borrador</name>", packet);
        Assert.DoesNotContain("Cuaderno", packet);
        Assert.DoesNotContain("<items>", (string)client.AS_DataRequest("items", DBNull.Value));
    }

    [Fact]
    public void GenericReturnsTheSessionsUserAndCompany()
    {
        KNmLiptu client = Login();
        client.AsignaEmpresa(new object[] { "ACME" });
        Assert.Equal(0, client.Generic(DBNull.Value, out object dataOut));
        // The server returns the session's user and company followed by the input items. The test
        // expects DBNull.Value input to yield one empty string.
        Assert.Equal(new object[] { "ana", "ACME", "" }, (object[])dataOut);
    }

    [Fact]
    public void ServerDateIsNow()
    {
        // A one-minute window on each side covers the time the call takes.
        Assert.InRange(Login().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ExitsAreRecordedWithTheSessionsUserAndCompany()
    {
        KNmLiptu client = Login();
        client.AsignaEmpresa(new object[] { "ACME" });
        // The exit row stores the program, the session's user and company, and the time.
        // EjecutarSQL reads it back with the program bound to '?'.
        client.ActualizarSalidas("PERSONAL");
        client.EjecutarSQL(new object[] { "SELECT user, company FROM exits WHERE program = ?", "PERSONAL" }, out object rows, out string error);
        Assert.Equal(new object[] { "ana", "ACME" }, ((object[])rows)[0]);
    }

    [Fact]
    public void ProgramPathsGetTheParamsAndUnknownOnesAreEmpty()
    {
        Login().BuscarPathProgramaArreglo(new object[] { "NOMINA", "OTRO" }, "/a", "1", "ana", out object paths);
        // A known program gets its stored path, a space and the params. An unknown program gets an
        // empty string without the params.
        Assert.Equal(new object[] { "C:\\Kactus\\Nomina.exe /a", "" }, (object[])paths);
    }

    [Fact]
    public void GenerarRmtCountsTheItems()
    {
        Assert.Equal(3, Login().GenerarRMT(new object[] { 1, 2, 3 }));
    }

    [Fact]
    public void EjecutarSqlGivesRowsCountOrErrorText()
    {
        KNmLiptu client = Login();
        Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT id, name FROM items WHERE id = ?", 1 }, out object dataOut, out string error));
        // SQLite integers come back as long, hence 1L.
        Assert.Equal(new object[] { 1L, "Lapiz" }, ((object[])dataOut)[0]);
        Assert.Equal(0, client.EjecutarSQL(new object[] { "UPDATE items SET name = name WHERE id < 3" }, out dataOut, out error));
        // A statement that returns no columns gives its affected-row count. Ids 1 and 2 match id <
        // 3, so the count is 2.
        Assert.Equal(new object[] { 2 }, (object[])dataOut);
        // The SQLite error becomes a fault inside Run. The server's EjecutarSQL catches that fault
        // and returns 1 with the message as the error text.
        Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT nada FROM items" }, out dataOut, out error));
        Assert.Contains("no such column", error);
    }

    [Fact]
    public void ServerFaultsArriveAsComExceptionWithTheServersText()
    {
        KNmLiptu client = Login();
        object owner = null;
        // Columns fails on the missing table, and Run turns the SqliteException into a
        // FaultException carrying the same message. The client must raise that as a COMException
        // with this text.
        Assert.Contains("no such table", Assert.Throws<COMException>(() => client.AS_GetParams("nada", ref owner)).Message);
    }

    [Fact]
    public void DisposeClosesTheConnection()
    {
        KNmLiptu client = Login();
        client.Dispose();
        Assert.Throws<COMException>(() => client.BuscarFechaServidor());
    }

    [Fact]
    public void ALostSessionReconnectsAndReplaysTheLogin()
    {
        KNmLiptu retrying = Login(), other = Login();
        Dispose();
        StartServer();
        // The restarted server has a fresh in-memory database and no sessions. This call must
        // still succeed, and count 3 shows it ran on the new database.
        Assert.Equal(0, retrying.EjecutarSQL(new object[] { "SELECT count(*) FROM items" }, out object dataOut, out string error));
        Assert.Equal(new object[] { 3L }, ((object[])dataOut)[0]);
        Assert.Equal(0, retrying.Generic(DBNull.Value, out dataOut));
        // The server sets its per-session user only in ProgramLogin, so getting the user back here
        // shows the login was replayed on the new session.
        Assert.Equal("ana", ((object[])dataOut)[0]);
        // The second client must instead fail with the message this assertion checks.
        Assert.Contains("inactividad", Assert.Throws<COMException>(() => other.BuscarFechaServidor()).Message);
    }
}
