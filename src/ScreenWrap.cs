/*
 * Moves a node to the opposite side of the visible rect once it passes an edge, checking each axis
 * on its own.
 */
using Godot;

namespace Groids;

/// <summary>Wraps a 2D node around the visible rect edges.</summary>
public static class ScreenWrap
{
	public static void Apply(Node2D node)
	{
		Rect2 rect = node.GetViewport().GetVisibleRect();
		Vector2 pos = node.GlobalPosition;
		Vector2 origin = rect.Position;
		Vector2 size = rect.Size;

		if (pos.X < origin.X)
		{
			// The position shifts by only one width per call, e.g. -5 with width 1024 becomes
			// 1019.
			pos.X += size.X;
		}
		else if (pos.X > origin.X + size.X)
		{
			pos.X -= size.X;
		}

		if (pos.Y < origin.Y)
		{
			pos.Y += size.Y;
		}
		else if (pos.Y > origin.Y + size.Y)
		{
			pos.Y -= size.Y;
		}

		node.GlobalPosition = pos;
	}
}
