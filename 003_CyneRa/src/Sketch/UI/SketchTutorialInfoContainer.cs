/*
 * Holds the texts, Mode and callbacks for SketchTutorialPopupUI, which shows its close button only
 * for Mode 2.
 */
using System;
namespace Sketch.UI
{
    public class SketchTutorialInfoContainer
    {
        public int Mode {get;set;}  // mode = 2 -> close btn
        public string TitleTextLocalised {get;set;}
        public string BodyTextLocalised {get;set;}
        public Action OnCloseAction;
        public Action OnOKAction;
        public Action OnYesAction;
        public Action OnNoAction;
    }
}
