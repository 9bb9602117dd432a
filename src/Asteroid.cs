/*
 * Drifting, spinning rocks in three sizes whose score, experience, hit points and radius come from
 * parallel tables indexed by the numeric value of Size. Initialize or RandomizeMotion set state
 * after creation, and ApplySizeVisuals rebuilds the jagged polygon and collision circle once the
 * node is ready. Each physics frame moves the rock directly, wraps it around the screen and fades
 * any hit flash. TakeHit counts damage down and, on reaching zero, reports the kill to the node in
 * the "game" group before freeing itself.
 */
using Godot;

namespace Groids;

public partial class Asteroid : CharacterBody2D
{
    private static readonly int[] PointValues = { 20, 50, 100 };
    private static readonly int[] XpValues = { 18, 10, 5 };
    private static readonly int[] HitPoints = { 3, 2, 1 };
    private static readonly float[] Radii = { 48f, 28f, 14f };

    private Polygon2D _visual = null!;
    private CollisionShape2D _collision = null!;
    /// <summary>
    /// Stays 3 unless Initialize assigns the size-based value.
    /// </summary>
    private int _hitPoints = 3;
    private float _spin;
    private float _flashTimer;
    private bool _dead;

    [Export]
    public AsteroidSize Size { get; set; }

    public int PointValue => PointValues[(int)Size];
    public int XpValue => XpValues[(int)Size];
    public float Radius => Radii[(int)Size];

    public override void _Ready()
    {
        ProcessMode = ProcessModeEnum.Pausable;
        MotionMode = MotionModeEnum.Floating;
        // Sits on physics layer bit 1 with an empty mask, so asteroids detect nothing themselves
        // and only bullets, whose mask includes bit 1, hit them.
        CollisionLayer = 1 << 1;
        CollisionMask = 0;
        AddToGroup("asteroids");
        _visual = GetNode<Polygon2D>("Visual");
        _collision = GetNode<CollisionShape2D>("CollisionShape2D");
        // Initialize may run before the node enters the tree, when ApplySizeVisuals returns early,
        // so the shape is built again here.
        ApplySizeVisuals();
    }

    public void Initialize(AsteroidSize size, Vector2 position, Vector2 velocity)
    {
        Size = size;
        Name = $"{size}Asteroid";
        GlobalPosition = position;
        Velocity = velocity;
        _hitPoints = HitPoints[(int)size];
        ApplySizeVisuals();
    }

    public void RandomizeMotion()
    {
        // Smaller rocks move faster; a Medium rock, for example, gets a speed between 70 and 140
        // pixels per second in a random direction.
        var speedRange = Size switch
        {
            AsteroidSize.Large => new Vector2(40, 85),
            AsteroidSize.Medium => new Vector2(70, 140),
            _ => new Vector2(110, 200)
        };
        var speed = (float)GD.RandRange(speedRange.X, speedRange.Y);
        var angle = (float)GD.RandRange(0, Mathf.Pi * 2);
        Velocity = Vector2.FromAngle(angle) * speed;
        _spin = (float)GD.RandRange(-0.9, 0.9);
        Rotation = (float)GD.RandRange(0, Mathf.Pi * 2);
    }

    public override void _PhysicsProcess(double delta)
    {
        if (GetTree().Paused)
        {
            return;
        }

        var d = (float)delta;
        // Position is set directly rather than through MoveAndSlide, so asteroids pass through
        // each other without colliding.
        GlobalPosition += Velocity * d;
        Rotation += _spin * d;
        ScreenWrap.Apply(this);

        if (_flashTimer > 0f)
        {
            _flashTimer -= d;
            if (_flashTimer <= 0f)
            {
                _visual.Modulate = Colors.White;
            }
        }
    }

    public void TakeHit(int damage = 1)
    {
        // Prevents a second kill report when several hits land before QueueFree takes effect.
        if (_dead)
        {
            return;
        }

        // Damage of zero or less still removes one point; a rock with 2 hit points survives one
        // hit with 1 left and flashes red for 0.08 seconds.
        _hitPoints -= Mathf.Max(1, damage);
        if (_hitPoints > 0)
        {
            _flashTimer = 0.08f;
            _visual.Modulate = new Color(1f, 0.45f, 0.45f);
            return;
        }

        _dead = true;
        // Leaves the group at once so anything counting "asteroids" no longer sees it while it
        // waits to be freed.
        RemoveFromGroup("asteroids");
        if (GetTree().GetFirstNodeInGroup("game") is GameManager game)
        {
            game.NotifyAsteroidDestroyed(this);
        }

        QueueFree();
    }

    private void ApplySizeVisuals()
    {
        if (!IsNodeReady())
        {
            return;
        }

        var radius = Radius;
        var sides = Size == AsteroidSize.Small ? 8 : 10;
        var points = new Vector2[sides];
        for (var i = 0; i < sides; i++)
        {
            var angle = Mathf.Tau * i / sides;
            // Each vertex is scaled by 0.7 to 1.14, so a radius-48 rock has vertices between 33.6
            // and about 54.7 pixels out.
            var jitter = (float)GD.RandRange(0.7, 1.14);
            points[i] = Vector2.FromAngle(angle) * radius * jitter;
        }

        _visual.Polygon = points;
        _visual.Color = new Color(0.82f, 0.84f, 0.88f);
        // The collision circle is 84% of the radius, 40.32 pixels for radius 48.
        _collision.Shape = new CircleShape2D { Radius = radius * 0.84f };
    }
}
