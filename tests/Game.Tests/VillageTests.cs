/*
 * Drives a running game through the Play harness and checks the GUI, the save data and the village
 * after each step. Most tests mark the tutorial quests rewarded, enter the village, then inject
 * taps, drags and console commands. The helpers turn world points into top-left GUI points so that
 * taps and placement drags land on objects. Each input is followed by a wait so the game can act
 * before the asserts run.
 */
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// xUnit runs tests in one collection one at a time, and these tests all share engine state
	/// such as Camera.main and the static GUI frame.
	/// </summary>
	[Collection("engine")]
	public class VillageTests
	{
		/// <summary>Sir Snowball's tutorial quests, marked rewarded as the quest menu does, so the shop is open in full.</summary>
		static void PastTutorial(Play p)
		{
			// Each id is added to the save's quest list with Rewarded status; the tests that need
			// this call it before ToVillage.
			foreach (var id in new[] { "60b551ef-5c83-4ef1-9240-64251903620b", "91fd08f2-edd0-487e-ad2d-96ec3df30b3b",
				"66145d39-da60-4123-9342-f0dd891b5d73", "53e67dc1-767e-414a-b2d8-60eddd0f95a0", "b4bc0925-33c9-440b-8a72-983a65a62466",
				"81dcb971-e36f-474d-ade5-c184e1ea269b", "dafb1fbb-d369-4c56-813e-30a71aa4eaf0", "404c5f25-77c4-4346-9073-c2714adea6a1",
				"e0af585f-7932-4035-bb52-faf19c05dabb", "32ece0ef-8116-4ffb-b0b6-fe0813d86cd9", "6a55b3b1-126f-4542-a3d1-da08ab61fd75" })
				p.Save.m_QuestStatusList.Add(new QuestStatus { QuestID = id, Status = QuestStatus.status.Rewarded });
		}

		/// <summary>GUI point (top-left origin) of a world point.</summary>
		static Vector2 Gui(Vector3 world)
		{
			Vector3 s = Camera.main.WorldToScreenPoint(world);
			// WorldToScreenPoint puts y = 0 at the bottom, so y is flipped against Screen.height:
			// screen y 100 on a screen 768 high becomes GUI y 668.
			return new Vector2(s.x, Screen.height - s.y);
		}

		static void Drag(Play p, Vector2 a, Vector2 b)
		{
			Input.InjectDrag(a.x, a.y, b.x, b.y);
			// Settle and the half-second wait let the game handle the drag before the caller reads
			// any state.
			p.Game.Settle();
			p.Wait(0.5f);
		}

		/// <summary>A finger held a moment on the store's carousel (the store takes an item on a held touch), then the carousel settles.</summary>
		static void Press(Play p, float x)
		{
			// A drag that starts and ends on the same point is a held touch; y 375 is the carousel
			// row that every Press and swipe here uses.
			Drag(p, new Vector2(x, 375), new Vector2(x, 375));
			p.Wait(1);
		}

		/// <summary>The store's description shows this item: it is the one in the middle.</summary>
		static bool Describes(string name)
		{
			// Matches only a GUI text equal to the name followed by exactly two newlines in the
			// last drawn frame.
			return GUI.LastFrame.Any(g => g.Text == name + "\n\n");
		}

		static void Tap(Play p, string text)
		{
			p.Tap(text);
			p.Wait(0.5f);
		}

		static void TapWorld(Play p, Vector3 world)
		{
			Vector2 g = Gui(world);
			p.Game.Tap(g.x, g.y);
			p.Wait(0.5f);
		}

		/// <summary>Drags the object being placed from where it stands to a world point.</summary>
		static void PlaceAt(Play p, Vector3 world)
		{
			// Targets half a unit back on x and z, yet the tests expect the saved position to
			// equal the unshifted point: aiming at (9,0,8) drags to (8.5,0,7.5) and saves (9,0,8).
			Drag(p, Gui(p.Village.placing.transform.position), Gui(world - new Vector3(0.5f, 0, 0.5f)));
		}

		static SaveData.MiniBuildInfo Saved(Play p, string toolID)
		{
			// Returns the last match, so the most recently added copy of a tool wins; throws if
			// the map holds none.
			return p.Save.m_mapList.Last(b => b.toolID == toolID);
		}

		const string ElfHouse = "4adfee56-8886-462a-b914-9432ee3da3f3", Snowman = "f09a573a-f512-4bc2-97d6-2c4256ca439a";

		[Fact]
		public void HudShowsTheCountsTheCameraPansZoomsAndTurnsAndTheRankButtonOpensTheTownStatus()
		{
			using (var p = new Play())
			{
				PastTutorial(p);
				p.ToVillage();
				// Starting HUD strings. Each gesture below is checked by its own effect: a drag
				// moves the saved camera target, a pinch lowers the orthographic size, and a
				// rotate turns the forward vector.
				Assert.True(p.Shows("Lvl:1") && p.Shows("0%") && p.Shows(" 0/0") && p.Shows(" 5") && p.Shows(" 500"));
				Camera cam = Camera.main;
				p.Run("drag 600 400 400 400");
				Assert.NotEqual(Vector3.zero, p.Save.m_camTarg);
				float size = cam.orthographicSize;
				p.Run("pinch 512 400 200 260");
				Assert.True(cam.orthographicSize < size);
				Vector3 look = cam.transform.forward;
				p.Run("rotate 512 400 200 30");
				Assert.NotEqual(look, cam.transform.forward);
				Tap(p, "Rank: B");
				Assert.True(p.Shows("Town Status") && p.Shows("Level 1-5 Rank: B") && p.Shows("Roads: 6/5"));
			}
		}

		[Fact]
		public void ShopBuysABuildingPlacedOnAFreeSpotTakesItsCostOnAcceptAndSellsBellsForStars()
		{
			using (var p = new Play())
			{
				PastTutorial(p);
				p.ToVillage();
				Tap(p, "button_shop");
				Assert.True(p.Shows("house-4x4") && p.Shows("50"));
				// A press at the centre takes the middle item; the first spot turns the placing
				// mesh red and the free spot turns it white.
				Press(p, 512);
				PlaceAt(p, new Vector3(0, 0, -2));
				Assert.Equal(Color.red, p.Village.placing_mesh.material.color);
				PlaceAt(p, new Vector3(9, 0, 8));
				Assert.Equal(Color.white, p.Village.placing_mesh.material.color);
				Tap(p, "button_rotate");
				Tap(p, "button_accept");
				p.Wait(3);
				// 500 bells minus the 50 shown cost leaves 450; the cost is taken on accept, and
				// one rotate saves orientation 1.
				Assert.Equal(450, p.Save.m_bells);
				Assert.Equal(new Vector3(9, 0, 8), Saved(p, ElfHouse).pos);
				Assert.Equal(1, Saved(p, ElfHouse).orientation);

				Tap(p, "button_shop");
				Tap(p, "TabStar");
				// A press right of centre brings the next item to the middle, and a second press
				// at the centre buys it, raising the bells by 500 to 950.
				Press(p, 512 + 260);
				Assert.True(Describes("Sack of Bells"));
				Press(p, 512);
				Assert.Equal(950, p.Save.m_bells);
				Assert.Equal(4, p.Save.m_stars);
			}
		}

		[Fact]
		public void MoveModePicksUpMovesAndTurnsABuildingAndSellsADecorationForItsCost()
		{
			using (var p = new Play())
			{
				PastTutorial(p);
				p.ToVillage();
				Tap(p, "button_move");
				// In move mode, a tap picks up the object at that point; the later Saved(Snowman)
				// checks show it is the snowman.
				TapWorld(p, new Vector3(6, 1, 0));
				PlaceAt(p, new Vector3(8, 0, -3));
				Tap(p, "button_rotate");
				Tap(p, "button_accept");
				p.Wait(3);
				Assert.Equal(new Vector3(8, 0, -3), Saved(p, Snowman).pos);
				Assert.Equal(1, Saved(p, Snowman).orientation);

				TapWorld(p, new Vector3(8, 1, -3));
				// Cancel while holding an existing decoration offers a sale; Yes gives 500 + 25 =
				// 525 and removes the snowman from the map list.
				Tap(p, "button_cancel");
				Assert.True(p.Shows("Village_Confirm_Sell  You will receive 25 bells."));
				Tap(p, "Yes");
				p.Wait(3);
				Assert.Equal(525, p.Save.m_bells);
				Assert.DoesNotContain(p.Save.m_mapList, b => b.toolID == Snowman);
			}
		}

		[Fact]
		public void TheSnowshovelAndTheBridgeFreeTheirLockedAreasAndRemoveTheirMarkers()
		{
			using (var p = new Play())
			{
				PastTutorial(p);
				p.ToVillage();
				VillageScript v = p.Village;
				Assert.True(v.GridMap_checkLocked(new Vector3(28, 0, 0), 0) && v.GridMap_checkLocked(new Vector3(-27, 0, 0), 0));
				Tap(p, "button_shop");
				Tap(p, "TabTree");
				// Three full-width right-to-left swipes scroll the tree tab until the Snowshovel
				// is in the middle.
				for (int i = 0; i < 3; i++)
					Drag(p, new Vector2(1000, 375), new Vector2(24, 375));
				p.Wait(2);
				Assert.True(Describes("Snowshovel"));
				// The Snowshovel needs no placement: buying it takes 100 bells, sets m_unlock to
				// 2, removes the snowbank and frees the east point at once.
				Press(p, 512);
				Assert.Equal(400, p.Save.m_bells);
				Assert.Equal(2, p.Save.m_unlock);
				Assert.Null(GameObject.Find("snowbank"));
				Assert.False(v.GridMap_checkLocked(new Vector3(28, 0, 0), 0));
				Tap(p, "OK");

				Tap(p, "button_shop");
				Press(p, 512 - 420);
				Assert.True(Describes("Bridge"));
				Press(p, 512);
				// Unlike the Snowshovel, the Bridge has to be placed; the camera drag comes before
				// it, and only accepting the placement sets m_unlock to 6, removes the river and
				// frees the west point.
				p.Run("drag 300 300 600 500");
				PlaceAt(p, new Vector3(-22, 0, 0));
				Tap(p, "button_accept");
				p.Wait(3);
				Assert.Equal(6, p.Save.m_unlock);
				Assert.Null(GameObject.Find("river"));
				Assert.False(v.GridMap_checkLocked(new Vector3(-27, 0, 0), 0));
				Assert.Contains(p.Save.m_mapList, b => b.toolID == "05bbbd61-42f3-459b-9e1c-677e78fa9b07");
			}
		}

		/// <summary>Play from the menu until the village has loaded its map (its rank is worked out then), no longer.</summary>
		static void Enter(Play p)
		{
			p.Tap("Play");
			// Polls at most 100 times, 0.1 s apart (about 10 s), and returns quietly if the
			// village never sets bracketRank.
			for (int i = 0; i < 100 && !(p.Village && p.Village.bracketRank != null); i++)
				p.Wait(0.1f);
		}

		const string GrandTree = "e62dfed2-ff04-42ed-a385-b0b3491745e2";

		static GridMapObject Tree()
		{
			// Single throws unless exactly one GridMapObject carries the tree's id.
			return UnityEngine.Object.FindObjectsOfType(typeof(GridMapObject)).Cast<GridMapObject>().Single(g => g.toolBuildingID == GrandTree);
		}

		[Fact]
		public void LeavingToTheMenuOrQuittingGivesTheSameVillageBackWithItsTimersRunOnOffline()
		{
			// This Play is not in a using block: it is stopped by hand later so that a second Play
			// can load from the same Dir.
			var first = new Play();
			Enter(first);
			first.Run("drag 600 400 400 400", "key Escape", "wait 2");
			Assert.True(first.Shows("Play"));
			// Each building is recorded as GUID plus position, together with the camera target and
			// the tree's tappableTime before leaving.
			var village = first.Save.m_mapList.Select(b => b.GUID + b.pos).ToList();
			Vector3 target = first.Save.m_camTarg;
			float wait = first.Save.m_mapList.Single(b => b.toolID == GrandTree).tappableTime;
			Thread.Sleep(2000);
			Enter(first);
			// After 2 s of real sleep in the menu the tree's time must have dropped by more than
			// 1.5 s, so time spent away still counts.
			Assert.True(Tree().tappableTime < wait - 1.5f);
			Assert.Equal(village, first.Save.m_mapList.Select(b => b.GUID + b.pos));
			Assert.Equal(target, first.Save.m_camTarg);

			Tap(first, "BackButton");           // the tutorial's welcome, then a move accepted just before quitting
			Tap(first, "button_move");
			Tap(first, "deco-snowman(Clone)");
			PlaceAt(first, new Vector3(8, 0, -3));
			Tap(first, "button_accept");
			first.Run("quit");
			// Quit has to write saveGame_1.txt into the play folder and the PlayerPrefs backup
			// file; Stop and reset then clear both before the reload.
			Assert.True(File.Exists(Path.Combine(first.Dir, "saveGame_1.txt")) && File.Exists(PreviewLabs.PlayerPrefs.fileNameBackup));
			first.Game.Stop();
			PreviewLabs.PlayerPrefs.reset();
			using (var p = new Play(dir: first.Dir))
			{
				Enter(p);
				Assert.Equal(new Vector3(8, 0, -3), Saved(p, Snowman).pos);
				// All buildings except the moved snowman keep their GUID and position, so the
				// matches come to one fewer than the count.
				Assert.Equal(village.Count, p.Save.m_mapList.Count(b => village.Contains(b.GUID + b.pos)) + 1);
				Assert.Equal(14, p.Village.mapContainer.transform.childCount);
			}
		}

		[Fact]
		public void TheShopWantsTheCostCancellingANewPurchaseIsFreeAndASaleRefundsOnlyOnYes()
		{
			using (var p = new Play())
			{
				PastTutorial(p);
				p.ToVillage();
				// 30 bells is below the shown price of 50, so the shop warns and a press leaves
				// nothing being placed.
				p.Save.m_bells = 30;
				Tap(p, "button_shop");
				Assert.True(p.Shows("Store_NotEnoughBells"));
				Press(p, 512);
				Assert.Null(p.Village.placing);
				Tap(p, "TabStar");
				Press(p, 512);
				// Cancelling a new purchase before accepting leaves nothing placed and no charge;
				// the purchase made after it takes a star and no bells.
				Tap(p, "button_cancel");
				Assert.Null(p.Village.placing);
				Tap(p, "button_shop");
				Press(p, 512);
				PlaceAt(p, new Vector3(9, 0, 8));
				Tap(p, "button_accept");
				Assert.Equal(4, p.Save.m_stars);
				Assert.Equal(30, p.Save.m_bells);

				Tap(p, "button_move");
				TapWorld(p, new Vector3(9, 1, 8));
				Tap(p, "button_cancel");
				Assert.True(p.Shows("Village_Confirm_Sell  You will receive 1 stars."));
				// No keeps the stars at 4, and only Yes refunds the one star, bringing them to 5.
				Tap(p, "No");
				Assert.Equal(4, p.Save.m_stars);
				Tap(p, "button_move");
				TapWorld(p, new Vector3(9, 1, 8));
				Tap(p, "button_cancel");
				Tap(p, "Yes");
				Assert.Equal(5, p.Save.m_stars);
				Assert.Equal(30, p.Save.m_bells);
			}
		}

		static GameObject At(string prefab, Vector3 pos)
		{
			// Loads the prefab from Resources/TownParts and places it unrotated; the as cast gives
			// null if the asset is not a GameObject.
			return UnityEngine.Object.Instantiate(Resources.Load("TownParts/" + prefab), pos, Quaternion.identity) as GameObject;
		}

		[Fact]
		public void LockedAreasKeepBuildingsOutUntilTheirBitIsSetAndOnlyABridgeCentredInTheRiverFits()
		{
			using (var p = new Play())
			{
				// No quests are marked here. The second argument of checkLocked picks the check:
				// snow is locked for 0 and 2 but not 1, the river for 1 but not 2, and a point off
				// the grid counts as locked.
				p.ToVillage();
				VillageScript v = p.Village;
				Vector3 snow = new Vector3(28, 0, 0), river = new Vector3(-27, 0, 0);
				Assert.True(v.GridMap_checkLocked(snow, 0) && v.GridMap_checkLocked(snow, 2) && v.GridMap_checkLocked(river, 1));
				Assert.False(v.GridMap_checkLocked(snow, 1) || v.GridMap_checkLocked(river, 2) || v.GridMap_checkLocked(Vector3.zero, 0));
				Assert.True(v.GridMap_checkLocked(new Vector3(70, 0, 0), 0));
				GameObject snowman = At("deco-snowman", snow);
				Assert.False(v.GridMap_checkEmpty(snowman));
				// Only the bridge centred in the river fits; the same bridge elsewhere does not.
				Assert.True(v.GridMap_checkEmpty(At("Bridge", new Vector3(-22, 0, 0))));
				Assert.False(v.GridMap_checkEmpty(At("Bridge", new Vector3(10, 0, 12))));

				v.GridMap_unlock(1);
				Assert.Equal(2, p.Save.m_unlock);
				Assert.True(v.GridMap_checkEmpty(snowman));
				Assert.True(v.GridMap_checkLocked(river, 0));
				v.GridMap_unlock(2);
				// unlock(1) gives 2 and unlock(2) brings it to 6; unlock(40) leaves it at 6.
				v.GridMap_unlock(40);
				Assert.Equal(6, p.Save.m_unlock);
				Assert.False(v.GridMap_checkLocked(river, 0));
				p.Wait(0.1f);
				Assert.Null(GameObject.Find("snowbank"));
				Assert.Null(GameObject.Find("river"));

				// A footprint running over the grid's edge is marked up to the edge.
				GameObject wide = At("deco-snowman", new Vector3(58, 0, 0));
				// Width 14 from x 58 runs past the edge; setClearObj still marks the cells inside,
				// so the candy cane at 59 is blocked.
				wide.GetComponent<GridMapObject>().width = 14;
				v.GridMap_setClearObj(wide, true);
				Assert.False(v.GridMap_checkEmpty(At("deco-candy-cane", new Vector3(59, 0, 0))));
			}
		}

		[Fact]
		public void APlacingStateWithNothingToPlaceAndATappedPartWithoutAParentLeaveTheVillagePlayable()
		{
			using (var p = new Play())
			{
				PastTutorial(p);
				p.ToVillage();
				// Forcing the placing state with nothing being placed has to fall back to playing,
				// with the shop button back.
				p.Village.changeVillageState(VillageScript.villageStates.placing_object);
				p.Wait(0.5f);
				Assert.Equal(VillageScript.villageStates.playing, p.Village.villageState);
				Assert.True(p.Shows("button_shop"));

				// The rock is tagged as a map object and has a collider, but it has no parent and
				// no GridMapObject.
				var rock = new GameObject("rock");
				rock.tag = "mapObj";
				rock.AddComponent<BoxCollider>();
				rock.transform.position = new Vector3(10, 0.5f, -2);
				string error = null;
				// Records any exception message logged during the tap; the handler is removed
				// straight after so it cannot catch logs from later tests.
				Application.LogCallback log = (c, st, t) => { if (t == LogType.Exception) error = c; };
				Application.logMessageReceived += log;
				TapWorld(p, rock.transform.position);
				Application.logMessageReceived -= log;
				Assert.Null(error);
			}
		}
	}
}
