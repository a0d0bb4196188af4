/*
 * Edits one mesh's cost, kept within 0 to 50 through a text input and plus and minus buttons.
 * SetData binds the mesh and must be called before SaveMesh. SaveMesh writes the input's value
 * back to the mesh, saves its metadata, and sends the change only when online.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PartInfoRow : MonoBehaviour
    {
        public UISprite icon;
        public UILabel titleLabel;

        public UIInput costInput;

        private DataModelMesh _dataModelMesh;

        #region Mono

        private void Awake()
        {
            // Every time the input loses focus, its text is checked again and clamped.
            costInput.onDeselect.Add(new EventDelegate(CostInputDeselected));
        }

        #endregion

        public void SetData(DataModelMesh dataModelMesh)
        {
            _dataModelMesh = dataModelMesh;
            icon.spriteName = HeroEditor.Instance.GetSpriteNameForHeroSlot((int) _dataModelMesh.meshType);
            titleLabel.text = _dataModelMesh.meshName;
            // The displayed cost is clamped. For example, a stored 80 shows as "50", and that
            // value is saved if SaveMesh runs.
            costInput.value = Mathf.Clamp(_dataModelMesh.cost, 0, 50).ToString();
        }

        #region UI Events

        public void CostInputDeselected()
        {
            // Empty or non-numeric input falls back to the model's stored cost before clamping.
            int cost;
            if (!int.TryParse(costInput.value, out cost))
                cost = _dataModelMesh != null ? _dataModelMesh.cost : 0;

            // Clamping runs after the fallback as well, so a stored cost outside 0 to 50 is still
            // brought into range.
            if (cost > 50)
            {
                cost = 50;
            }
            else if (cost < 0)
            {
                cost = 0;
            }

            costInput.value = cost.ToString();
        }

        public void PlusButtonPressed()
        {
            var cost = int.Parse(costInput.value);

            // Stepping stops at the 0 to 50 bounds: plus does nothing at 50, and minus does
            // nothing at 0.
            if (cost < 50)
                cost++;

            costInput.value = cost.ToString();
        }

        public void MinusButtonPressed()
        {
            var cost = int.Parse(costInput.value);

            if (cost > 0)
                cost--;

            costInput.value = cost.ToString();
        }

        public void SaveMesh()
        {
            // Saves whatever the input currently shows, which the deselect handler has already
            // clamped.
            var cost = int.Parse(costInput.value);
            _dataModelMesh.cost = cost;
            _dataModelMesh.SaveMetadata();

                if (SocialManager.Instance.m_bIsConnectedToInternet)
                HandleSocialEvents.Instance.EditMesh(_dataModelMesh, true);
        }

        #endregion
    }
}
