/*
 * Managed rows pairing local and remote endpoints with a process id; numEntries counts the rows in
 * table.
 */
using System.Net;

namespace HaltControls
{
    public struct TCPDATA 
    {
        public IPEndPoint Local;
        public IPEndPoint Remote;
        public int processId;
    }
    public struct TCPTABLE 
    {
        public int numEntries;//number of rows
        public TCPDATA[] table;//list of rows
    }
}
