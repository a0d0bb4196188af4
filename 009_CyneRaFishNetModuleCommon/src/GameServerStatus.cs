/*
 * The lifecycle states a game server can report, from None through Stopped.
 */
namespace CyneRa.FishNetModule.Common {
  public enum GameServerStatus
  {
      None,
      Initializing,
      Running,
      Error,
      Disposing,
      Stopped
   }
}
