using CyneRa.Legacy;

namespace CyneRa.Actions
{
/// <summary>
/// Here's the bulk of the hero action code, execute and unexecute are defined in the subclasses.
/// </summary>
public abstract class ShaperHeroAction : ShaperAction
    {
        /// <summary>
        /// Set once in the constructor; subclasses may replace it.
        /// </summary>
        public Hero LocalHero {
          get;
          protected set;
        }
        public HeroEditor LocalHeroEditor {
          get;
          protected set;
        }

        /// <summary>
        // abstract class type to add the target hero that is to be reloaded, additional vision poppers and the targetShapecanvas
        /// </summary>
        public ShaperHeroAction(DesignEditorState targetDesignState, ShapeCanvas targetCanvas, Hero targetHero, HeroEditor targetHeroEditor) : base(targetDesignState, targetCanvas, false)
        {
            LocalHero = targetHero;
            LocalHeroEditor = targetHeroEditor;
            // Doesn't do prop transition since the replacement is just proper.
        }

        /// <summary>
        /// Appends both record lists as they are, without clearing the opposite stack, unlike the
        /// replay action when it has no design state.
        /// </summary>
        public override void ApplyToHistory()
        {
            // Without a canvas there is no history to write to, so the records are dropped.
            if (LocalShapeCanvas == null)
                return;
            if (RedoRecords.Count > 0)
                LocalShapeCanvas.redoStates.AddRange(RedoRecords);

            if (UndoRecords.Count > 0)
                LocalShapeCanvas.undoStates.AddRange(UndoRecords);

        }
        public override void NotifyChanges()
        {
            // Passes both record lists as a tuple, redo first, then undo.
            ShaperAction.OnNotified?.Invoke(this, (RedoRecords, UndoRecords));
        }
    }
}
