/*
 * A serializable struct carrying one animator parameter's type, hash key, a slot for each value
 * kind, and damp and delta floats.
 */
using System;

namespace CyneRa.FishNetModule.Common
{  
   [Serializable]
   public struct FN_ClientNetworkAnimatorParameter
   {
      public NetworkAnimatorParameterType type;
		public int parameterHashKey;
		public bool parameterBoolValue;
		public string parameterStringValue;
		public int parameterIntValue;
		public float parameterFloatValue;
		public float parameterDampValue;
		public float parameterDeltaValue;
	}
}
