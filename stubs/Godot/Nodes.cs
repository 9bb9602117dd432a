// A stand-in for the Godot engine (not Godot's code): objects, nodes, controls, bodies and resources with
// GodotSharp's names. Scenes are not kept, so GetNode<T>(path) creates what is missing along the path: a
// Control for a name in the middle and a T for the last, as the scene file would have held them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Godot;

public class GodotObject
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    internal bool Freed;

    public static bool IsInstanceValid(GodotObject? instance) => instance is not null && !instance.Freed;

    /// <summary>Raises the event of that name, as the signal generators wire it.</summary>
    public void EmitSignal(StringName signal, params Variant[] args)
    {
        // A signal name with no field of that name anywhere in the type's hierarchy is silently
        // ignored in this stub, while Godot reports an error for a signal that does not exist.
        if (FindInHierarchy(t => t.GetField(signal, Members | BindingFlags.DeclaredOnly))?.GetValue(this) is Delegate handler)
        {
            Call(handler.GetType().GetMethod("Invoke")!, handler, args);
        }
    }

    public void CallDeferred(StringName method, params Variant[] args)
    {
        var target = FindInHierarchy(t => t.GetMethod(method, Members | BindingFlags.DeclaredOnly))
            ?? throw new MissingMethodException(GetType().Name, method);
        SceneTree.Defer(() => Call(target, this, args));
    }

    public void SetDeferred(StringName property, Variant value)
    {
        var target = GetType().GetProperty(property, Members) ?? throw new MissingMemberException(GetType().Name, property);
        SceneTree.Defer(() => target.SetValue(this, value.As(target.PropertyType)));
    }

    private T? FindInHierarchy<T>(Func<Type, T?> find) where T : class
    {
        for (var type = GetType(); type is not null; type = type.BaseType)
        {
            if (find(type) is T found) return found;
        }
        return null;
    }

    private static void Call(MethodInfo method, object target, Variant[] args)
    {
        var parameters = method.GetParameters();
        try
        {
            method.Invoke(target, args.Select((arg, i) => arg.As(parameters[i].ParameterType)).ToArray());
        }
        catch (TargetInvocationException e) when (e.InnerException is not null)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }
}

public class Node : GodotObject
{
    public enum ProcessModeEnum { Inherit, Pausable, WhenPaused, Always, Disabled }

    private readonly List<Node> _children = new();
    private readonly HashSet<string> _groups = new();
    private Node? _parent;
    private SceneTree? _tree;
    private bool _ready;
    internal bool PhysicsProcessing = true;

    public Node() => Name = GetType().Name;

    public StringName Name { get; set; }
    public ProcessModeEnum ProcessMode { get; set; }

    public virtual void _EnterTree() { }
    public virtual void _Ready() { }
    public virtual void _Process(double delta) { }
    public virtual void _PhysicsProcess(double delta) { }
    public virtual void _Input(InputEvent @event) { }
    public virtual void _UnhandledInput(InputEvent @event) { }

    public SceneTree GetTree() => _tree ?? throw new InvalidOperationException($"{Name} is not inside the tree");
    public Viewport GetViewport() => GetTree().Root;
    internal bool IsInsideTree() => _tree is not null;
    public bool IsNodeReady() => _ready;
    public Node? GetParent() => _parent;
    public T GetParent<T>() where T : class => (T)(object)_parent!;
    internal IReadOnlyList<Node> GetChildren() => _children.ToArray();
    public void SetPhysicsProcess(bool enable) => PhysicsProcessing = enable;
    public void AddToGroup(StringName group, bool persistent = false) => _groups.Add(group);
    public void RemoveFromGroup(StringName group) => _groups.Remove(group);
    internal bool IsInGroup(StringName group) => _groups.Contains(group);

    public T GetNode<T>(string path) where T : class
    {
        var names = path.Split('/');
        var node = this;
        for (int i = 0; i < names.Length; i++)
        {
            var child = node._children.FirstOrDefault(c => c.Name.ToString() == names[i]);
            if (child is null)
            {
                child = i == names.Length - 1 ? (Node)(object)Activator.CreateInstance<T>() : new Control();
                child.Name = names[i];
                node.AddChild(child);
            }
            node = child;
        }
        return (T)(object)node;
    }

    /// <summary>
    /// A node that already has a parent is added here without leaving its old parent, while Godot
    /// refuses the call with an error.
    /// </summary>
    public void AddChild(Node node)
    {
        node._parent = this;
        _children.Add(node);
        if (_tree is not null)
        {
            node.Enter(_tree);
            node.MakeReady();
        }
    }

    internal void RemoveChild(Node node)
    {
        _children.Remove(node);
        node._parent = null;
        node.Exit();
    }

    /// <summary>
    /// Outside a tree this stub frees the node at once, while Godot still queues it on the scene
    /// tree and frees it at the end of the frame.
    /// </summary>
    public void QueueFree()
    {
        if (_tree is not null) _tree.QueueFreeNode(this);
        else Free();
    }

    internal void Free()
    {
        _parent?.RemoveChild(this);
        MarkFreed();
    }

    internal void Enter(SceneTree tree)
    {
        _tree = tree;
        _EnterTree();
        foreach (var child in _children.ToArray()) child.Enter(tree);
    }

    internal void MakeReady()
    {
        // Children are ready before their parent, and each node only once.
        foreach (var child in _children.ToArray()) child.MakeReady();
        if (_ready || _tree is null) return;
        _ready = true;
        _Ready();
    }

    private void Exit()
    {
        _tree = null;
        foreach (var child in _children) child.Exit();
    }

    private void MarkFreed()
    {
        Freed = true;
        foreach (var child in _children) child.MarkFreed();
    }

    /// <summary>This node and all below it, parents before children, as Godot orders the tree.</summary>
    internal void Collect(List<Node> list)
    {
        list.Add(this);
        foreach (var child in _children) child.Collect(list);
    }

    internal bool CanProcess()
    {
        var node = this;
        while (node.ProcessMode == ProcessModeEnum.Inherit && node._parent is not null) node = node._parent;
        return node.ProcessMode switch
        {
            ProcessModeEnum.Always => true,
            ProcessModeEnum.WhenPaused => GetTree().Paused,
            ProcessModeEnum.Disabled => false,
            _ => !GetTree().Paused,
        };
    }

    /// <summary>Own visibility and that of every CanvasItem or CanvasLayer above.</summary>
    internal bool IsShown()
    {
        for (var node = this; node is not null; node = node._parent)
        {
            if (node is CanvasItem { Visible: false } || node is CanvasLayer { Visible: false }) return false;
        }
        return true;
    }
}

public class Viewport : Node
{
    internal Rect2 VisibleRect;
    internal bool InputHandled;
    internal Control? FocusOwner;

    public Rect2 GetVisibleRect() => VisibleRect;
    public void SetInputAsHandled() => InputHandled = true;
}

public class Window : Viewport { }

public class CanvasLayer : Node
{
    public int Layer { get; set; } = 1;
    public bool Visible { get; set; } = true;
}

public class CanvasItem : Node
{
    public bool Visible { get; set; } = true;
    public Color Modulate { get; set; } = Colors.White;
}

public class Node2D : CanvasItem
{
    public Vector2 Position { get; set; }
    public float Rotation { get; set; }
    public Vector2 Scale { get; set; } = Vector2.One;
    public Transform2D Transform => new(Rotation, Scale, Position);
    public Transform2D GlobalTransform => GetParent() is Node2D parent ? parent.GlobalTransform * Transform : Transform;

    public Vector2 GlobalPosition
    {
        get => GlobalTransform.Origin;
        set => Position = GetParent() is Node2D parent ? parent.GlobalTransform.AffineInverse() * value : value;
    }
}

public class Polygon2D : Node2D
{
    public Vector2[] Polygon { get; set; } = System.Array.Empty<Vector2>();
    public Color Color { get; set; } = Colors.White;
}

public class CollisionShape2D : Node2D
{
    public Shape2D? Shape { get; set; }
}

/// <summary>Physics is plain: every shape is a circle, from a CollisionShape2D child, else a point.</summary>
public class CollisionObject2D : Node2D
{
    public uint CollisionLayer { get; set; } = 1;
    public uint CollisionMask { get; set; } = 1;

    internal float ShapeRadius => GetChildren().OfType<CollisionShape2D>().FirstOrDefault()?.Shape is CircleShape2D circle ? circle.Radius : 0;

    internal bool Overlaps(PhysicsBody2D body, Vector2 at) =>
        body != this && (body.CollisionLayer & CollisionMask) != 0 && at.DistanceTo(body.GlobalPosition) < ShapeRadius + body.ShapeRadius;
}

public class PhysicsBody2D : CollisionObject2D
{
    /// <summary>
    /// On a hit this stub leaves the body where it was, while Godot moves it up to the point of
    /// contact. This stub also ignores safeMargin and recoveryAsCollision, and its collision holds
    /// only the collider.
    /// </summary>
    public KinematicCollision2D? MoveAndCollide(Vector2 motion, bool testOnly = false, float safeMargin = 0.08f, bool recoveryAsCollision = false)
    {
        var target = GlobalPosition + motion;
        var hit = GetTree().Bodies().FirstOrDefault(body => Overlaps(body, target));
        if (hit is not null) return new KinematicCollision2D(hit);
        if (!testOnly) GlobalPosition = target;
        return null;
    }
}

public class CharacterBody2D : PhysicsBody2D
{
    public enum MotionModeEnum { Grounded, Floating }

    public MotionModeEnum MotionMode { get; set; }
    public Vector2 Velocity { get; set; }

    /// <summary>
    /// This stub applies Velocity with no collision or sliding and always returns false, while
    /// Godot slides the body along what it hits and returns true on a collision.
    /// </summary>
    public bool MoveAndSlide()
    {
        GlobalPosition += Velocity * (float)SceneTree.FrameTime;
        return false;
    }
}

public class Area2D : CollisionObject2D
{
    public static class PropertyName
    {
        public static readonly StringName Monitoring = "Monitoring";
    }

    private bool _monitoring = true;
    internal readonly HashSet<PhysicsBody2D> Overlapping = new();

    public event Action<Node2D>? BodyEntered;

    public bool Monitoring
    {
        get => _monitoring;
        set
        {
            _monitoring = value;
            // Turned off, the area forgets its overlaps, so a body still inside enters again later.
            if (!value) Overlapping.Clear();
        }
    }

    /// <summary>Raises BodyEntered for each body in the mask that starts to overlap.</summary>
    internal void UpdateOverlaps(List<PhysicsBody2D> bodies)
    {
        if (!_monitoring) return;
        Overlapping.RemoveWhere(body => !body.IsInsideTree() || !Overlaps(body, GlobalPosition));
        foreach (var body in bodies)
        {
            if (_monitoring && Overlaps(body, GlobalPosition) && Overlapping.Add(body)) BodyEntered?.Invoke(body);
        }
    }
}

public class KinematicCollision2D : GodotObject
{
    private readonly GodotObject _collider;

    internal KinematicCollision2D(GodotObject collider) => _collider = collider;

    public GodotObject GetCollider() => _collider;
}

public class Control : CanvasItem
{
    private readonly Dictionary<string, object> _themeOverrides = new();

    public event Action? MouseEntered;

    public void AddThemeStyleboxOverride(StringName name, StyleBox stylebox) => _themeOverrides[name] = stylebox;
    public void AddThemeColorOverride(StringName name, Color color) => _themeOverrides[name] = color;
    public void GrabFocus() => GetViewport().FocusOwner = this;
}

public class Label : Control
{
    public string Text { get; set; } = "";
}

public class Button : Control
{
    public string Text { get; set; } = "";
    public bool Disabled { get; set; }

    public event Action? Pressed;
}

public class ProgressBar : Control
{
    public double Value { get; set; }
    public double MaxValue { get; set; } = 100;
}

public class HBoxContainer : Control { }

public class Resource : GodotObject { }

public class PackedScene : Resource
{
    /// <summary>Scene files are not kept, so an instance is a new node of the asked type.</summary>
    public T Instantiate<T>() where T : class => Activator.CreateInstance<T>();
}

public class Shape2D : Resource { }

public class CircleShape2D : Shape2D
{
    public float Radius { get; set; } = 10;
}

public class StyleBox : Resource
{
    /// <summary>
    /// Content margins default to 0 in this stub, unlike Godot's StyleBox, where they default to
    /// -1.
    /// </summary>
    public float ContentMarginLeft { get; set; }
    public float ContentMarginTop { get; set; }
    public float ContentMarginRight { get; set; }
    public float ContentMarginBottom { get; set; }
}

public class StyleBoxFlat : StyleBox
{
    public Color BgColor { get; set; }
    public Color BorderColor { get; set; }
    public int BorderWidthLeft { get; set; }
    public int BorderWidthTop { get; set; }
    public int BorderWidthRight { get; set; }
    public int BorderWidthBottom { get; set; }
    public int CornerRadiusTopLeft { get; set; }
    public int CornerRadiusTopRight { get; set; }
    public int CornerRadiusBottomRight { get; set; }
    public int CornerRadiusBottomLeft { get; set; }
}
