namespace CyneRa.Legacy
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using DarkTonic.MasterAudio;

    public class PopupTODONew : MonoBehaviour
    {
        public Transform taskParent;
        public GameObject taskPrefab;
        public UISprite backgroundSprite;
        public UIScrollView scrollView;
        public GameObject scrollBar;
        public float maxBackgroundHeight;
        public float taskAppearDelay;
        public float xOffsetWhenScrollbarActive;
        public float taskScaleUpDuration;
        public DG.Tweening.Ease taskScaleUpEaseType;

        public void AddTasks(List<TODOTask> tasks)
        {
            foreach (TODOTask currentTask in tasks)
            {
                var newTask = NGUITools.AddChild(taskParent.gameObject, taskPrefab);

                TODOTaskDisplay taskDisplay = newTask.GetComponent<TODOTaskDisplay>();
                taskDisplay.SetValue(currentTask);
            }
            StartCoroutine("RepositionTasks");
        }

        public void Close()
        {
            Destroy(gameObject);
        }

        private IEnumerator RepositionTasks()
        {
            yield return null;

            yield return null; //wait two frames to allow objects to scale up and ui to re-layout

            float currentY = 0f;
            float backgroundIncreaseHeight = 0;

            // Each row is placed at the running y, then y drops by its background height plus the
            // list's padding: with heights of 100 and padding 10, rows sit at 0, -110 and -220.
            for (int i = 0; i < taskParent.transform.childCount; i++)
            {
                Transform child = taskParent.transform.GetChild(i);
                child.transform.localPosition = new Vector2(0, currentY);

                TODOTaskDisplay todoTask = child.GetComponent<TODOTaskDisplay>();
                if (todoTask != null)
                {
                    currentY -= todoTask.backgroundSprite.height + TODOList.Instance.ui.taskPadding;
                }

                // The first row is not counted, so the background grows only by the rows after it,
                // and padding is not added.
                if (i > 0)
                {
                    backgroundIncreaseHeight += todoTask.backgroundSprite.height;
                }
            }
            float newBackgroundHeight = backgroundSprite.height + backgroundIncreaseHeight;
            // Worked example: a 400 high background with two extra 100 high rows gives 600; with a
            // maximum of 500 it is clamped to 500, the parent moves to y 150, and the scrollbar
            // branch below runs.
            int targetBackgroundHeight = (int)Mathf.Clamp(newBackgroundHeight, 0f, maxBackgroundHeight);
            backgroundSprite.height = targetBackgroundHeight;
            taskParent.transform.localPosition = new Vector2(0f, targetBackgroundHeight - 350);

            scrollView.ResetPosition();

            //scrollbar
            if (newBackgroundHeight > maxBackgroundHeight)
            {
                // One more frame passes before the panel anchor is removed and the view is offset
                // for the scrollbar.
                yield return null;
                scrollView.panel.SetAnchor((GameObject)null);
                scrollView.transform.localPosition = new Vector2(xOffsetWhenScrollbarActive, scrollView.transform.localPosition.y);
                scrollBar.SetActive(true);
            }
        }
    }
}
