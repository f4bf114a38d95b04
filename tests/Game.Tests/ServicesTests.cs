using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Game.Tests
{
	[Collection("engine")]
	public class ServicesTests
	{
		[Fact]
		public void Explore()
		{
			var log = new System.Text.StringBuilder();
			Engine.Output += s => log.AppendLine(s);
			try {
			using (var p = new Play())
			{
				p.Wait(1);
				p.Save.m_QuestStatusList.Add(new QuestStatus { QuestID = "6a55b3b1-126f-4542-a3d1-da08ab61fd75", Status = QuestStatus.status.Rewarded });
				p.Tap("Play"); p.Wait(8);
				p.Tap("button_shop");
				p.Wait(1);
				log.AppendLine("=== shop\n" + p.Game.Screen());
				p.Tap("Store_StarShop");
				p.Wait(1);
				log.AppendLine("=== star\n" + p.Game.Screen());
				p.Tap("StoreItemSelected"); p.Wait(1);
				log.AppendLine("=== ask\n" + p.Game.Screen());
				p.Tap("YesButton"); p.Wait(1);
				log.AppendLine("=== answer " + p.Save.m_stars + "\n" + p.Game.Screen());
			}
			} finally {
			File.WriteAllText("/tmp/svc/log.txt", log.ToString()); }
		}
	}
}
