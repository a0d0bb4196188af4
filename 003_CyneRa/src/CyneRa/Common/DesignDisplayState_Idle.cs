namespace CyneRa.Common
{
    /// <summary>
    /// Resting state of the design display machine between runs.
    /// </summary>
    public class DesignDisplayState_Idle : DesignDisplayState_Base
    {
        public new const string StateName = "DesignDisplayState_Idle";

        public override string GetStateName => StateName;
    }
}
