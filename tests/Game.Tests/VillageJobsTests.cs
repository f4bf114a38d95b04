/*
 * Plays village jobs (construction, toys, tappables, level-ups, quests with tutorial hints,
 * grumpkin attacks and elf assignment) and asserts on the save and on live scene objects. Enter
 * plays from the menu into the village. Place drives the store's placement path, and TapWorld and
 * Gui turn world points into GUI taps. Until steps frames in 0.25 s slices until a condition
 * holds. BuiltWorkshop places an elf house and a finished workshop for the toy tests. Leave goes
 * back to the menu, after which Saved reads the stored map entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Game.Tests
{
	/// <summary>Construction, toys, tappables, level up, quests and the tutorial, and grumpkin attacks, played through the
	/// village scene, and the rules they rest on.</summary>
	[Collection("engine")]
	public class VillageJobsTests
	{
		/// <summary>
		/// Building, toy, minigame and quest IDs, compared as plain strings.
		/// </summary>
		const string Workshop = "484ff2a9-4790-4ac8-83ba-b16a484a5bf8",
			Santa = "a559f61e-919f-48fe-b0c1-056be2cb3102", IceCastle = "4ac8a055-994f-4041-bf3f-0ec1886484ca",
			Blocks = "07504d2b-a1ad-4bef-9dee-2b9095b4d72a", Teddy = "c06b02a8-284f-4acd-8f5e-ae8809182390",
			Tree = "e62dfed2-ff04-42ed-a385-b0b3491745e2", NaughtyOrNice = "4118ae06-cc0f-4dce-8ce4-7c3e212f63d1",
			TryTheStore = "60b551ef-5c83-4ef1-9240-64251903620b", BobsConstruction = "91fd08f2-edd0-487e-ad2d-96ec3df30b3b",
			LargeProject = "66145d39-da60-4123-9342-f0dd891b5d73", StarOnWorkshop = "b4bc0925-33c9-440b-8a72-983a65a62466",
			Toymaker = "81dcb971-e36f-474d-ade5-c184e1ea269b", LostPresents = "afd394bb-1dd6-4ceb-8bab-5954761191c5",
			NaughtyQuest = "c8905965-89c7-4d22-993e-ebc093e3b920", SantasList = "9c18738c-c205-487b-94f4-260330f92aa1";

		/// <summary>A quest started as the quest menu's Yes starts it.</summary>
		static void Started(Play p, string quest)
		{
			// One zero counter in AmtDone2, as a freshly started quest holds; the status is added
			// straight to the save, so the village sees it whether added before Enter or during
			// play.
			p.Save.m_QuestStatusList.Add(new QuestStatus { QuestID = quest, Status = QuestStatus.status.Started, AmtDone2 = new List<int> { 0 } });
		}

		/// <summary>Play to the village; the promo picture, when a game server shows one, is closed.</summary>
		static VillageScript Enter(Play p)
		{
			p.Tap("Play");
			p.Wait(8);
			// A drawn texture ending in ".png" marks the promo picture, which BackButton closes.
			if (GUI.LastFrame.Any(g => g.Texture != null && g.Texture.EndsWith(".png")))
				p.Tap("BackButton");
			p.Wait(1);
			return p.Village;
		}

		static Vector2 Gui(Vector3 world)
		{
			Vector3 s = Camera.main.WorldToScreenPoint(world);
			// GUI y runs down while screen y runs up, so y is flipped against the screen height.
			return new Vector2(s.x, Screen.height - s.y);
		}

		static void TapWorld(Play p, Vector3 world)
		{
			// Taps one unit above the given point.
			Vector2 g = Gui(world + Vector3.up);
			p.Game.Tap(g.x, g.y);
			p.Wait(0.5f);
		}

		static void TapAndWait(Play p, string text)
		{
			p.Tap(text);
			p.Wait(0.5f);
		}

		/// <summary>Runs frames until the condition holds (or max seconds pass).</summary>
		static bool Until(Play p, Func<bool> done, float max)
		{
			// Waits at most max/0.25 slices (4 for max 1); done() is checked once more after the
			// loop, so a condition met on the last wait still returns true.
			for (float t = 0; t < max && !done(); t += 0.25f)
				p.Wait(0.25f);
			return done();
		}

		/// <summary>The store's choice of a building (onMessagePlaceObjectID), then picked up, dragged to (x, z) and accepted.</summary>
		static GridMapObject Place(Play p, string name, float x, float z)
		{
			VillageScript v = p.Village;
			// onMessagePlaceObjectID puts the building into placing mode; a tap picks it up, the
			// drag ends half a unit short of (x, z) on both axes, and the assert requires the
			// object at exactly (x, 0, z).
			v.onMessagePlaceObjectID(v.m_StoreItems_Buildings.First(i => i.Name == name));
			p.Wait(0.2f);
			GameObject placed = v.placing;
			Vector2 a = Gui(placed.transform.position);
			p.Game.Tap(a.x, a.y);
			a = Gui(placed.transform.position);
			Vector2 b = Gui(new Vector3(x - 0.5f, 0, z - 0.5f));
			Input.InjectDrag(a.x, a.y, b.x, b.y);
			p.Game.Settle();
			Assert.Equal(new Vector3(x, 0, z), placed.transform.position);
			TapAndWait(p, "button_accept");
			// Accepting ends placement, so the village's placing object is cleared.
			Assert.Null(v.placing);
			return placed.GetComponent<GridMapObject>();
		}

		static GridMapObject Built(Play p, string prefab)
		{
			// Unity names instances as the prefab name plus "(Clone)".
			return p.Village.mapContainer.GetComponentsInChildren<GridMapObject>().First(b => b.name == prefab + "(Clone)");
		}

		/// <summary>The phone's back button: the village saves its map and goes back to the main menu.</summary>
		static void Leave(Play p)
		{
			p.Run("key Escape");
			p.Wait(2);
			// Leaving destroys the village scene, so p.Village is null.
			Assert.Null(p.Village);
		}

		static SaveData.MiniBuildInfo Saved(Play p, string toolID)
		{
			return p.Save.m_mapList.Single(b => b.toolID == toolID);
		}

		/// <summary>Elf house (3 elves, instant) and a toy workshop, built.</summary>
		static GridMapObject BuiltWorkshop(Play p)
		{
			// The workshop's construction is given up to 60 s to reach normal.
			Place(p, "Elf House", -6, -2);
			GridMapObject ws = Place(p, "Toy Workshop", 9, 4);
			Assert.True(Until(p, () => ws.state == GridMapObject.buildingState.normal, 60));
			return ws;
		}

		/// <summary>Taps the workshop and picks the first toy of the list (Toy Blocks).</summary>
		static void OrderBlocks(Play p, GridMapObject ws)
		{
			TapWorld(p, ws.transform.position);
			Assert.True(p.Shows("Build a Toy"));
			var box = GUI.LastFrame.First(g => g.Texture == "menuRightContentBox");
			// The first toy of the list sits in the right content box; the tap lands 20 px inside
			// its top-left corner.
			p.Game.Tap(box.Rect.x + 20, box.Rect.y + 20);
			p.Wait(0.5f);
		}

		[Fact]
		public void ConstructionWaitsForAnElfWhoBuildsItAndAStarOrAVideoFinishesItAtOnce()
		{
			using (var p = new Play())
			{
				p.Save.m_bells = 1000;
				Started(p, StarOnWorkshop);     // the panel's star and video buttons are live from this tutorial quest on
				Enter(p);
				GridMapObject ws = BuiltWorkshop(p);
				// Once the workshop is finished all three elves are free again.
				Assert.Equal(3, p.Village.elfNumFree);

				GridMapObject santa = Place(p, "Santa's House", -7, 6);
				// Construction schedules a notification keyed by the building's GUID.
				Assert.True(santa.underConstruction() && PUSH.SendBuffer.ContainsKey(santa.GUID));
				TapWorld(p, santa.transform.position);
				Assert.True(p.Shows("Build Status"));
				TapAndWait(p, "Village_Use1");
				// The star button costs one star, 5 to 4, and removes that notification.
				Assert.Equal(4, p.Save.m_stars);
				Assert.False(PUSH.SendBuffer.ContainsKey(santa.GUID));
				Assert.True(Until(p, () => santa.state == GridMapObject.buildingState.normal, 1));

				GridMapObject castle = Place(p, "Ice Castle", 7, -4);
				TapWorld(p, castle.transform.position);
				TapAndWait(p, "Watch Video");
				Assert.True(Until(p, () => castle.state == GridMapObject.buildingState.normal, 1));
				// The video finishes the castle without spending a star, so 4 remain.
				Assert.Equal(4, p.Save.m_stars);

				Leave(p);
				// Leave saved the map, and each finished building is stored in the normal state.
				foreach (string id in new[] { Workshop, Santa, IceCastle })
					Assert.Equal((int)GridMapObject.buildingState.normal, Saved(p, id).state);
			}
		}

		[Fact]
		public void AnElfSentToABuildingByGridMapObjectWalksThereAndSwitchesItToUnderConstruction()
		{
			using (var p = new Play())
			{
				Enter(p);
				Place(p, "Elf House", -6, -2);
				GridMapObject ws = Place(p, "Toy Workshop", 9, 4);
				// With a free elf the new building starts in approaching_builder, and that elf is
				// marked employed by it.
				Assert.Equal(GridMapObject.buildingState.approaching_builder, ws.state);
				villageNPC elf = ws.constructElf.GetComponent<villageNPC>();
				Assert.True(elf.employed);
				Assert.Same(ws.gameObject, elf.employerBuilding);
				float start = Vector3.Distance(elf.transform.position, ws.transform.position);
				// The elf starts more than 3 units away, so the walk is real.
				Assert.True(start > 3);

				Assert.True(Until(p, () => ws.state != GridMapObject.buildingState.approaching_builder, 20));
				Assert.Equal(GridMapObject.buildingState.under_construction, ws.state);
				// Under construction only once the elf stands within 0.1 of the building.
				Assert.True(Vector3.Distance(elf.transform.position, ws.transform.position) < 0.1f);
			}
		}

		[Fact]
		public void AToyIsOrderedMadeAndCollectedAndOneLeftPastItsWindowIsStolenAndAbandoned()
		{
			using (var p = new Play())
			{
				Enter(p);
				GridMapObject ws = BuiltWorkshop(p);
				int bells = p.Save.m_bells;
				OrderBlocks(p, ws);
				// Ordering Toy Blocks costs 10 bells.
				Assert.Equal(bells - 10, p.Save.m_bells);
				Assert.True(ws.buildingToy());
				Assert.True(Until(p, () => ws.state == GridMapObject.buildingState.toy_completed, 20));
				p.Wait(0.5f);
				Assert.True(p.Shows("icon_toy_here"));

				TapWorld(p, ws.transform.position);
				// Collecting pays 25 bells and 5 XP: bells - 10 + 25 = bells + 15, shown as "+
				// 25".
				Assert.Equal(bells + 15, p.Save.m_bells);
				Assert.Equal(5, p.Save.m_total_xp);
				Assert.True(p.Shows("+ 25"));

				OrderBlocks(p, ws);
				// The second toy is left uncollected; up to 330 s covers its making time plus the
				// 300 s window.
				Assert.True(Until(p, () => ws.state == GridMapObject.buildingState.toy_stolen, 330));
				TapWorld(p, ws.transform.position);
				Assert.True(p.Shows("Stolen Toys!"));
				TapAndWait(p, "iconGrumpkin");      // Abandon Stolen Toys
				Assert.Equal(GridMapObject.buildingState.normal, ws.state);
				// Abandoning pays nothing, so the second order's 10 bells stay spent: bells + 15 -
				// 10 = bells + 5.
				Assert.Equal(bells + 5, p.Save.m_bells);
				Leave(p);
				// Both orders count toward toys built, the stolen one too.
				Assert.Equal(2, p.Save.m_toysBuilt);
				Assert.Equal((int)GridMapObject.buildingState.normal, Saved(p, Workshop).state);
			}
		}

		[Fact]
		public void TheGrandTreeAndTheMailboxPayWhenReadyShowTheWaitOtherwiseAndTheTreeRanksUp()
		{
			using (var p = new Play())
			{
				Enter(p);
				GridMapObject tree = Built(p, "grand-tree"), mail = Built(p, "mailbox");
				for (int i = 1; i <= 5; i++)
				{
					Assert.True(Until(p, () => tree.TAP_SHAKE, 12));
					TapWorld(p, tree.transform.position);
					// Each tree payout adds 10 XP and 20 bells, so after tap i the totals are 10i
					// and 500 + 20i.
					Assert.Equal(10 * i, p.Save.m_total_xp);
					Assert.Equal(500 + 20 * i, p.Save.m_bells);
					// The info panel is checked only after the first and the last payout.
					if (i > 1 && i < 5) continue;
					TapWorld(p, tree.transform.position);      // the next wait, and the rank: up to the top one after 50 > 40 XP
					Assert.True(p.Shows("Grand Tree") && p.Shows(i == 1 ? "LV 1 " : "MAX "));
					Assert.Contains(GUI.LastFrame, g => g.Text != null && g.Text.EndsWith(" left"));
					TapAndWait(p, "buttonExit");
				}
				// After five taps the tree shows its rank-3 model.
				Assert.Equal("grand-tree-rank3(Clone)", tree.Tappable_Object.name);

				Assert.True(Until(p, () => mail.TAP_SHAKE, 12));
				TapWorld(p, mail.transform.position);
				// The mailbox adds 5 XP and 10 bells: 50 + 5 = 55 and 620 + 10 = 630.
				Assert.Equal(55, p.Save.m_total_xp);
				Assert.Equal(630, p.Save.m_bells);
				Leave(p);
				// The stored rank is read after Leave has saved the map.
				Assert.Equal(2, Saved(p, Tree).tappableRank);
			}
		}

		[Fact]
		public void LevelUpGivesAStarAndTheNextLevelsXpAndEveryFifthLevelAsksForAReviewThatOpensTheStore()
		{
			using (var p = new Play())
			{
				p.Save.m_Level = 4;
				p.Save.m_Exp = 75;
				// Level 4 with 75 XP; one tree tap of 10 makes 85, and the 5 left over at level 5
				// show the level-4 threshold is 80.
				p.GS.CalcNextLevelXP();
				Enter(p);
				GridMapObject tree = Built(p, "grand-tree");
				Assert.True(Until(p, () => tree.TAP_SHAKE, 12));
				TapWorld(p, tree.transform.position);
				Assert.Equal(5, p.Save.m_Level);
				Assert.Equal(5, p.Save.m_Exp);
				// Level 5 needs 100 XP and pays one star, 5 + 1 = 6.
				Assert.Equal(100, p.Save.m_xpNextLevel);
				Assert.Equal(6, p.Save.m_stars);
				Assert.NotNull(GameObject.Find("LevelUp(Clone)"));
				Assert.True(p.Shows("Lvl:5"));

				// Level 5 asks for a review; after 10 s Now opens the store's details page and
				// marks the save reviewed.
				p.Wait(10);
				TapAndWait(p, "Now");
				Assert.Contains(Engine.OpenedUrls, u => u.Contains("details?id="));
				Assert.True(p.Save.reviewed);
			}
		}

		[Fact]
		public void SirSnowballsFirstQuestIsStartedCountedAndRewardedWhileTheTutorialHintsFollowTheChain()
		{
			using (var p = new Play())
			{
				Enter(p);
				var snowball = Built(p, "snowball_house");
				// On a fresh save the welcome hint shows, and Sir Snowball's NPC carries a quest
				// icon.
				Assert.True(p.Shows("TUTORIAL_Welcome"));
				Assert.True(snowball.GetComponentInChildren<villageNPC>().questIcon.activeSelf);
				Assert.Same(snowball.gameObject, snowball.GetComponentInChildren<villageNPC>().parentBuilding);
				TapWorld(p, snowball.transform.position);
				Assert.True(p.Shows("Try Out the Store"));
				TapAndWait(p, "YesButton");
				Assert.Equal(QuestStatus.status.Started, p.GS.GetQuestStatus(TryTheStore));
				Assert.True(p.Shows("TUTORIAL_Click_Store_Icon"));

				Place(p, "Elf House", -6, -2);
				// Placing a building finishes Try Out the Store, and the hint moves on with an
				// arrow.
				Assert.Equal(QuestStatus.status.Finished, p.GS.GetQuestStatus(TryTheStore));
				Assert.True(p.Shows("TUTORIAL_Finish_The_Quest") && p.Shows("Tutorial3DArrow"));

				TapWorld(p, snowball.transform.position);
				TapAndWait(p, "OKButton");
				Assert.Equal(QuestStatus.status.Rewarded, p.GS.GetQuestStatus(TryTheStore));
				Assert.Equal(500, p.Save.m_bells);      // 450 after the house, +50
				// The quest also gives 15 XP.
				Assert.Equal(15, p.Save.m_Exp);
				Assert.True(p.Shows("TUTORIAL_Speak_To_SirSnowball"));

				TapWorld(p, snowball.transform.position);
				Assert.True(p.Shows("Bob's Construction"));
				TapAndWait(p, "YesButton");
				Assert.Equal(QuestStatus.status.Started, p.GS.GetQuestStatus(BobsConstruction));
				Assert.True(p.Shows("TUTORIAL_Tap_Move_Icon"));
				// This hint's arrow (YesButton, index 2) is drawn mirrored; the buttons drawn after it are not.
				UnityEngine.Object.FindObjectOfType<TutorialDialog>().GUIControls.m_Positions[2].x = 600;
				p.Wait(0.1f);
				Assert.Equal(20, GUI.LastFrame.Last(g => g.Text == "OKButton").Rect.x);
			}
		}

		[Fact]
		public void AtLevelFiveGrumpkinsComeWhenTheCountdownRunsOutStealAToyAreChasedAndTheToyIsReclaimed()
		{
			using (var p = new Play())
			{
				p.Save.m_Level = 5;
				p.GS.CalcNextLevelXP();
				// Level 5 with the attack countdown at 90 s, so the attack comes within the 60 s
				// wait below.
				p.Save.grumpkinAttackCountdown = 90;
				Started(p, StarOnWorkshop);
				VillageScript v = Enter(p);
				GridMapObject ws = BuiltWorkshop(p);
				OrderBlocks(p, ws);
				Assert.True(Until(p, () => ws.state == GridMapObject.buildingState.toy_completed, 20));
				// No grumpkins yet when the toy is done.
				Assert.Equal(0, p.Save.m_grumpNumber);

				Assert.True(Until(p, () => p.Save.m_grumpNumber > 0, 60));
				Assert.Equal(2, p.Save.m_grumpNumber);      // spawns 1-10
				Assert.True(p.Save.grumpkinAttackCountdown > 1000);
				Assert.True(p.Shows("GRUMPKIN ATTACK!"));
				Assert.True(Until(p, () => ws.state == GridMapObject.buildingState.toy_stolen, 40));

				int bells = p.Save.m_bells;
				// Each slice taps every grumpkin 0.3 above its origin, until none are counted.
				Assert.True(Until(p, () =>
				{
					foreach (var g in v.characterContainer.GetComponentsInChildren<villageNPC>().Where(n => n.type_grumpkin))
					{
						Vector2 s = Gui(g.transform.position + Vector3.up * 0.3f);
						p.Game.Tap(s.x, s.y);
					}
					return p.Save.m_grumpNumber == 0;
				}, 60));
				// Chasing off both grumpkins pays 100 bells, and total XP reaches 20.
				Assert.Equal(bells + 100, p.Save.m_bells);
				Assert.Equal(20, p.Save.m_total_xp);

				p.Wait(0.5f);
				TapWorld(p, ws.transform.position);
				Assert.True(p.Shows("Stolen Toys!"));
				TapAndWait(p, "iconStar");      // Use 1 Star to Recover all of the Toys
				Assert.Equal(GridMapObject.buildingState.normal, ws.state);
				Assert.Equal(4, p.Save.m_stars);
				// Recovering the toy with a star pays its 25 bells: bells + 100 + 25, and one star
				// spent, 5 to 4.
				Assert.Equal(bells + 125, p.Save.m_bells);
			}
		}

		[Fact]
		public void ElfAssignmentTakesFreeElvesOnlyAndAWaitingBuildingGetsTheFirstElfSetFree()
		{
			using (var p = new Play())
			{
				p.Save.m_bells = 1000;
				Enter(p);
				Place(p, "Elf House", -6, -2);
				var busy = new[] { Place(p, "Toy Workshop", 9, 4), Place(p, "Santa's House", -7, 6), Place(p, "Ice Castle", 7, -4) };
				// The elf house's three elves are each on a different building, so none are free.
				Assert.Equal(0, p.Village.elfNumFree);
				Assert.Equal(3, busy.Select(b => b.constructElf).Distinct().Count());
				GridMapObject house = Place(p, "Elf House", -7, -8);
				p.Wait(10);
				// With no free elf the new house waits and gets no builder.
				Assert.Equal(GridMapObject.buildingState.waiting_for_builder, house.state);
				Assert.Null(house.constructElf);

				// The house is built once an elf is set free, within 60 s.
				Assert.True(Until(p, () => house.state == GridMapObject.buildingState.normal, 60));
				Assert.True(busy.All(b => b.state == GridMapObject.buildingState.normal));
				// The second house adds a fourth elf, and all four end free.
				Assert.Equal(4, p.Save.m_elfNumber);
				Assert.Equal(4, p.Village.elfNumFree);
			}
		}

		[Fact]
		public void AFinishedToyWaitsFiveMinutesOrItsMakingTimeIfLongerAndIsStolenAfter()
		{
			using (var p = new Play())
			{
				Enter(p);
				GridMapObject ws = BuiltWorkshop(p);
				// The collect window is the longer of 300 s and the making time: 400 for a 400 s
				// toy.
				ws.OnBuildToy(0, 400, 25, 5, Blocks);       // as the toy menu orders it
				Assert.Equal(400, ws.timerCollect);
				ws.OnBuildToy(0, 5, 25, 5, Blocks);
				// A 5 s toy gets the 300 s minimum.
				Assert.Equal(300, ws.timerCollect);
				Assert.True(Until(p, () => ws.state == GridMapObject.buildingState.toy_completed, 20));
				p.Wait(250);
				Assert.Equal(GridMapObject.buildingState.toy_completed, ws.state);
				// The toy completes about 5 s in; 250 s later it still waits, and 55 s more passes
				// the 300 s window, so it is stolen.
				p.Wait(55);
				Assert.Equal(GridMapObject.buildingState.toy_stolen, ws.state);
				Assert.True(ws.toyStolen);
			}
		}

		[Fact]
		public void QuestObjectivesCountOnlyTheirOwnToyItemScoreBuildingAndAction()
		{
			using (var p = new Play())
			{
				// These quests are started before the village loads.
				foreach (string q in new[] { Toymaker, NaughtyQuest, LostPresents, BobsConstruction, LargeProject, SantasList })
					Started(p, q);
				VillageScript v = Enter(p);
				Func<string, QuestStatus.status> status = p.GS.GetQuestStatus;
				GridMapObject house = Place(p, "Elf House", -6, -2);
				GridMapObject ws = Place(p, "Toy Workshop", 9, 4);
				Started(p, StarOnWorkshop);
				v.IncreaseQuestProgress(ws);
				Assert.Equal(QuestStatus.status.Started, status(StarOnWorkshop));       // still under construction

				// Counts Santas_List NPCs in the whole scene.
				Func<int> lists = () => UnityEngine.Object.FindObjectsOfType(typeof(villageNPC)).Count(n => n.name == "Santas_List(Clone)");
				Assert.Equal(1, lists());
				v.IncreaseQuestProgress(Teddy);
				Assert.Equal(QuestStatus.status.Started, status(Toymaker));
				p.Wait(0.5f);
				Assert.Equal(1, lists());       // the house's resident, not a second one
				v.IncreaseQuestProgress(Blocks);        // a collected toy's tool id
				// Blocks alone finishes Toymaker; Teddy did not count for it.
				Assert.Equal(QuestStatus.status.Finished, status(Toymaker));

				v.IncreaseQuestProgress(NaughtyOrNice + ":2");      // m_LastMinigameResult: below the score required
				Assert.Equal(QuestStatus.status.Started, status(NaughtyQuest));
				v.IncreaseQuestProgress(NaughtyOrNice + ":3");
				Assert.Equal(QuestStatus.status.Finished, status(NaughtyQuest));

				// Spawns the quest's collectables: three presents, each also recorded in
				// m_QuestObjects.
				v.SpawnQuestItems(GenericEditor.GetSingleItem("Group_QuestObjectives_" + LostPresents), Vector3.zero, null);
				GameObject[] presents = UnityEngine.Object.FindObjectsOfType(typeof(GridMapObject)).Cast<GridMapObject>()
					.Where(g => g.name == "present").Select(g => g.gameObject).ToArray();
				Assert.Equal(3, presents.Length);
				Assert.Equal(3, p.Save.m_QuestObjects.Count);
				for (int i = 0; i < 3; i++)
				{
					Assert.Equal(QuestStatus.status.Started, status(LostPresents));
					v.IncreaseQuestProgress(presents[i]);       // as a tapped collectable
				}
				Assert.Equal(QuestStatus.status.Finished, status(LostPresents));
				// Collecting all three finishes the quest and clears the stored objects.
				Assert.Empty(p.Save.m_QuestObjects);

				house.Moved = true;
				// A moved building finishes Bob's Construction but leaves Large Project started.
				v.IncreaseQuestProgress(house);
				Assert.Equal(QuestStatus.status.Finished, status(BobsConstruction));
				Assert.Equal(QuestStatus.status.Started, status(LargeProject));

				Assert.True(Until(p, () => ws.state == GridMapObject.buildingState.normal, 60));
				// The workshop's progress counts once its construction is done.
				Assert.Equal(QuestStatus.status.Finished, status(StarOnWorkshop));
			}
		}

		[Fact]
		public void GrantedXpClimbsSeveralLevelsAtOnceAndStopsAtTheTopOfTheTable()
		{
			using (var p = new Play())
			{
				GameScript gs = p.GS;
				SaveData s = p.Save;
				int stars = s.m_stars;
				// 20 + 40 + 5 = 65 XP: 20 clears level 1, 40 clears level 2, leaving 5 at level 3,
				// which needs 60; one star per level gained, two here.
				gs.grantXP(20 + 40 + 5);
				Assert.Equal(3, s.m_Level);
				Assert.Equal(5, s.m_Exp);
				Assert.Equal(60, s.m_xpNextLevel);
				Assert.Equal(stars + 2, s.m_stars);

				s.m_Level = 39;
				s.m_Exp = 0;
				gs.CalcNextLevelXP();
				// Level 39 needs 780 XP.
				Assert.Equal(780, s.m_xpNextLevel);
				int total = s.m_total_xp;
				// 10000 XP stops at level 40 with 0 left, only the 780 used is added to total XP,
				// and one star is paid.
				gs.grantXP(10000);
				Assert.Equal(40, s.m_Level);
				Assert.Equal(0, s.m_Exp);
				Assert.Equal(total + 780, s.m_total_xp);
				Assert.Equal(stars + 3, s.m_stars);
				// At level 40 more XP changes neither level nor total.
				gs.grantXP(50);
				Assert.Equal(40, s.m_Level);
				Assert.Equal(total + 780, s.m_total_xp);
			}
		}
	}
}
