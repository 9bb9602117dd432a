/*
 * A data resource describing one upgrade: its id, display text, and the stack cap used when
 * choices are picked.
 */
using Godot;

namespace Groids;

[GlobalClass]
public partial class UpgradeDefinition : Resource
{
	[Export]
	public UpgradeId Id { get; set; }

	[Export]
	public string Title { get; set; } = "";

	[Export]
	public string Description { get; set; } = "";

	[Export]
	public int MaxStacks { get; set; } = 5;

	/// <summary>
	/// Godot needs a parameterless constructor to create resources when loading them.
	/// </summary>
	public UpgradeDefinition()
	{
	}

	public UpgradeDefinition(UpgradeId id, string title, string description, int maxStacks)
	{
		Id = id;
		Title = title;
		Description = description;
		MaxStacks = maxStacks;
	}
}
