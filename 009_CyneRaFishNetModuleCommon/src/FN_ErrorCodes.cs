/*
 * Integer error codes as compile-time constants, running from 0 to 8 with 99 for an unknown error.
 * Code that uses them embeds the numbers, so changing a value means rebuilding that code.
 */
namespace CyneRa.FishNetModule.Common
{  
   public static class FN_ErrorCodes
   {
      public const int ErrorCode_Default = 0;
      
      public const int ErrorCode_TimeOut = 1;
      
      public const int ErrorCode_InvalidName = 2;
      
      public const int ErrorCode_InvalidRequest = 3;
      
      public const int ErrorCode_FailToInitializeGameServer = 4;
      
      public const int ErrorCode_MaxNumPlayerInRoomReached = 5;
      
      public const int ErrorCode_MaxNumGameServerReached = 6;
      
      public const int ErrorCode_ExceedRequestLimits = 7;
      
      public const int ErrorCode_InvalidServerInfo = 8;

      public const int ErrorCode_UnknownError = 99;
   }
}
