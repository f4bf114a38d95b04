using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	[Collection("engine")]
	public class VillageTests
	{
		readonly ITestOutputHelper o;
		public VillageTests(ITestOutputHelper o) { this.o = o; }

		static readonly string[] Tutorial = { "60b551ef-5c83-4ef1-9240-64251903620b", "91fd08f2-edd0-487e-ad2d-96ec3df30b3b",
			"66145d39-da60-4123-9342-f0dd891b5d73", "53e67dc1-767e-414a-b2d8-60eddd0f95a0", "b4bc0925-33c9-440b-8a72-983a65a62466",
			"81dcb971-e36f-474d-ade5-c184e1ea269b", "dafb1fbb-d369-4c56-813e-30a71aa4eaf0", "404c5f25-77c4-4346-9073-c2714adea6a1",
			"e0af585f-7932-4035-bb52-faf19c05dabb", "32ece0ef-8116-4ffb-b0b6-fe0813d86cd9", "6a55b3b1-126f-4542-a3d1-da08ab61fd75" };

		static void PastTutorial(Play p)
		{
			foreach (var id in Tutorial)
				p.Save.m_QuestStatusList.Add(new QuestStatus { QuestID = id, Status = QuestStatus.status.Rewarded });
		}

		static Vector2 Gui(Vector3 world)
		{
			var s = Camera.main.WorldToScreenPoint(world);
			return new Vector2(s.x, Screen.height - s.y);
		}

		[Fact]
		public void Scratch()
		{
			using (var p = new Play())
			{
				Engine.Output += o.WriteLine;
				PastTutorial(p);
				p.ToVillage();
				o.WriteLine(p.Game.Screen());
				p.Tap("button_shop");
				p.Wait(1);
				o.WriteLine(p.Game.Screen());
				Input.InjectDrag(512, 375, 512, 375); p.Game.Settle();
				p.Wait(1);
				o.WriteLine(p.Game.Screen());
				o.WriteLine(p.Village.villageState + " " + p.Village.placing);
				var a = Gui(p.Village.placing.transform.position); var b = Gui(new Vector3(8, 0, 8));
				o.WriteLine(a + " -> " + b + " " + p.Village.placing_mesh.material.color);
				Input.InjectDrag(a.x, a.y, b.x, b.y); p.Game.Settle();
				o.WriteLine(p.Village.placing.transform.position + " " + p.Village.placing_mesh.material.color);
				p.Wait(0.5f);
				o.WriteLine(p.Game.Screen());
				p.Tap("button_accept");
				p.Wait(3);
				p.Tap("button_move");
				p.Wait(0.5f);
				o.WriteLine(p.Village.villageState+"");
				var h = Gui(new Vector3(9, 1.5f, 8)); p.Game.Tap(h.x, h.y); p.Wait(0.5f);
				o.WriteLine(p.Village.villageState + " " + p.Village.placing);
				a = Gui(new Vector3(9, 0, 8)); b = Gui(new Vector3(9, 0, 14));
				Input.InjectDrag(a.x, a.y, b.x, b.y); p.Game.Settle(); p.Wait(0.5f);
				p.Tap("button_rotate"); p.Wait(0.5f);
				o.WriteLine(p.Game.Screen());
				p.Tap("button_accept"); p.Wait(3);
				o.WriteLine(p.Village.villageState + " " + string.Join(",", p.Save.m_mapList.Select(m => m.toolID.Substring(0,8) + m.pos + m.orientation)));
				h = Gui(new Vector3(6, 1, 0)); p.Game.Tap(h.x, h.y); p.Wait(0.5f);
				o.WriteLine(p.Village.villageState + " " + p.Village.placing);
				p.Tap("button_cancel"); p.Wait(0.5f);
				o.WriteLine(p.Game.Screen());
				p.Tap("Yes"); p.Wait(3);
				o.WriteLine(p.Village.villageState + " " + p.Save.m_bells + " " + p.Save.m_mapList.Count);
			}
		}
	}
}
