using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One short test a job of the game, through the level as the start builds it.</summary>
public class Jobs
{
	[Fact]
	public void JoinAndSpawn()
	{
		Level level = Level.Build();
		level.Play("5 pad1.Action1");
		level.Play("5");
		level.Play("5 pad2.Action1");
		level.Play("5 pad1.Action1");
		level.Play("30");
		PlayerController[] characters = Object.FindObjectsOfType<PlayerController>();
		Assert.Equal(2, characters.Length);
		Assert.Equal(Color.red, characters[0].Player.playerColour);
		Assert.Equal(Color.blue, characters[1].GetComponentInChildren<SpriteRenderer>().color);
		Assert.True(level.Titlecard.TitleCard.rectTransform.anchoredPosition.y > 100);
		Assert.True(level.Titlecard.StartPrompt.color.a < 1);
	}
}
