// Does what the COM client does: creates one KNmLaumt, holds it as IAppServerBridge and as
// IAppServer, and calls it. Arguments: address (host:port), service name, user, password.
using System;
using Midas;

using KNmLaumtBD;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // One instance backs both interface variables, so calls made through bridge and
            // through provider reach the same object.
            KNmLaumt laumt = new KNmLaumt();
            IAppServerBridge bridge = laumt;
            IAppServer provider = laumt;

            bridge.Set_Appserver(args[0], args[1]);
            object loginOut;
            string error;
            // The login array holds the user, then the password. Only a result of 0 lets the
            // remaining calls run, and error carries the text of a refusal.
            int result = bridge.ProgramLogin(new object[] { args[2], args[3] }, out loginOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            if (result == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());

                int errorCount;
                object ownerData = null;
                // Each element of the delta is one row as its own object[], here an id and a city
                // name.
                object delta = new object[] { new object[] { 1, "Bogota" }, new object[] { 2, "Medellin" } };
                provider.AS_ApplyUpdates("Ciudades", delta, 0, out errorCount, ref ownerData);

                int recsOut;
                object parameters = DBNull.Value;
                // The cast and the loop below assume that the answer is an object[] whose elements
                // are object[] rows; any other shape throws InvalidCastException.
                object[] rows = (object[])provider.AS_GetRecords("Ciudades", -1, out recsOut, 0, "", ref parameters, ref ownerData);
                foreach (object[] row in rows)
                    Console.WriteLine("Row: " + String.Join(", ", row));
                Console.WriteLine("RecsOut: " + recsOut);

                object sqlOut;
                result = bridge.EjecutarSQL(new object[] { "UPDATE Ciudades SET Nombre = Nombre" }, out sqlOut, out error);
                // sqlOut is cast to object[] for printing, so a null or non-array answer would
                // make this line throw.
                Console.WriteLine("EjecutarSQL: " + result + " " + String.Join(", ", (object[])sqlOut) + " " + error);
            }
            laumt.Dispose();
        }
    }
}
