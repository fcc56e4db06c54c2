/*
 * Contract for a client that registers and deactivates sources, reports transfer progress for a
 * source, resets itself, lists and disconnects connected clients, and quits. Most operations are
 * asynchronous and return a Task. A delegate is also declared for handlers that receive a sender
 * and a message string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connect
{
    public interface IConnectClient
    {
        string       ClientName { get; }
        string       ClientId   { get; }
        
        Task         AddSource( Guid sourceId, String name, SourceType type );
        Task         DeactivateSource ( Guid sourceId);

        Task         UpdateTransfer( Guid sourceId, String sourceName, SourceType sourceType, Guid transferId, bool checkpoint, long bytesPreProcessed, long bytesProcessed, long bytesToProcess, TransferStatus status, bool canceledByUser = false );

        Task         ResetClient();
        
        Task<List<ConnectClient>> GetConnectedClients();
        Task<bool>                DisconnectClient( ConnectClient client );
        
        void Quit();

    }

    public delegate void ConnectClientMessageReceivedHandler( object sender, string message );
}
