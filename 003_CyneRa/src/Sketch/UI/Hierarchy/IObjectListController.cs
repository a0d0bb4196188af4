using System;
using System.Collections.Generic;
using Sketch.Components;

namespace Sketch.UI.Hierarchy
{
    /// <summary>
    /// A tool state that takes over the hierarchy list's selection toggles while it is active.
    /// </summary>
    public interface IObjectListController
    {
        event Action Changed;
        bool IsShapeInteractable(SolidShape shape);
        void OnDisabledShapeClicked(SolidShape shape);
        bool HandleSelectToggle(SolidShape shape, bool isOn);
        IReadOnlyCollection<int> GetSelectedShapeIds();
    }
}
