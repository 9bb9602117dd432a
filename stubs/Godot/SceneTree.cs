// A stand-in for the Godot engine (not Godot's code): the scene tree's fixed frames, pause, groups, timers,
// deferred calls and frees, and the input singletons with the built-in actions that src/ uses.
using System;
using System.Collections.Generic;
using System.Linq;
using Godot.Collections;

namespace Godot;

public class SceneTree : GodotObject
{
    /// <summary>
    /// _PhysicsProcess and _Process both get this fixed step in this stub, while Godot passes
    /// _Process the measured time of each frame.
    /// </summary>
    internal const double FrameTime = 1.0 / 60.0;

    // Deferred calls are one queue for the whole program, as Godot's message queue is.
    private static readonly Queue<Action> DeferredCalls = new();
    private readonly List<SceneTreeTimer> _timers = new();
    private readonly List<Node> _freeQueue = new();

    internal SceneTree(Vector2 visibleSize)
    {
        DeferredCalls.Clear();
        Input.Reset(this);
        Root = new Window { Name = "root", ProcessMode = Node.ProcessModeEnum.Pausable };
        Root.VisibleRect = new Rect2(Vector2.Zero, visibleSize);
        Root.Enter(this);
        Root.MakeReady();
    }

    public Window Root { get; }
    public Node CurrentScene { get; set; } = null!;
    public bool Paused { get; set; }
    internal bool QuitRequested { get; private set; }
    internal long FramesDrawn { get; private set; }

    public void Quit(int exitCode = 0) => QuitRequested = true;

    public Array<Node> GetNodesInGroup(StringName group)
    {
        var nodes = new Array<Node>();
        foreach (var node in Nodes().Where(node => node.IsInGroup(group))) nodes.Add(node);
        return nodes;
    }

    public Node? GetFirstNodeInGroup(StringName group) => Nodes().FirstOrDefault(node => node.IsInGroup(group));

    /// <summary>Timers run while the tree is paused, as Godot's default does.</summary>
    public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true, bool processInPhysics = false, bool ignoreTimeScale = false)
    {
        var timer = new SceneTreeTimer { TimeLeft = timeSec };
        _timers.Add(timer);
        return timer;
    }

    internal static void Defer(Action call) => DeferredCalls.Enqueue(call);

    internal void QueueFreeNode(Node node)
    {
        if (!_freeQueue.Contains(node)) _freeQueue.Add(node);
    }

    internal List<Node> Nodes()
    {
        var nodes = new List<Node>();
        Root.Collect(nodes);
        return nodes;
    }

    internal List<PhysicsBody2D> Bodies() => Nodes().OfType<PhysicsBody2D>().ToList();

    /// <summary>One fixed frame: physics, overlaps, process, timers, then the frees.</summary>
    internal void RunFrame()
    {
        FramesDrawn++;
        foreach (var node in Nodes())
        {
            if (Processes(node) && node.PhysicsProcessing) node._PhysicsProcess(FrameTime);
        }
        if (!Paused)
        {
            var bodies = Bodies();
            foreach (var area in Nodes().OfType<Area2D>()) area.UpdateOverlaps(bodies);
        }
        FlushDeferred();

        foreach (var node in Nodes())
        {
            if (Processes(node)) node._Process(FrameTime);
        }
        foreach (var timer in _timers.ToArray())
        {
            timer.TimeLeft -= FrameTime;
            if (timer.TimeLeft > 0) continue;
            _timers.Remove(timer);
            timer.Fire();
        }
        FlushDeferred();

        foreach (var node in _freeQueue.ToArray()) node.Free();
        _freeQueue.Clear();
    }

    /// <summary>Hands an event to _Input, then _UnhandledInput, last node first, until one handles it.</summary>
    internal void Dispatch(InputEvent @event)
    {
        // No GUI input pass runs between the two loops in this stub, so a focused Control never
        // receives the event. In Godot, a focused Button would be pressed by ui_accept.
        Root.InputHandled = false;
        var nodes = Nodes();
        nodes.Reverse();
        foreach (var node in nodes)
        {
            if (Processes(node)) node._Input(@event);
            if (Root.InputHandled) return;
        }
        foreach (var node in nodes)
        {
            if (Processes(node)) node._UnhandledInput(@event);
            if (Root.InputHandled) return;
        }
    }

    private static bool Processes(Node node) => IsInstanceValid(node) && node.IsInsideTree() && node.CanProcess();

    private static void FlushDeferred()
    {
        while (DeferredCalls.Count > 0) DeferredCalls.Dequeue()();
    }
}

public class SceneTreeTimer : GodotObject
{
    internal double TimeLeft { get; set; }

    public event Action? Timeout;

    internal void Fire() => Timeout?.Invoke();
}

public class InputEvent : Resource
{
    public bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) =>
        this is InputEventKey { Pressed: true } key && (allowEcho || !key.Echo) && InputMap.ActionHasKey(action, key.Keycode);
}

public class InputEventKey : InputEvent
{
    public Key Keycode { get; set; }
    public bool Pressed { get; set; }
    public bool Echo { get; set; }
}

public static class InputMap
{
    private static readonly Dictionary<string, List<Key>> Actions = new()
    {
        ["ui_accept"] = new() { Key.Enter, Key.KpEnter, Key.Space },
        ["ui_cancel"] = new() { Key.Escape },
        ["ui_left"] = new() { Key.Left },
        ["ui_right"] = new() { Key.Right },
        ["ui_up"] = new() { Key.Up },
        ["ui_down"] = new() { Key.Down },
    };

    public static bool HasAction(StringName action) => Actions.ContainsKey(action);

    public static void AddAction(StringName action, float deadzone = 0.2f) => Actions.TryAdd(action, new List<Key>());

    /// <summary>Only key events are kept, and each key once.</summary>
    public static void ActionAddEvent(StringName action, InputEvent @event)
    {
        if (@event is InputEventKey key && !ActionHasKey(action, key.Keycode)) Actions[action].Add(key.Keycode);
    }

    internal static bool ActionHasKey(string action, Key key) => Actions.TryGetValue(action, out var keys) && keys.Contains(key);

    internal static IEnumerable<string> ActionsOf(Key key) => Actions.Where(pair => pair.Value.Contains(key)).Select(pair => pair.Key);
}

/// <summary>Held keys are static, as Godot's input singleton is; a new tree starts with none.</summary>
public static class Input
{
    private static readonly HashSet<Key> HeldKeys = new();
    private static readonly Dictionary<string, long> PressedInFrame = new();
    private static SceneTree? _tree;

    public static bool IsActionPressed(StringName action, bool exactMatch = false) =>
        HeldKeys.Any(key => InputMap.ActionHasKey(action, key));

    /// <summary>True in the frame that follows the press.</summary>
    public static bool IsActionJustPressed(StringName action, bool exactMatch = false) =>
        IsActionPressed(action) && PressedInFrame.TryGetValue(action, out var frame) && frame == _tree?.FramesDrawn - 1;

    public static void ParseInputEvent(InputEvent @event)
    {
        if (@event is InputEventKey key)
        {
            if (!key.Pressed) HeldKeys.Remove(key.Keycode);
            else if (!key.Echo && !HeldKeys.Contains(key.Keycode))
            {
                foreach (var action in InputMap.ActionsOf(key.Keycode).Where(action => !IsActionPressed(action)).ToList())
                {
                    PressedInFrame[action] = _tree?.FramesDrawn ?? 0;
                }
                HeldKeys.Add(key.Keycode);
            }
        }
        _tree?.Dispatch(@event);
    }

    internal static void Reset(SceneTree tree)
    {
        _tree = tree;
        HeldKeys.Clear();
        PressedInFrame.Clear();
    }
}
