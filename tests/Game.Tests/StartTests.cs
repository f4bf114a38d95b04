using Xunit;

namespace Game.Tests
{
	[Collection("engine")]
	public class StartTests
	{
		[Fact]
		public void PlayReachesTheVillageWithItsDefaultLayout()
		{
			using (var p = new Play())
			{
				p.ToVillage();
				Assert.Equal(14, p.Village.mapContainer.transform.childCount);
				Assert.True(p.Shows("Lvl:1"));
			}
		}
	}
}
