// Does the Delphi MIDAS client's part: creates KNMCrelm, logs in, asks the server's date and runs one query.
using System;
using KNMCrelmBD;

public static class Program
{
    /// <summary>
    /// Arguments are positional: args[0] and args[1] go to Set_Appserver, args[2] and args[3] are
    /// the login pair, and args[4] is the SQL text; a missing one throws IndexOutOfRangeException
    /// when it is reached.
    /// </summary>
    public static int Main(string[] args)
    {
        KNMCrelm kactus = new KNMCrelm();
        kactus.Set_Appserver(args[0], args[1]);
        object datos;
        string error;
        int estado = kactus.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
        if (estado != 0)
        {
            Console.WriteLine("Login: " + estado + " " + error);
            kactus.Dispose();
            return 1;
        }
        Console.WriteLine("Login: " + estado + " " + string.Join(" ", (object[])datos));
        Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());
        // A failed query prints the error yet still exits with 0; only a rejected login returns 1.
        if (kactus.EjecutarSQL(new object[] { args[4] }, out datos, out error) != 0)
        {
            Console.WriteLine("Error: " + error);
        }
        else
        {
            // Each row is itself an object[] of column values.
            foreach (object[] fila in (object[])datos)
            {
                Console.WriteLine(string.Join(" | ", fila));
            }
        }
        kactus.Dispose();
        return 0;
    }
}
