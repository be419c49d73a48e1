using UnityEngine;
using Xunit;

public class StageTests
{
	[Fact]
	public void OpeningStartsTheScriptAndShowsTheFirstMessage()
	{
		var enemy = Play.Stage(1);
		Assert.False(enemy.isStart);
		Play.Do("wait 2");
		Assert.True(enemy.isStart);
		Assert.Equal("Flame Orb appeared!", enemy.enemyMessage.text);
	}
}
