/*
 * Animator parameter kinds, sent over the network as Int32 starting from BoolType = 0.
 */
namespace CyneRa.FishNetModule.Common
{
      public enum NetworkAnimatorParameterType
   {
      BoolType,
      StringType,
      IntType,
      FloatType,
      TriggerType 
   }
}
