/*
 * Each frame while the shape menu is closed, steps the popup tutorial back a step, so the current
 * step needs an open menu.
 */
using UnityEngine;


namespace CyneRa.Legacy
{
    public class BackAStepOnCondition : MonoBehaviour
    {
        public Condition condition;

        public enum Condition
        {
            ShapeMenuNotOpen
        }

        void Update()
        {
            if (condition == Condition.ShapeMenuNotOpen && !ShapeManager.Instance.MenuOpen)
            {
                PopupTutorials.Instance.PreviousStep();
            }
        }
    }
}
