/*
 * Client-side callbacks for the local connection state and for data received from a FishNet
 * transport.
 */
using FishNet.Transporting;

namespace CyneRa.FishNetModule.Common
{
  public interface FN_IClientTransporterCallbacks
  {
    void OnLocalClientConnectionState(ClientConnectionStateArgs args);
    void OnClientReceivedData(ClientReceivedDataArgs args);
  }
}
