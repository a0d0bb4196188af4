namespace CyneRa.Legacy
{
    using System;
    using System.Collections.Generic;

    [Serializable]
	public class TODOTask
	{
		public int TODOTaskId;
		public string title;
        public TODOList.Objective objective;
        public int points;
        public int iValue;
        public string sValue;
        public int progress;
        public bool cumulative;
        public int parentId;
		public bool done;
		public bool isCompleting;
	    public TODOListUI.IconType iconType;
        public List<string> actionIds;

        public TODOTask(int TODOTaskId, string title, string objectiveString, int points, int iValue, string sValue, int progress, bool cumulative, int parentId, bool done, string iconTypeString)
        {
            this.TODOTaskId = TODOTaskId;
            this.title = title;
            // Enum.TryParse is case sensitive and also accepts numeric strings; on failure the
            // field is left at the enum's zero value and only an error is logged, so construction
            // goes on.
            if (!Enum.TryParse(objectiveString, out this.objective))
            {
                UnityEngine.Debug.LogError("could not parse objective for todo task " + title + "... objective string was " + objectiveString);
            }

            this.points = points;
            this.iValue = iValue;
            this.sValue = sValue;
            this.progress = progress;
            this.cumulative = cumulative;
            this.parentId = parentId;
            this.done = done;

            if (!Enum.TryParse(iconTypeString, out this.iconType))
            {
                UnityEngine.Debug.LogError("could not parse icon type for todo task " + title + "... type string was " + iconTypeString);
            }

            // actionIds always starts empty; isCompleting is not set here and starts false.
            actionIds = new List<string>();
		}
	}
}
