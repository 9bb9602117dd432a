/*
 * Projectiles that fly in a straight line, wrap around the screen and expire after Lifetime
 * seconds of unpaused time. Configure sets speed, damage and scale, and must come before Launch
 * because Launch reads Speed. On hitting an Asteroid the bullet marks itself spent, deals its
 * Damage once and frees itself.
 */
using Godot;

namespace Groids;

public partial class Bullet : CharacterBody2D
{
    [Export] public float Speed { get; set; } = 560f;
    [Export] public float Lifetime { get; set; } = 1.15f;
    [Export] public int Damage { get; set; } = 1;

    private float _age;
    private bool _spent;

    public override void _Ready()
    {
        ProcessMode = ProcessModeEnum.Pausable;
        MotionMode = MotionModeEnum.Floating;
        CollisionLayer = 1 << 2;
        // Layer bit 2 with mask bit 1 lets MoveAndCollide stop on asteroids.
        CollisionMask = 1 << 1;
        AddToGroup("bullets");
    }

    public void Configure(float speed, int damage, float scale)
    {
        Speed = speed;
        Damage = damage;
        Scale = Vector2.One * scale;
    }

    public void Launch(Vector2 direction)
    {
        // A near-zero direction falls back to straight up instead of normalizing to garbage.
        var normalized = direction.LengthSquared() > 0.0001f ? direction.Normalized() : Vector2.Up;
        Velocity = normalized * Speed;
        // Adding a quarter turn makes a sprite drawn pointing up face the direction of travel.
        Rotation = normalized.Angle() + Mathf.Pi * 0.5f;
    }

    public override void _PhysicsProcess(double delta)
    {
        if (_spent || GetTree().Paused)
        {
            return;
        }

        var collision = MoveAndCollide(Velocity * (float)delta);
        if (collision?.GetCollider() is Asteroid asteroid)
        {
            // Set before TakeHit so this bullet cannot deal damage again before it is freed.
            _spent = true;
            asteroid.TakeHit(Damage);
            QueueFree();
            return;
        }

        ScreenWrap.Apply(this);
        _age += (float)delta;
        if (_age >= Lifetime)
        {
            QueueFree();
        }
    }
}
