using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

// The engine's input state is static, as Godot's is, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Groids.Tests;

/// <summary>A fresh game started as the program starts it, driven as a player would.</summary>
internal sealed class Driver
{
    public readonly SceneTree Tree = Play.Start();

    public GameManager Game => (GameManager)Tree.CurrentScene;
    public Player Player => (Player)Tree.GetFirstNodeInGroup("player")!;
    public Node2D World => Game.GetNode<Node2D>("World");
    public List<Asteroid> Rocks => Tree.GetNodesInGroup("asteroids").OfType<Asteroid>().ToList();
    public Vector2 Centre => new(576, 324);

    /// <summary>The shown texts and XP bar, as Play prints them.</summary>
    public List<string> Screen => Tree.Nodes().Where(node => node.IsShown()).Select(node => node switch
    {
        Label label => label.Text,
        Button button => button.Text,
        ProgressBar bar => $"{bar.Value}/{bar.MaxValue}",
        _ => null,
    }).OfType<string>().ToList();

    public bool GameOverShown => Game.GetNode<Control>("Hud/Root/GameOver").IsShown();

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) Tree.RunFrame();
    }

    public void Key(Key key, bool pressed) => Input.ParseInputEvent(new InputEventKey { Keycode = key, Pressed = pressed });

    public void Tap(Key key, int frames = 1)
    {
        Key(key, true);
        Frames(frames);
        Key(key, false);
    }

    public void Click(string path) => Game.GetNode<Button>(path).EmitSignal("Pressed");

    /// <summary>Keeps one still rock at the given place and frees the others, so no rock drifts in.</summary>
    public Asteroid KeepOneRock(Vector2 at)
    {
        var rocks = Rocks;
        foreach (var other in rocks.Skip(1))
        {
            other.RemoveFromGroup("asteroids");
            other.QueueFree();
        }
        rocks[0].GlobalPosition = at;
        rocks[0].Velocity = Vector2.Zero;
        Frames(1);
        return rocks[0];
    }

    /// <summary>Waits out the ship's invulnerability, then puts the rock on it for a frame.</summary>
    public void HitShip(Asteroid rock)
    {
        for (int i = 0; i < 300 && (!Player.IsAlive || Player.IsInvulnerable); i++) Frames(1);
        Frames(1);
        var parked = rock.GlobalPosition;
        rock.GlobalPosition = Player.GlobalPosition;
        Frames(1);
        rock.GlobalPosition = parked;
    }

    public XpPickup DropPickup(int amount, Vector2 at)
    {
        var pickup = new XpPickup();
        World.AddChild(pickup);
        pickup.Initialize(amount, at);
        return pickup;
    }
}
