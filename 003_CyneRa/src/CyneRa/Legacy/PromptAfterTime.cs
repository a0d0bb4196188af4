/*
 * Counts frame time while the object is enabled and the prompt is neither shown nor paused, then
 * plays a named animation and pops the prompt in from zero scale. Disabling the object hides the
 * prompt and returns the animator to its idle state.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PromptAfterTime : MonoBehaviour
    {
        public GameObject prompt;
        public float delay = 2f;
        public Animator anim;
        public string animPlayName;
        public string animIdleName;
        
        bool _active = false;
        bool _paused = false;
        float _timer = 0;

        private void OnEnable()
        {
            // Each enable restarts the wait from zero, and OnDisable's Hide has already cleared
            // _active.
            _timer = 0;
        }

        private void OnDisable()
        {
            Hide();
        }

        void Update()
        {
            if(!_active && !_paused)
            {
                _timer += Time.deltaTime;
                // The check is strictly greater, so with a delay of 2 the prompt shows on the
                // first frame the total passes 2 seconds. _active then stops the counting.
                if(_timer > delay)
                {
                    Show();
                }
            }
        }

        public void ManualPause()
        {
            _paused = true;
        }

        public void ManualResume()
        {
            // Resuming lets Update count again while the prompt is hidden, including once the
            // object is enabled.
            _paused = false;
        }

        void Show()
        {
            _active = true;
            anim.Play(animPlayName);
            ((Component) ReferenceManagerSplash.Instance.editorHero).GetComponent<Animator>().CrossFade("whatever", 0.25f);
            // Starting from zero scale gives the tween room to grow the prompt to full size over
            // half a second.
            prompt.transform.localScale = Vector3.zero;
            prompt.SetActive(true);
            iTween.ScaleTo(prompt, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutCirc"));
        }

        void Hide()
        {
            iTween.Stop(prompt);
            prompt.SetActive(false);
            anim.Play(animIdleName);
            _active = false;
        }
    }
}
