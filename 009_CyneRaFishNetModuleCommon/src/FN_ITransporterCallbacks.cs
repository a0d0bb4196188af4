/*
 * Callbacks for both sides of a FishNet transport. The two client methods repeat those of
 * FN_IClientTransporterCallbacks without inheriting that interface.
 */
using FishNet.Serializing;
using FishNet.Transporting;

namespace CyneRa.FishNetModule.Common
{
  public interface FN_ITransporterCallbacks
  {
    void OnLocalClientConnectionState(ClientConnectionStateArgs args);
    void OnClientReceivedData(ClientReceivedDataArgs args);
    void OnRemoteConnectionState(RemoteConnectionStateArgs args);
    void OnServerConnectionState(ServerConnectionStateArgs args);
    void OnServerReceivedData(ServerReceivedDataArgs args);
  }
}
