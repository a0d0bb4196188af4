// Stand-in for CsgUnityMaster.CsgOperation (CSG Unity Master): the boolean operation kinds.
namespace CsgUnityMaster
{
    public class CsgOperation
    {
        public enum ECsgOperation { CsgOper_Additive, CsgOper_Subtraction, CsgOper_Intersection }
    }
}
