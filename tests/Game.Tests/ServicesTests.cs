/*
 * Drives the game through the Play host to check device notifications, rewarded and interstitial
 * videos, and the star shop. Seed marks one quest giver's whole quest group as rewarded and can
 * replace the saved map, so a test opens on a chosen village with that chain done. TapAt,
 * PickStoreItem and ClearVillage turn world points and menu paths into taps, drags and key
 * presses. Notes reads the keys of the scheduled Android notifications between steps. The class
 * sits in the "engine" collection, so xUnit does not run it in parallel with the other tests
 * sharing the engine's static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Game.Tests
{
	/// <summary>Device notifications, ads and the star shop, played through the host with the device, ad and
	/// billing stand-ins.</summary>
	[Collection("engine")]
	public class ServicesTests
	{
		/// <summary>
		/// Tool IDs compared as plain strings against the saved map entries' toolID.
		/// </summary>
		const string ElfHouse = "4adfee56-8886-462a-b914-9432ee3da3f3", Workshop = "484ff2a9-4790-4ac8-83ba-b16a484a5bf8",
			Hangar = "ebc8adb7-eb98-4c67-94a7-b79a52e9f67c", Snowball = "37b7b775-03d7-4fbe-9128-53f13e78b749",
			GrandTree = "e62dfed2-ff04-42ed-a385-b0b3491745e2";

		/// <summary>
		/// Makes a saved-map entry on the ground plane (y = 0) at (x, z); state is kept as the raw
		/// integer the save stores.
		/// </summary>
		static SaveData.MiniBuildInfo B(string id, float x, float z, int state)
		{
			return new SaveData.MiniBuildInfo { toolID = id, pos = new Vector3(x, 0, z), state = state };
		}

		/// <summary>Sir Snowball's quests (the tutorial among them) all rewarded just now, and the village map given.</summary>
		static void Seed(Play p, params SaveData.MiniBuildInfo[] map)
		{
			// Each quest is stored as Rewarded and Repeatable, with the current time as its last
			// completion.
			foreach (var q in GenericEditor.GetGroup("Group_Quests:Quest Giver:97647444-67f6-4055-b8de-fb9cfeeaa9e2"))
				p.Save.m_QuestStatusList.Add(new QuestStatus { QuestID = q.UniqueID, Status = QuestStatus.status.Rewarded,
					Repeatable = true, LastCompletionTime = DateTime.Now.ToString() });
			// With no entries the save keeps its own map; otherwise the given list replaces it
			// whole.
			if (map.Length > 0)
				p.Save.m_mapList = map.ToList();
		}

		/// <summary>
		/// Closes an open panel first so the tap reaches the scene, then projects the point and
		/// flips y, because GUI y runs down and screen y runs up: screen y 100 on a 768-high screen
		/// is tapped at GUI y 668.
		/// </summary>
		static void TapAt(Play p, Vector3 world)
		{
			if (p.Shows("buttonExit")) p.Tap("buttonExit");
			p.Wait(1);
			var s = Camera.main.WorldToScreenPoint(world);
			p.Game.Tap(s.x, Screen.height - s.y);
			p.Wait(1);
		}

		/// <summary>
		/// Keys of the scheduled notifications, which the asserts match against message texts.
		/// </summary>
		static string[] Notes { get { return AndroidNotifications.Scheduled.Select(n => n.Key).ToArray(); } }

		/// <summary>A drag on the spot, as a finger rests on the store's selected item.</summary>
		static void PickStoreItem(Play p)
		{
			// Start and end are the same point, so this is a press without movement at (512, 375).
			p.Run("drag 512 375 512 375");
			p.Wait(0.5f);
		}

		static void ClearVillage(Play p)
		{
			// Escape leaves the village, and the three-second wait lets the menu come up before
			// Options is tapped.
			p.Run("key Escape");
			p.Wait(3);
			p.Tap("Options");
			p.Tap("ClearVillage2");
			p.Tap("Yes");
		}

		[Fact]
		public void NotificationsForABuildAToyAMiniGameLockAndLeavingTheGame()
		{
			// A fresh folder per run, so the prefs flushed below are the only saved state this
			// game reads.
			string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
			Engine.PersistentDataPath = dir;
			Directory.CreateDirectory(dir);
			PUSH.STARTED = false;	// a new process: the saved buffer is read afresh
			// One hour ahead in PUSH's own time base, so both buffered notes are still pending at
			// load.
			int later = PUSH.Get_Current_Time() + 3600;
			// Entries end with ';' and their fields are split by ','; the first text itself holds
			// a ';', and the test needs the second entry to survive it.
			PreviewLabs.PlayerPrefs.SetString("push_buffer", "note,Come back; soon," + later + ";tree,Your tree is ready!," + later + ";");
			PreviewLabs.PlayerPrefs.Flush();
			using (var p = new Play(server: true, dir: dir))
			{
				// The three buildings sit at fixed points so TapAt can reach them below.
				Seed(p, B(ElfHouse, -8, 0, 1), B(Workshop, 8, 0, 1), B(Hangar, 0, -10, 1));
				p.ToVillage();
				Assert.Contains("Your tree is ready!", Notes);	// kept from the last run past a text with a ';'

				p.Tap("button_shop");
				PickStoreItem(p);
				p.Tap("button_accept");
				Assert.Contains("Elf House is complete!", Notes);
				// The tap aims 1.5 above the workshop's ground point at (8, 0).
				TapAt(p, new Vector3(8, 1.5f, 0));
				p.Tap("Toy Blocks");
				Assert.Contains("Your Toy Blocks are ready!", Notes);
				Assert.Contains("Elf House is complete!", Notes);

				TapAt(p, new Vector3(0, 1.5f, -10));
				p.Tap("button_play");
				p.Wait(3);
				p.Tap("General_Play");
				p.Tap("General_Play");
				PickStoreItem(p);
				p.Run("drag 300 600 300 600");
				// Polls up to 300 times at 0.2 s each, so at most 60 s of game time, for the
				// results screen.
				for (int i = 0; i < 300 && !p.Shows("Minigame_Results_Continue"); i++) p.Wait(0.2f);
				Assert.Contains("Reds Flight School is now available!", Notes);
				p.Tap("Minigame_Results_Continue");
				p.Wait(3);

				Engine.Pause(true);
				Assert.Contains("Reds Flight School is now available!", Notes);
				Engine.Pause(false);
				// Clearing the village empties the schedule; quitting then leaves just the
				// come-back reminder.
				ClearVillage(p);
				Assert.Empty(Notes);
				p.Run("quit");
				Assert.Equal(new[] { "Your elves miss you!" }, Notes);
			}
		}

		[Fact]
		public void FreeStarVideoInTheStoreAndTheInterstitialOnItsTimer()
		{
			// Engine output lines are kept to see when the interstitial call is logged; the
			// handler is removed in finally so later tests don't add to this list.
			var log = new List<string>();
			Action<string> keep = log.Add;
			Engine.Output += keep;
			try
			{
				using (var p = new Play(server: true))
				{
					Seed(p);
					p.ToVillage();
					p.Tap("button_shop");
					int stars = p.Save.m_stars;
					p.Tap("Get Stars for Free!");
					p.Wait(0.5f);
					// The free video pays exactly one star.
					Assert.Equal(stars + 1, p.Save.m_stars);
					p.Tap("BackButton");

					const string shown = "[log] showInsterstitial: Santas_Interstitial_Android";
					// Waits until game time 175 s whatever the start took (at Time.time 40 this
					// waits 135 s); the interstitial must not be logged yet, then must appear
					// exactly once within 10 s more.
					p.Wait(175 - Time.time);
					Assert.DoesNotContain(shown, log);
					p.Wait(10);
					Assert.Single(log, shown);
				}
			}
			finally { Engine.Output -= keep; }
		}

		[Fact]
		public void EachRewardedVideoPaysItsReward()
		{
			using (var p = new Play(server: true))
			{
				// The tree's tappable fields, the workshop's awards and the elf house's construct
				// timers give each building a video reward to pay.
				var tree = B(GrandTree, 0, -8, 12);
				tree.tappableRank = 1;
				tree.tappableTime = 50;
				tree.tappableFailure = -50;
				var stolen = B(Workshop, 8, 0, 10);
				stolen.awardBells = 25;
				stolen.awardXP = 5;
				var building = B(ElfHouse, -8, 0, 4);
				building.constructTime = building.timerConstruct = 30;
				Seed(p, tree, stolen, building, B(Snowball, 0, 8, 1));
				p.ToVillage();
				// Looks up the live object by its tool ID, since the map is rebuilt from the save.
				Func<string, GridMapObject> at = id => p.Village.mapContainer.GetComponentsInChildren<GridMapObject>().First(g => g.toolBuildingID == id);
				// Taps a building, picks Watch Video and gives the reward 2 s to land.
				Action<Vector3> watch = world => { TapAt(p, world); p.Tap("Watch Video"); p.Wait(2); };

				int bells = p.Save.m_bells, xp = p.Save.m_total_xp;
				watch(new Vector3(0, 2, -8));
				// The tree's video pays 20 bells and 10 XP, and its timer runs again afterwards.
				Assert.Equal(bells + 20, p.Save.m_bells);
				Assert.Equal(xp + 10, p.Save.m_total_xp);
				Assert.True(at(GrandTree).tappableTime > 0);

				watch(new Vector3(8, 1.5f, 0));
				// The workshop's seeded awards, 25 bells and 5 XP, are added on top, and it goes
				// back to normal.
				Assert.Equal(bells + 20 + 25, p.Save.m_bells);
				Assert.Equal(xp + 10 + 5, p.Save.m_total_xp);
				Assert.Equal(GridMapObject.buildingState.normal, at(Workshop).state);

				watch(new Vector3(-8, 1.5f, 0));
				Assert.False(at(ElfHouse).underConstruction());

				watch(new Vector3(0, 1.5f, 8));
				Assert.Equal(QuestStatus.status.NotStarted, p.GS.GetQuestStatus("60b551ef-5c83-4ef1-9240-64251903620b"));
			}
		}

		[Fact]
		public void StarShopUnpaidFailsPaidGivesStarsThatClearVillageGivesBack()
		{
			using (var p = new Play(server: true))
			{
				Seed(p);
				p.ToVillage();
				p.Tap("button_shop");
				p.Tap("Store_StarShop");
				PickStoreItem(p);
				Assert.True(p.Shows("Purchase_Confirm"));
				p.Tap("Yes");
				p.Wait(0.5f);
				// Unpaid, the purchase shows a Purchase_Failed text and the stars stay at the
				// starting 5.
				Assert.Contains(GUI.LastFrame, g => g.Text != null && g.Text.StartsWith("Purchase_Failed"));
				Assert.Equal(5, p.Save.m_stars);
				p.Tap("OK");
				Assert.False(p.Shows("Purchase_Confirm"));

				// Makes billing answer paid; reset in finally so the flag can't reach later tests.
				OpenIAB_Store.AnswerPaidForTests = true;
				try
				{
					PickStoreItem(p);
					p.Tap("Yes");
					p.Wait(0.5f);
				}
				finally { OpenIAB_Store.AnswerPaidForTests = false; }
				Assert.True(p.Shows("Purchase_Acknowledge"));
				// 5 + 5 = 10 stars, and the 5 bought are also counted in prefs.
				Assert.Equal(10, p.Save.m_stars);
				Assert.Equal(5, PreviewLabs.PlayerPrefs.GetInt("starsPurchased"));
				p.Tap("OK");
				p.Tap("BackButton");

				ClearVillage(p);
				// The fresh save after the clear gets its 5 stars plus the 5 purchased, 10 again.
				Assert.Equal(10, p.Save.m_stars);
				Assert.Equal(5, PreviewLabs.PlayerPrefs.GetInt("starsPurchased"));
			}
		}
	}
}
