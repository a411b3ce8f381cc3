/*
 * A Button whose state tint goes to every Graphic listed on the required MultiImageTargetGraphics
 * component instead of to a single target graphic.
 */
using UnityEngine.UI;
using UnityEngine;

[RequireComponent(typeof(MultiImageTargetGraphics))]
public class MultiImageButton : Button
{
    Graphic[] graphics;

    MultiImageTargetGraphics targetGraphics;


    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Skips the tint when there are no graphics. Otherwise it cross-fades each one to the
    /// ColorBlock color for the state, instantly when instant is set, ignoring time scale and
    /// including alpha. Unknown states get white.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        if (!GetGraphics())
        {
            return;
        }

        var color = state switch
        {
            SelectionState.Normal => colors.normalColor,
            SelectionState.Highlighted => colors.highlightedColor,
            SelectionState.Pressed => colors.pressedColor,
            SelectionState.Selected => colors.selectedColor,
            SelectionState.Disabled => colors.disabledColor,
            _ => UnityEngine.Color.white
        };

        foreach (var graphic in graphics)
        {
            graphic.CrossFadeColor(color, instant ? 0f : colors.fadeDuration, true, true);
        }
    }

    bool GetGraphics()
    {
        if (!targetGraphics)
        {
            targetGraphics = GetComponent<MultiImageTargetGraphics>();
        }

        graphics = targetGraphics?.GetTargetGraphics;
        return graphics != null && graphics.Length != 0;
    }
}
