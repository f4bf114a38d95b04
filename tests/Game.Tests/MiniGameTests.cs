/*
 * Plays mini-games end to end through the host. A scene is loaded through GameScript's loadLevel
 * state, then the intro and difficulty screens are tapped. A loop steps time, optionally steering,
 * until a MiniGameResultsMenu exists. The tests then check that the reward reached the save and
 * the game is locked, and that Continue returns to level 2. Other tests set private scoring fields
 * by reflection on bare components to pin down the scores, read the Coco Chaos reward rows, and
 * check that a locked game only practises until a star unlocks it. Each test opens a Play, which
 * seeds UnityEngine.Random with 1.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The mini-games played through the host's scenes 4, 5 and 6 to their results and back to the village.</summary>
	[Collection("engine")]
	public class MiniGameTests
	{
		/// <summary>
		/// These search all live objects; Find gives null when none exists, which the results loop
		/// uses as its stop condition.
		/// </summary>
		static T Find<T>() where T : UnityEngine.Object { return (T)UnityEngine.Object.FindObjectOfType(typeof(T)); }
		static T[] All<T>() { return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

		/// <summary>
		/// The camera gives screen pixels with y counted up from the bottom, and GUI counts y down
		/// from the top, so y is flipped against Screen.height. For example, screen y 100 on a
		/// screen 768 high becomes 668.
		/// </summary>
		static Vector2 Gui(Vector3 world)
		{
			var s = Camera.main.WorldToScreenPoint(world);
			return new Vector2(s.x, Screen.height - s.y);
		}

		/// <summary>Loads a mini-game's scene as the village building's Play does.</summary>
		static void Open(Play p, int miniGameLevel)
		{
			// Setting loadLevel and then the loadLevel state makes GameScript load that level; the
			// two seconds let the load finish.
			p.GS.loadLevel = miniGameLevel;
			p.GS.changeState(GameScript.gameStates.loadLevel);
			p.Wait(2);
		}

		/// <summary>Intro, how to play, then Easy in the difficulty store.</summary>
		static void Begin(Play p, bool practice = false)
		{
			// The second screen uses a different label for practice. The difficulty store is then
			// pressed by a drag that starts and ends on one fixed pixel.
			p.Tap(practice ? "General_Practice" : "General_Play");
			p.Tap(practice ? "Minigame_Practice" : "General_Play");
			p.Run("drag 512 375 512 375");
		}

		static void PlayToResults(Play p, Action move = null)
		{
			// Up to 2000 steps of 0.1 s, about 200 game seconds, with the move run before each
			// step. Half a second more lets the results screen draw, and the screen dump becomes
			// the failure message.
			for (int i = 0; i < 2000 && !Find<MiniGameResultsMenu>(); i++)
			{
				if (move != null) move();
				p.Wait(0.1f);
			}
			p.Wait(0.5f);
			Assert.True(p.Shows("Minigame_Results_Continue"), p.Game.Screen());
		}

		/// <summary>The results paid the reward and locked the game; Continue goes back to the village.</summary>
		static void Finish(Play p, int bells, int xp)
		{
			// m_reward holds what the results paid; bells and xp must have grown by exactly that
			// over the values read before playing.
			var g = Find<MiniGameBase>();
			Assert.True(g.m_reward.Bells > 0);
			Assert.Equal(bells + g.m_reward.Bells, p.Save.m_bells);
			Assert.Equal(xp + g.m_reward.Exp, p.Save.m_total_xp);
			// The last result is stored as the minigame id and the score, joined by a colon.
			Assert.Equal(g.m_minigameID + ":" + g.m_score, p.GS.m_LastMinigameResult);
			// The availability time is pushed more than 59 minutes ahead, which is the lock.
			Assert.True(DateTime.Parse(p.Save.MiniGameAvailable[(int)g.m_gameType]) > DateTime.Now.AddMinutes(59));
			p.Tap("Minigame_Results_Continue");
			p.Wait(3);
			// The three seconds cover the scene load before the level index is read.
			Assert.Equal(2, Application.loadedLevel);
		}

		[Fact]
		public void NaughtyOrNiceFromTheVillageSackCatchesToys()
		{
			using (var p = new Play())
			{
				p.ToVillage();
				// buttonExit is tapped only if it was drawn, so the run goes on either way.
				if (p.Shows("buttonExit")) p.Tap("buttonExit");
				p.Wait(1);
				// Tapping one unit above the building whose miniGame_level is 4 opens its menu,
				// and button_play then loads level 5.
				var house = All<GridMapObject>().First(g => g.miniGame_level == 4);
				var at = Gui(house.transform.position + Vector3.up);
				p.Game.Tap(at.x, at.y);
				p.Wait(1);
				p.Tap("button_play");
				p.Wait(3);
				Assert.Equal(5, Application.loadedLevel);
				int bells = p.Save.m_bells, xp = p.Save.m_total_xp;
				// The game draws its drops from its own System.Random; a fixed seed keeps the run the same each time.
				typeof(NaughtyOrNiceScene).GetField("_r", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.SetValue(Find<NaughtyOrNiceScene>(), new System.Random(1));
				Begin(p);
				var bag = GameObject.Find("toysack");
				PlayToResults(p, () =>
				{
					// Each step picks the lowest spawned toy that is not a bad toy. If the sack is
					// within one unit of it horizontally, nothing happens; otherwise the sack is
					// dragged to the toy's x at the sack's own height.
					var toy = All<NNItem>().Where(n => n.spawned && !n.deleted && n.obj && n.itemType != NaughtyOrNiceScene.ItemType.BadToy)
						.OrderBy(n => n.obj.transform.position.y).FirstOrDefault();
					if (toy == null || Mathf.Abs(toy.obj.transform.position.x - bag.transform.position.x) < 1) return;
					Vector2 a = Gui(bag.transform.position), b = Gui(new Vector3(toy.obj.transform.position.x, bag.transform.position.y, 0));
					p.Run("drag " + a.x + " " + a.y + " " + b.x + " " + b.y);
				});
				// The seeded run must score at least 3.
				Assert.True(Find<NaughtyOrNiceScene>().GetScore() >= 3);
				Finish(p, bells, xp);
			}
		}

		[Fact]
		public void NaughtyOrNiceOnHardDropsEveryPlannedToyAndBonusItem()
		{
			using (var p = new Play())
			{
				p.Save.m_Level = 5;
				Open(p, 4);
				p.Tap("General_Play");
				p.Tap("General_Play");
				p.Run("drag 772 375 772 375", "wait 1", "drag 772 375 772 375", "wait 1", "drag 512 375 512 375");
				Assert.Equal(MiniGameShared.Difficulty.Hard, Find<NaughtyOrNiceScene>().m_CurrentDifficulty);
				// Every item of the Hard run already exists once play starts, so counting NNItem
				// by type gives the plan: 20 good toys and 7 bonus items.
				var planned = All<NNItem>().GroupBy(n => n.itemType).ToDictionary(g => g.Key, g => g.Count());
				Assert.Equal(20, planned[NaughtyOrNiceScene.ItemType.GoodToy]);
				Assert.Equal(7, planned[NaughtyOrNiceScene.ItemType.Bonus]);
			}
		}

		[Fact]
		public void CocoChaosServesTheRowTapped()
		{
			using (var p = new Play())
			{
				Open(p, 3);
				int bells = p.Save.m_bells, xp = p.Save.m_total_xp;
				Begin(p);
				var logic = Find<HE_GameLogic>();
				var sent = new System.Collections.Generic.HashSet<HE_Customer>();
				PlayToResults(p, () =>
				{
					// Each customer that is not full is picked once. Tapping the middle of the
					// screen at its table's height must move the server to that row.
					var c = All<HE_Customer>().FirstOrDefault(x => !x.m_IsFull && !sent.Contains(x));
					if (c == null || !logic.IsGameActive()) return;
					sent.Add(c);
					p.Game.Tap(512, Gui(c.m_ServingTable.position).y);
					Assert.Same(c.m_ServingTable, logic.m_Server.m_CurrentRow);
				});
				// The score counts served customers; on Easy, 6 is where Bronze starts in the
				// reward rows checked in ScoresAndRatings.
				Assert.True(logic.GetScore() >= 6, "served " + logic.GetScore());
				Finish(p, bells, xp);
			}
		}

		[Fact]
		public void FlightSchoolDiveReachesTheFirstPresent()
		{
			using (var p = new Play())
			{
				Open(p, 5);
				int bells = p.Save.m_bells, xp = p.Save.m_total_xp;
				Begin(p);
				p.Wait(1);
				// One press low on the left, and the flight collects 4 of 4 presents for a Gold
				// rating.
				p.Run("drag 300 600 300 600");
				PlayToResults(p);
				Assert.True(p.Shows("4 / 4"));
				Assert.True(p.Shows("Minigame_Results_Rating Gold"));
				Finish(p, bells, xp);
			}
		}

		/// <summary>
		/// Finds the field whether public or private; if no field has that name, GetField gives
		/// null and SetValue throws NullReferenceException.
		/// </summary>
		static void Set(object o, string field, object value)
		{
			o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);
		}

		/// <summary>
		/// A bare component on a new GameObject, with only these three counters set before its
		/// score is asked.
		/// </summary>
		static int NaughtyOrNice(int missed, int badCaught, int bonusCaught)
		{
			var nn = new GameObject().AddComponent<NaughtyOrNiceScene>();
			Set(nn, "numGoodToyMissed", missed);
			Set(nn, "numBadToyInTheBag", badCaught);
			Set(nn, "numBonusInTheBag", bonusCaught);
			return nn.GetScore();
		}

		/// <summary>
		/// The only score table has BestTime 12. StartTime is set that many seconds in the past to
		/// fix the elapsed time. GetScore is private, so it is invoked by reflection.
		/// </summary>
		static int FlightSchool(int collected, int total, double seconds)
		{
			var rfs = new GameObject().AddComponent<RFS_GameLogic>();
			rfs.m_ScoreTables = new[] { new RFS_ScoreTable { BestTime = 12 } };
			Set(rfs, "ItemsCollected", collected);
			Set(rfs, "TotalItems", total);
			Set(rfs, "StartTime", DateTime.Now.AddSeconds(-seconds));
			return (int)typeof(RFS_GameLogic).GetMethod("GetScore", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(rfs, null);
		}

		[Fact]
		public void ScoresAndRatings()
		{
			using (new Play())
			{
				// Naughty or Nice (Easy plans 2 bonus items): the worse of misses and bad toys, eased by bonus items.
				Assert.Equal(5, NaughtyOrNice(0, 0, 0));
				Assert.Equal(5, NaughtyOrNice(1, 0, 2));
				Assert.Equal(3, NaughtyOrNice(1, 1, 1));
				Assert.Equal(4, NaughtyOrNice(2, 1, 2));
				Assert.Equal(3, NaughtyOrNice(0, 2, 1));
				Assert.Equal(2, NaughtyOrNice(3, 0, 1));
				Assert.Equal(1, NaughtyOrNice(3, 3, 0));
				Assert.Equal(1, NaughtyOrNice(4, 0, 0));        // misses in one frame past the three that end the game
				// Red's Flight School: share of presents, one better under the best time.
				Assert.Equal(5, FlightSchool(4, 4, 5));
				// All four presents in 20 seconds, past BestTime 12, scores one less than the same
				// run in 5 seconds.
				Assert.Equal(4, FlightSchool(4, 4, 20));
				Assert.Equal(4, FlightSchool(4, 5, 5));
				Assert.Equal(2, FlightSchool(3, 4, 20));
				Assert.Equal(1, FlightSchool(2, 4, 5));
				// Coco Chaos: customers served against the reward rows; practice rates but pays nothing.
				const string he = "5c0c0a11-3e2b-4c1a-9d7e-0c0c0c4a05e5";
				Func<MiniGameShared.Difficulty, int, bool, string> rate = (d, score, practice) =>
				{
					var r = MiniGameShared.GetMinigameReward(he, d, score, practice);
					return r.Rating + " " + r.Bells + " " + r.Exp;
				};
				// On Easy, 5 served is below Bronze and still pays 5 bells and 2 xp; 6 already
				// reaches Bronze.
				Assert.Equal("Try Again 5 2", rate(MiniGameShared.Difficulty.Easy, 5, false));
				Assert.Equal("Bronze 20 10", rate(MiniGameShared.Difficulty.Easy, 6, false));
				Assert.Equal("Gold 40 20", rate(MiniGameShared.Difficulty.Easy, 18, false));
				Assert.Equal("Bronze 60 30", rate(MiniGameShared.Difficulty.Hard, 14, false));
				// Practice still gets a rating, here Gold for 15 on Medium, but zero bells and xp.
				Assert.Equal("Gold 0 0", rate(MiniGameShared.Difficulty.Medium, 15, true));
			}
		}

		[Fact]
		public void LockedGamePracticesForNothingAndAStarUnlocksIt()
		{
			using (var p = new Play())
			{
				// The lock is the time the game becomes available, stored as local DateTime text
				// half an hour ahead.
				var locked = DateTime.Now.AddMinutes(30).ToString();
				p.Save.MiniGameAvailable[(int)GameScript.minigames.RedsFlightSchool] = locked;
				int bells = p.Save.m_bells, xp = p.Save.m_total_xp, stars = p.Save.m_stars;
				Open(p, 5);
				// While the game is locked, its menu offers UseStarsButton instead of Play.
				Assert.True(p.Shows("UseStarsButton") && !p.Shows("General_Play"));
				Begin(p, practice: true);
				PlayToResults(p);
				Assert.True(p.Shows("Minigame_Practice"));
				// Practice scores 0, pays nothing and leaves the lock time unchanged.
				Assert.True(p.Shows("Minigame_Results_Score 0"));
				Assert.Equal(bells, p.Save.m_bells);
				Assert.Equal(xp, p.Save.m_total_xp);
				Assert.Equal(locked, p.Save.MiniGameAvailable[(int)GameScript.minigames.RedsFlightSchool]);
				p.Tap("Minigame_Results_Continue");
				p.Wait(3);

				// With no stars the button changes nothing. Once the stars are restored, a tap
				// spends one and moves the time to now or earlier, which brings Play back.
				p.Save.m_stars = 0;
				Open(p, 5);
				p.Tap("UseStarsButton");
				Assert.Equal(locked, p.Save.MiniGameAvailable[(int)GameScript.minigames.RedsFlightSchool]);
				p.Save.m_stars = stars;
				p.Tap("UseStarsButton");
				Assert.Equal(stars - 1, p.Save.m_stars);
				Assert.True(DateTime.Parse(p.Save.MiniGameAvailable[(int)GameScript.minigames.RedsFlightSchool]) <= DateTime.Now);
				Assert.True(p.Shows("General_Play"));
			}
		}
	}
}
