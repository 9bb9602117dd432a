/*
 * Drives the player ship: each physics frame it turns and thrusts from input, caps speed, moves,
 * wraps around the screen and fires bullet volleys. The exported base stats are scaled or extended
 * by the Loadout upgrades. A shared invulnerability timer turns hurtbox monitoring off and blinks
 * the ship, then turns monitoring back on when it runs out. Asteroid contact calls Die, which
 * spends a shield charge (and grants a short invulnerability) before killing the ship. After a
 * death, Reset must be called to restore visibility and controls.
 */
using Godot;

namespace Groids;

public partial class Player : CharacterBody2D
{
    [Signal] public delegate void DiedEventHandler();

    [Export] public float RotationSpeed { get; set; } = 4.2f;
    [Export] public float ThrustAcceleration { get; set; } = 340f;
    [Export] public float MaxSpeed { get; set; } = 420f;
    [Export] public float FireCooldown { get; set; } = 0.22f;
    [Export] public int MaxBullets { get; set; } = 4;
    [Export] public float MuzzleOffset { get; set; } = 18f;
    [Export] public PackedScene? BulletScene { get; set; }
    public PlayerLoadout Loadout { get; } = new();

    private Polygon2D _hull = null!;
    private Polygon2D _flame = null!;
    private Polygon2D _shieldVisual = null!;
    private Area2D _hurtbox = null!;
    private float _fireTimer;
    private float _invulnerableTimer;
    private bool _alive = true;
    private bool _canControl = true;

    public bool IsAlive => _alive;
    public bool IsInvulnerable => _invulnerableTimer > 0;
    /// <summary>
    /// Rotation 0 points the nose up the screen, because local Y points down in Godot 2D.
    /// </summary>
    public Vector2 Forward => -Transform.Y;
    public float MagnetRadius => Loadout.MagnetRadius;
    public int GetUpgradeRank(UpgradeId id) => Loadout.GetStack(id);
    private float CurrentMaxSpeed => MaxSpeed * Loadout.MaxSpeedMultiplier;
    private float CurrentThrust => ThrustAcceleration * Loadout.ThrustMultiplier;
    private float CurrentFireCooldown => FireCooldown * Loadout.FireCooldownMultiplier;
    /// <summary>
    /// Each extra-bullet stack adds 4 to the on-screen cap: a base of 4 with 2 stacks allows 12
    /// bullets.
    /// </summary>
    private int CurrentMaxBullets => MaxBullets + Loadout.ExtraBulletStacks * 4;

    public override void _Ready()
    {
        ProcessMode = ProcessModeEnum.Pausable;
        MotionMode = MotionModeEnum.Floating;
        CollisionLayer = 1;
        // With an empty mask, MoveAndSlide never collides, so damage only comes through the
        // hurtbox signal.
        CollisionMask = 0;
        AddToGroup("player");

        _hull = GetNode<Polygon2D>("Hull");
        _flame = GetNode<Polygon2D>("Flame");
        _shieldVisual = GetNode<Polygon2D>("Shield");
        _hurtbox = GetNode<Area2D>("Hurtbox");
        _flame.Visible = false;
        // The hurtbox scans layer 2, where the rocks sit.
        _hurtbox.CollisionMask = 1 << 1;

        BuildShieldVisual();
        _hurtbox.BodyEntered += OnHurtboxBodyEntered;
        BulletScene ??= GD.Load<PackedScene>("res://scenes/bullet.tscn");
        RefreshFromLoadout();
    }

    public void Reset(Vector2 position)
    {
        GlobalPosition = position;
        Velocity = Vector2.Zero;
        Rotation = 0;
        Visible = true;
        _alive = true;
        _canControl = true;
        _fireTimer = 0;
        _flame.Visible = false;
        SetInvulnerable(2.0f);
        SetPhysicsProcess(true);
        RefreshFromLoadout();
    }

    public void ResetProgression()
    {
        Loadout.Clear();
        RefreshFromLoadout();
    }

    public void SetInvulnerable(float seconds)
    {
        _invulnerableTimer = seconds;
        // Monitoring is changed deferred because this can run inside the hurtbox's own BodyEntered
        // callback during physics.
        _hurtbox.SetDeferred(Area2D.PropertyName.Monitoring, false);
    }

    public void SetControlsEnabled(bool enabled)
    {
        _canControl = enabled;
        if (!enabled) _flame.Visible = false;
    }

    public void GrantShield()
    {
        // Shield charges are capped at 3.
        Loadout.ShieldCharges = Mathf.Min(Loadout.ShieldCharges + 1, 3);
        RefreshFromLoadout();
    }

    public void RefreshFromLoadout()
    {
        // The null check covers calls made before _Ready has fetched the node.
        if (_shieldVisual != null) _shieldVisual.Visible = _alive && Loadout.ShieldCharges > 0;
    }

    public override void _PhysicsProcess(double delta)
    {
        if (GetTree().Paused) return;
        float dt = (float)delta;
        UpdateInvulnerability(dt);
        // Invulnerability still counts down while controls are disabled, so the blink and hurtbox
        // re-enable keep working.
        if (!_alive || !_canControl) return;

        if (Input.IsActionPressed("rotate_left")) Rotation -= RotationSpeed * dt;
        if (Input.IsActionPressed("rotate_right")) Rotation += RotationSpeed * dt;

        bool thrusting = Input.IsActionPressed("thrust");
        _flame.Visible = thrusting;
        if (thrusting)
        {
            Velocity += Forward * CurrentThrust * dt;
            float speed = Velocity.Length();
            // Scales the velocity back onto the cap while keeping its direction: 500 against a cap
            // of 420 multiplies it by 0.84.
            if (speed > CurrentMaxSpeed) Velocity *= CurrentMaxSpeed / speed;
        }

        MoveAndSlide();
        ScreenWrap.Apply(this);

        // The timer keeps falling below zero while not shooting, so the next press fires at once.
        _fireTimer -= dt;
        if (Input.IsActionPressed("shoot") && _fireTimer <= 0) TryShoot();
    }

    public void Die()
    {
        // A hit during invulnerability is ignored and doesn't use up a shield charge.
        if (!_alive || IsInvulnerable) return;
        if (ConsumeShield())
            return;
        _alive = false;
        _canControl = false;
        Visible = false;
        Velocity = Vector2.Zero;
        _flame.Visible = false;
        _shieldVisual.Visible = false;
        _hurtbox.SetDeferred(Area2D.PropertyName.Monitoring, false);
        EmitSignal(SignalName.Died);
    }

    private bool ConsumeShield()
    {
        if (Loadout.ShieldCharges <= 0)
            return false;
        Loadout.ShieldCharges--;
        RefreshFromLoadout();
        SetInvulnerable(1.25f);
        return true;
    }

    private void TryShoot()
    {
        if (BulletScene == null) return;
        int shot = Loadout.ProjectileCount;
        int bullets = GetTree().GetNodesInGroup("bullets").Count;
        // The whole volley is refused if it would pass the cap: 3 live bullets plus a 2-shot
        // volley against a cap of 4 fires nothing.
        if (bullets + shot > CurrentMaxBullets) return;
        _fireTimer = CurrentFireCooldown;
        // Each extra projectile widens the fan by 14 degrees: 3 shots span 28 degrees, at -14, 0
        // and 14.
        float spread = Mathf.DegToRad(14f * (shot - 1));
        Node parent = GetParent() ?? GetTree().CurrentScene;
        float speed = 560f * Loadout.BulletSpeedMultiplier;
        for (int i = 0; i < shot; i++)
        {
            float angle = 0f;
            if (shot > 1)
            {
                float t = i / (float)(shot - 1);
                angle = Mathf.Lerp(-spread * 0.5f, spread * 0.5f, t);
            }
            Bullet bullet = BulletScene.Instantiate<Bullet>();
            bullet.GlobalPosition = GlobalPosition + Forward.Rotated(angle) * MuzzleOffset;
            // The bullet is added to the tree before Configure and Launch run.
            parent.AddChild(bullet);
            bullet.Configure(speed, Loadout.BulletDamage, Loadout.BulletScale);
            bullet.Launch(Forward.Rotated(angle));
        }
    }

    private void UpdateInvulnerability(float dt)
    {
        if (_invulnerableTimer <= 0) return;
        _invulnerableTimer -= dt;
        // The floor of timer times 12 flips parity every 1/12 second, so the ship blinks about six
        // times a second.
        Visible = Mathf.PosMod(Mathf.Floor(_invulnerableTimer * 12f), 2f) < 1f;
        // Monitoring stays off after death, so a dead ship isn't hit again before Reset.
        if (_invulnerableTimer <= 0 && _alive)
        {
            Visible = true;
            _hurtbox.SetDeferred(Area2D.PropertyName.Monitoring, true);
        }
    }

    private void OnHurtboxBodyEntered(Node2D body)
    {
        if (body is Asteroid) Die();
    }

    private void BuildShieldVisual()
    {
        // Builds a 20-sided polygon of radius 22 as the shield ring; it is shown only while
        // charges remain.
        Vector2[] points = new Vector2[20];
        for (int i = 0; i < points.Length; i++)
        {
            float angle = Mathf.Tau * i / points.Length;
            points[i] = Vector2.FromAngle(angle) * 22f;
        }
        _shieldVisual.Polygon = points;
        _shieldVisual.Color = new Color(0.35f, 0.85f, 1f, 0.32f);
        _shieldVisual.Visible = false;
    }
}
