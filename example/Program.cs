// Does a client's part: connects the gateway, logs in, reads the server's date, some records and the
// answer to a SQL call. Usage: dotnet run --project example -- HOST PORT USER
using System;
using System.Linq;
using Kactus.Gateway;

public static class Program
{
    public static int Main(string[] args)
    {
        using (AppServerGateway gateway = new AppServerGateway())
        {
            gateway.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            if (gateway.ProgramLogin(new object[] { args[2] }, out dataOut, out error) == 1)
            {
                Console.WriteLine("Login refused: " + error);
                return 1;
            }
            Console.WriteLine("Server date: " + gateway.BuscarFechaServidor());

            int recsOut;
            object parameters = "CLIENTE-01";
            object ownerData = "";
            object records = gateway.AS_GetRecords("dspClientes", 10, out recsOut, 0, "SELECT * FROM CLIENTES WHERE CODIGO = :CODIGO", ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Show(records) + ", RecsOut " + recsOut);

            int result = gateway.EjecutarSQL(new object[] { "UPDATE CLIENTES SET ACTIVO = 1", 1 }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + result + " " + Show(dataOut) + " '" + error + "'");
        }
        return 0;
    }

    private static string Show(object value)
    {
        if (value is object[] items)
            return "[" + string.Join(", ", items.Select(Show)) + "]";
        return value == null ? "null" : value.ToString();
    }
}
