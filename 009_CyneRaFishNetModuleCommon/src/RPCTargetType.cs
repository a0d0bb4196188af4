namespace CyneRa.FishNetModule.Common {
   /// <summary>
   ///  Represents the target type for an RPC send. The available options are:
   ///
   /// None: This represents when RPc should not be sent to anywhere.
   /// All_IncludeSender: The RPC is sent to all players, including the sender(only applies to the Server & Client)
   /// All_ExcludeSender: The RPC is sent to all players, without the sender(only applies to the Server & Client)
   /// TargetOnly_RunLocally: The RPC is sent to a specific target own. (only applies to the Server & Client)
   /// TargetOnly_RunRemotely: The RPC is sent to a specific target remotely without self-execution. (only applies to the Server & Client)
   /// ServerOnly: The RPC is sent to the server only.
   /// </summary>
   public enum RPCTargetType
   {
      /// <summary>
      /// Member order is encoded as int on the wire; append new targets only at the end.
      /// </summary>
      None,
      All_IncludeSender,
      All_ExcludeSender,
      TargetOnly_RunLocally,
      TargetOnly_RunRemotely,
      ServerOnly,
      /// <summary>
      /// The name the demo uses for ServerOnly (same value, nothing new on the wire).
      /// </summary>
      Server = ServerOnly
   }
}
