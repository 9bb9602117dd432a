/*
 * An experience pickup wraps around the screen and drifts toward a living player inside the magnet
 * radius. It is collected on body contact or once within the player's collect radius. Collect
 * reports Amount to the game manager and frees the node, with a flag so this happens once. Amount
 * also sets the visual scale.
 */
using Godot;

namespace Groids;

public partial class XpPickup : Area2D
{
    [Export]
    public int Amount { get; set; } = 5;

    /// <summary>
    /// Contact and the distance check can both fire before QueueFree takes effect, so this blocks a
    /// second report.
    /// </summary>
    private bool _collected;

    public override void _Ready()
    {
        ProcessMode = ProcessModeEnum.Pausable;
        // Layer 0 means nothing detects this area; mask 1 lets it detect bodies on layer 1.
        CollisionLayer = 0;
        CollisionMask = 1;
        AddToGroup("xp_pickups");
        BodyEntered += OnBodyEntered;
        ApplyVisualScale();
    }

    public void Initialize(int amount, Vector2 position)
    {
        Amount = amount;
        GlobalPosition = position;
        // Amount may change here after _Ready, so the scale is recomputed.
        ApplyVisualScale();
    }

    public override void _Process(double delta)
    {
        if (_collected || GetTree().Paused)
            return;

        ScreenWrap.Apply(this);

        if (GetTree().GetFirstNodeInGroup("player") is not Player player || !player.IsAlive)
            return;

        var dist = GlobalPosition.DistanceTo(player.GlobalPosition);
        if (dist <= player.Loadout.CollectRadius)
        {
            Collect();
            return;
        }

        var magnet = player.MagnetRadius;
        if (magnet > 0f && dist <= magnet)
            GlobalPosition = GlobalPosition.MoveToward(player.GlobalPosition, player.Loadout.MagnetPullSpeed * (float)delta);
    }

    private void OnBodyEntered(Node2D body)
    {
        if (body is Player)
            Collect();
    }

    private void Collect()
    {
        if (_collected)
            return;
        _collected = true;

        if (GetTree().GetFirstNodeInGroup("game") is GameManager game)
            game.NotifyXpCollected(Amount);

        QueueFree();
    }

    private void ApplyVisualScale()
    {
        // Amount 5 gives about 0.83; 0 clamps up to 0.7; 20 gives 1.36, clamped to 1.35.
        var scale = Mathf.Clamp(0.65f + Amount / 28f, 0.7f, 1.35f);
        Scale = Vector2.One * scale;
    }
}
