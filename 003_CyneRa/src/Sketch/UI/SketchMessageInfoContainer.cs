using System;
namespace Sketch.UI
{
    public class SketchMessageInfoContainer
    {
        public int Mode {get;set;}  // mode = 0 -> OK btn only, mode = 1 -> blocking btn yes,no
        public string TitleTextLocalised {get;set;}
        public string BodyTextLocalised {get;set;}
        /// <summary>
        /// A URL containing ".mp4" or "http" replaces the Mode buttons with one link button.
        /// </summary>
        public string URL {get;set;}
        public Action OnOKAction;
        public Action OnYesAction;
        public Action OnNoAction;
    }
}
