/*
 * Supplies a shared button look for menus: Make builds four flat style boxes once, with the same
 * margins and corner radius but different fill, border colour and border width. Apply installs
 * those boxes plus white text for every state. SetSelected swaps the normal and hover boxes, so a
 * highlighted choice keeps its selected look whether or not the pointer is over it.
 */
using Godot;

namespace Groids;

public static class MenuStyles
{
    /// <summary>
    /// Used by both Selected and Pressed, so those two states share one border colour.
    /// </summary>
    public static readonly Color SelectedBorder = new(0.45f, 0.85f, 1.0f, 1.0f);

    /// <summary>
    /// Each of these boxes is a single static instance handed to every button that uses it, so a
    /// change to one box alters all of those buttons.
    /// </summary>
    public static StyleBoxFlat Normal { get; } = Make(new Color(0.1f, 0.1f, 0.12f, 0.96f), new Color(0.28f, 0.28f, 0.32f, 1), 2);
    public static StyleBoxFlat Hover { get; } = Make(new Color(0.16f, 0.16f, 0.19f, 0.98f), new Color(0.55f, 0.55f, 0.6f, 1), 2);
    public static StyleBoxFlat Selected { get; } = Make(new Color(0.14f, 0.2f, 0.26f, 1), SelectedBorder, 3);
    public static StyleBoxFlat Pressed { get; } = Make(new Color(0.18f, 0.26f, 0.32f, 1), SelectedBorder, 3);

    public static void Apply(Button button)
    {
        button.AddThemeStyleboxOverride("normal", Normal);
        button.AddThemeStyleboxOverride("hover", Hover);
        button.AddThemeStyleboxOverride("focus", Selected);
        button.AddThemeStyleboxOverride("pressed", Pressed);
        button.AddThemeColorOverride("font_color", Colors.White);
        button.AddThemeColorOverride("font_hover_color", Colors.White);
        button.AddThemeColorOverride("font_focus_color", Colors.White);
        button.AddThemeColorOverride("font_pressed_color", Colors.White);
    }

    public static void SetSelected(Button button, bool selected)
    {
        // Passing false restores the Normal and Hover boxes that Apply installed; focus stays
        // Selected in both cases.
        button.AddThemeStyleboxOverride("normal", selected ? Selected : Normal);
        button.AddThemeStyleboxOverride("hover", selected ? Selected : Hover);
        button.AddThemeStyleboxOverride("focus", Selected);
    }

    /// <summary>
    /// Each call creates a new box with the same border width on all four sides, 16 by 12 content
    /// margins and a corner radius of 4.
    /// </summary>
    private static StyleBoxFlat Make(Color background, Color border, int width) => new()
    {
        BgColor = background,
        BorderColor = border,
        BorderWidthLeft = width,
        BorderWidthTop = width,
        BorderWidthRight = width,
        BorderWidthBottom = width,
        ContentMarginLeft = 16,
        ContentMarginTop = 12,
        ContentMarginRight = 16,
        ContentMarginBottom = 12,
        CornerRadiusTopLeft = 4,
        CornerRadiusTopRight = 4,
        CornerRadiusBottomRight = 4,
        CornerRadiusBottomLeft = 4,
    };
}
