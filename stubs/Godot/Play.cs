// The start of the game on the Godot engine stand-in: what Godot's Play button and the project settings
// do, and no more. Main then plays it from standard input, a line at a time, and prints the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Groids;

namespace Godot;

public static class Play
{
    /// <summary>The game's input actions, as the project settings would hold them.</summary>
    private static readonly (string Action, Key[] Keys)[] Actions =
    {
        ("rotate_left", new[] { Key.Left, Key.A }),
        ("rotate_right", new[] { Key.Right, Key.D }),
        ("thrust", new[] { Key.Up, Key.W }),
        ("shoot", new[] { Key.Space }),
        ("restart", new[] { Key.R }),
        ("pause", new[] { Key.P }),
    };

    /// <summary>Starts the game as the program does: the tree, the actions and the main scene.</summary>
    public static SceneTree Start()
    {
        var tree = new SceneTree(new Vector2(1152, 648));
        foreach (var (action, keys) in Actions)
        {
            InputMap.AddAction(action);
            foreach (var key in keys) InputMap.ActionAddEvent(action, new InputEventKey { Keycode = key });
        }

        // The main scene: the HUD must be a direct child of the GameManager, which builds the rest.
        var game = new GameManager();
        game.AddChild(new Hud());
        tree.CurrentScene = game;
        tree.Root.AddChild(game);
        return tree;
    }

    public static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        var tree = Start();
        Console.WriteLine("> start");
        PrintScreen(tree);
        string? line;
        while (!tree.QuitRequested && (line = Console.ReadLine()) is not null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            var error = Run(tree, line);
            Console.WriteLine(error is null ? $"> {line}" : $"> {line}: {error}; nothing changed");
            if (error is null) PrintScreen(tree);
        }
    }

    /// <summary>Plays one input line; returns why it cannot be read, or null once it has run.</summary>
    private static string? Run(SceneTree tree, string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words[0] == "click")
        {
            var button = words.Length == 2
                ? tree.Nodes().OfType<Button>().FirstOrDefault(b => b.Name.ToString() == words[1] && b.IsShown() && !b.Disabled)
                : null;
            if (button is null) return "click takes the name of a shown button";
            button.EmitSignal("Pressed");
            RunFrames(tree, 1);
            return null;
        }

        int frames = 1;
        if (words.Length > 2 || (words.Length == 2 && (!int.TryParse(words[1], out frames) || frames < 1)))
            return "expected KEY[+KEY...] [FRAMES], wait FRAMES or click NAME, with FRAMES a whole number above 0";
        if (words[0] == "wait")
        {
            if (words.Length != 2) return "wait takes a number of frames";
            RunFrames(tree, frames);
            return null;
        }

        var keys = new List<Key>();
        foreach (var name in words[0].Split('+'))
        {
            if (!Enum.TryParse(name, true, out Key key) || !Enum.IsDefined(key)) return $"unknown key {name}";
            keys.Add(key);
        }
        foreach (var key in keys) Input.ParseInputEvent(new InputEventKey { Keycode = key, Pressed = true });
        RunFrames(tree, frames);
        foreach (var key in keys) Input.ParseInputEvent(new InputEventKey { Keycode = key, Pressed = false });
        return null;
    }

    private static void RunFrames(SceneTree tree, int frames)
    {
        for (int i = 0; i < frames && !tree.QuitRequested; i++) tree.RunFrame();
    }

    /// <summary>The shown texts, bars and blank controls, the focused control, then what stands in World.</summary>
    private static void PrintScreen(SceneTree tree)
    {
        if (tree.QuitRequested)
        {
            Console.WriteLine("(the game quit)");
            return;
        }
        foreach (var control in tree.Nodes().OfType<Control>().Where(control => control.IsShown()))
        {
            var text = control switch
            {
                Label label => label.Text,
                Button button => button.Text.Length > 0 ? $"[{button.Text}]" : "",
                ProgressBar bar => $"{bar.Name}  {bar.Value}/{bar.MaxValue}",
                _ => "",
            };
            if (text.Length == 0 && control.GetChildren().Count == 0) text = control.Name;
            if (text.Length > 0) Console.WriteLine(text);
        }
        if (tree.Root.FocusOwner is { } focus && focus.IsShown()) Console.WriteLine($"focus  {focus.Name}");

        var world = tree.CurrentScene.GetChildren().FirstOrDefault(node => node.Name.ToString() == "World");
        Console.WriteLine(tree.Paused ? "World (paused)" : "World");
        foreach (var node in world?.GetChildren().OfType<Node2D>() ?? Enumerable.Empty<Node2D>())
        {
            // A flickering or dead ship is still listed, marked hidden, so that it can be followed.
            var hidden = node.IsShown() ? "" : "  (hidden)";
            Console.WriteLine($"  {node.Name}  {Math.Round(node.GlobalPosition.X)},{Math.Round(node.GlobalPosition.Y)}{hidden}");
        }
        Console.WriteLine();
    }
}
