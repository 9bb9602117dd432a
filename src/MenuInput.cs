/*
 * Classifies a single input event for menu navigation, so a menu can ask whether the event
 * confirms, cancels, picks a numbered option or steps in a direction. Most checks accept either a
 * named input-map action or a raw key, so menus still respond when an action is not defined.
 */
using Godot;

namespace Groids;

public static class MenuInput
{
    /// <summary>
    /// Counts only the first press of a key; releases, auto-repeat echoes and non-keyboard events
    /// all return false.
    /// </summary>
    public static bool IsPressed(InputEvent @event, Key key) =>
        @event is InputEventKey keyEvent && keyEvent.Pressed && !keyEvent.Echo && keyEvent.Keycode == key;

    /// <summary>
    /// Returns false without querying when the action is absent from the input map.
    /// </summary>
    public static bool IsActionPressed(InputEvent @event, StringName action) =>
        InputMap.HasAction(action) && @event.IsActionPressed(action);

    public static bool IsConfirm(InputEvent @event) =>
        IsActionPressed(@event, "ui_accept") || IsPressed(@event, Key.Enter) || IsPressed(@event, Key.KpEnter);

    public static bool IsCancel(InputEvent @event) =>
        IsActionPressed(@event, "ui_cancel") || IsActionPressed(@event, "pause") || IsPressed(@event, Key.Escape);

    /// <summary>
    /// Maps top-row or keypad 1 to 3 onto indices 0 to 2, and any other event to -1.
    /// </summary>
    public static int NumberIndex(InputEvent @event)
    {
        if (IsPressed(@event, Key.Key1) || IsPressed(@event, Key.Kp1)) return 0;
        if (IsPressed(@event, Key.Key2) || IsPressed(@event, Key.Kp2)) return 1;
        if (IsPressed(@event, Key.Key3) || IsPressed(@event, Key.Kp3)) return 2;
        return -1;
    }

    /// <summary>
    /// Returns -1 for left, 1 for right and 0 otherwise; left is tested first.
    /// </summary>
    public static int HorizontalStep(InputEvent @event)
    {
        if (IsActionPressed(@event, "ui_left") || IsPressed(@event, Key.Left)) return -1;
        if (IsActionPressed(@event, "ui_right") || IsPressed(@event, Key.Right)) return 1;
        return 0;
    }

    public static int VerticalStep(InputEvent @event)
    {
        if (IsActionPressed(@event, "ui_up") || IsPressed(@event, Key.Up)) return -1;
        if (IsActionPressed(@event, "ui_down") || IsPressed(@event, Key.Down)) return 1;
        return 0;
    }
}
