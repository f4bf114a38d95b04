using System;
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
		static SaveData.MiniBuildInfo B(string id, float x, float z, int state)
		{
			return new SaveData.MiniBuildInfo { toolID = id, pos = new Vector3(x, 0, z), state = state };
		}

		static Vector2 Gui(Vector3 world)
		{
			var s = Camera.main.WorldToScreenPoint(world);
			return new Vector2(s.x, Screen.height - s.y);
		}

		[Fact]
		public void Explore21()
		{
			var log = new System.Text.StringBuilder();
			Action<string> w = s => log.AppendLine(s);
			Engine.Output += w;
			try {
			using (var p = new Play())
			{
				p.Save.m_QuestStatusList.Add(new QuestStatus { QuestID = "6a55b3b1-126f-4542-a3d1-da08ab61fd75", Status = QuestStatus.status.Rewarded });
				p.Save.m_mapList = new System.Collections.Generic.List<SaveData.MiniBuildInfo> { B("4adfee56-8886-462a-b914-9432ee3da3f3", -8, 0, 1), B("484ff2a9-4790-4ac8-83ba-b16a484a5bf8", 8, 0, 1) };
				p.ToVillage();
				if (p.Shows("buttonExit")) { p.Tap("buttonExit"); p.Wait(1); }
				log.AppendLine("=== village\n" + p.Game.Screen());
				p.Tap("button_shop"); p.Wait(1);
				p.Run("drag 512 375 512 375"); p.Wait(1);
				log.AppendLine("=== placing " + p.Village.villageState + " " + (p.Village.placing ? p.Village.placing.transform.position.ToString() : "") + "\n" + p.Game.Screen());
				p.Tap("button_accept"); p.Wait(1);
				log.AppendLine("=== accepted " + string.Join(";", AndroidNotifications.Scheduled) + "\n" + p.Game.Screen());
				var g = Gui(new Vector3(8, 1.5f, 0));
				p.Game.Tap(g.x, g.y); p.Wait(1);
				log.AppendLine("=== workshop " + p.Village.villageState + "\n" + p.Game.Screen());
			}
			} finally {
			Engine.Output -= w;
			File.WriteAllText("/tmp/svc/log21.txt", log.ToString()); }
		}

		[Fact]
		public void Explore()
		{
			var log = new System.Text.StringBuilder();
			Action<string> w = s => log.AppendLine(s);
			Engine.Output += w;
			try {
			using (var p = new Play(server: true))
			{
				p.Wait(1);
				foreach (var q in new[] { "b4bc0925-33c9-440b-8a72-983a65a62466", "6a55b3b1-126f-4542-a3d1-da08ab61fd75" })
					p.Save.m_QuestStatusList.Add(new QuestStatus { QuestID = q, Status = QuestStatus.status.Rewarded });
				p.Save.m_QuestStatusList.Add(new QuestStatus { QuestID = "afd394bb-1dd6-4ceb-8bab-5954761191c5", Status = QuestStatus.status.Rewarded, Repeatable = true, LastCompletionTime = DateTime.Now.ToString() });
				var tree = B("e62dfed2-ff04-42ed-a385-b0b3491745e2", 0, -8, 12); tree.tappableRank = 1; tree.tappableTime = 50; tree.tappableFailure = -50;
				var stolen = B("484ff2a9-4790-4ac8-83ba-b16a484a5bf8", 8, 0, 10); stolen.awardBells = 25; stolen.awardXP = 5;
				var building = B("4adfee56-8886-462a-b914-9432ee3da3f3", -8, 0, 4); building.constructTime = building.timerConstruct = 30;
				p.Save.m_mapList = new System.Collections.Generic.List<SaveData.MiniBuildInfo> { tree, stolen, building, B("a559f61e-919f-48fe-b0c1-056be2cb3102", 8, 10, 1) };
				p.ToVillage();
				log.AppendLine("=== village\n" + p.Game.Screen());
				foreach (var pos in new[] { new Vector3(0, 2, -8), new Vector3(8, 1.5f, 0), new Vector3(-8, 1.5f, 0) })
				{
					if (p.Shows("buttonExit")) { p.Tap("buttonExit"); p.Wait(1); }
					var g = Gui(pos);
					log.AppendLine("=== tap at " + g);
					p.Game.Tap(g.x, g.y); p.Wait(1);
					log.AppendLine("=== tapped " + pos + " " + p.Village.villageState + " exp " + p.Save.m_Exp + " bells " + p.Save.m_bells + "\n" + p.Game.Screen());
					p.Tap("Watch Video"); p.Wait(1);
					log.AppendLine("=== video " + p.Village.villageState + " exp " + p.Save.m_Exp + " bells " + p.Save.m_bells + "\n" + p.Game.Screen());
					p.Wait(2);
					log.AppendLine("=== state " + string.Join(",", p.Save.m_mapList.Select(m => m.toolID.Substring(0, 8) + ":" + m.state)));
				}
				var santa = UnityEngine.Object.FindObjectsOfType(typeof(villageNPC)).Cast<villageNPC>().FirstOrDefault(n => n.characterID.StartsWith("03aee4dd"));
				log.AppendLine("=== santa " + santa);
				if (p.Shows("buttonExit")) { p.Tap("buttonExit"); p.Wait(1); }
				var sg = Gui(new Vector3(8, 2, 10)); log.AppendLine("santa at " + santa.transform.position + " gui " + sg); RaycastHit h; if (Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(sg.x, Screen.height - sg.y, 0)), out h, 300, 1 + (1 << 8))) log.AppendLine("hit " + h.transform.name + " " + h.transform.tag + " npc " + h.transform.GetComponent<GridMapObject>().myNPCscr);
				p.Game.Tap(sg.x, sg.y); p.Wait(1);
				log.AppendLine("=== tapped santa " + p.Village.villageState + "\n" + p.Game.Screen());
				p.Tap("Watch Video"); p.Wait(1);
				log.AppendLine("=== video " + p.Village.villageState + " " + p.GS.GetQuestStatus("afd394bb-1dd6-4ceb-8bab-5954761191c5") + "\n" + p.Game.Screen());
			}
			} finally {
			Engine.Output -= w;
			File.WriteAllText("/tmp/svc/log.txt", log.ToString()); }
		}
	}
}
