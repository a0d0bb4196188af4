using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy.QRCode
{
    public class DecodeByStaticPic : MonoBehaviour
    {
        public Texture2D targetTex;
        public Text resultText;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Decodes targetTex on every call and shows the result. Both fields must be assigned.
        /// </summary>
        public void Decode()
        {
            string res = QRCodeDecodeController.DecodeByStaticPic(this.targetTex);
            this.resultText.text = res;
        }

    }
}
