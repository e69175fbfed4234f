// Does the COM client's part, as there is no COM here: logs in to the application server and
// prints one provider's records. Arguments: host port user password provider
using System;
using KNmLiptuBD;

class Program
{
    static int Main(string[] args)
    {
        using (KNmLiptu client = new KNmLiptu())
        {
            client.Set_Appserver(args[0], args[1]);
            if (client.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error) != 0)
            {
                Console.WriteLine("Login refused: " + error);
                return 1;
            }
            Console.WriteLine("Logged in as " + ((object[])dataOut)[0]);
            object parameters = DBNull.Value, owner = null;
            Console.WriteLine(client.AS_GetRecords(args[4], -1, out int recsOut, 0, "", ref parameters, ref owner));
            return 0;
        }
    }
}
