/*
 * Checks the main menu, options, clear village, help text, save loading and the first entry to the
 * village through the Play host. OnDisk and Restart both call Prefs.reset so the next read comes
 * from the store file, not from memory. OnDisk parses the saved JSON string, and Restart stops the
 * game and starts a new Play on the same folder. Each test changes state through the menus or the
 * save, then compares the file or a restarted game with what it set.
 */
using System;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;
using Prefs = PreviewLabs.PlayerPrefs;

namespace Game.Tests
{
	/// <summary>The start, options, clear village, help, and Play to the village.</summary>
	[Collection("engine")]
	public class StartTests
	{
		/// <summary>The save as the store file on disk holds it.</summary>
		static SaveData OnDisk()
		{
			// Dropping the in-memory prefs makes GetString read the flushed file; savedata holds
			// JSON that LitJson maps onto SaveData.
			Prefs.reset();
			return JsonMapper.ToObject<SaveData>(Prefs.GetString("savedata"));
		}

		/// <summary>Ends the game and starts it again on the same save folder, the store read back from disk.</summary>
		static Play Restart(Play p)
		{
			// The old game is stopped and the prefs reset before the new Play, so it loads only
			// what reached the file.
			p.Game.Stop();
			Prefs.reset();
			return new Play(dir: p.Dir);
		}

		[Fact]
		public void StartShowsTheMenuWithTheDataAndLoadsTheSaveBack()
		{
			// Not in a using block: Restart stops this game and the new one is disposed instead.
			var first = new Play(server: true);
			Assert.True(first.Shows("Play") && first.Shows("Options") && first.Shows("Help"));
			Assert.Equal(500, first.Save.m_bells);
			Assert.Equal(20, first.Save.m_xpNextLevel);
			first.Wait(3);
			// "game|run" goes out before PUSH.RUN sets its reference time: still seconds since 2011.
			var run = first.Game.Server.Events.Single(e => e.Value == "game|run");
			// The send time must lie between 1 and the seconds elapsed since the reference date
			// the code uses.
			Assert.InRange(int.Parse(run.SendTime), 1, (int)(DateTime.Now - new DateTime(2011, 1, 1)).TotalSeconds);
			first.Save.m_bells = 1234;
			// GS.Save writes the change so the restarted game can read it back.
			first.GS.Save();
			using (var p = Restart(first))
			{
				Assert.Equal(1234, p.Save.m_bells);
				Assert.True(p.Shows("Play"));
			}
		}

		[Fact]
		public void OptionsTurnMusicAndSoundOffAndSetTheVolumeAndBackSavesThem()
		{
			using (var p = new Play())
			{
				p.Tap("Options");
				Assert.True(p.GS.Audio.isPlaying);
				p.Game.Tap(437, 245);	// music on/off box
				p.Game.Tap(437, 315);	// sound on/off box
				p.Game.Tap(537, 245);	// a quarter along the music slider
				// Turning music off stops the playing audio source.
				Assert.False(p.GS.Audio.isPlaying);
				foreach (var pos in GameUtil.getCurrentGUIPositions())
					pos.style = null;	// a layout entry with no style drawn plain
				p.Wait(0.1f);
				p.Tap("BackButton");
				Assert.True(p.Shows("Play"));
				var s = OnDisk();
				Assert.False(s.option_musicON);
				Assert.False(s.option_soundON);
				// A tap a quarter along the slider gives 0.25, compared to 2 decimals; sound
				// volume, untouched, stays 1.
				Assert.Equal(0.25f, s.option_musicVol, 2);
				Assert.Equal(1f, s.option_soundVol);
			}
		}

		[Fact]
		public void ClearVillageNoKeepsItYesGivesAFreshSaveWithThePurchasedStars()
		{
			using (var p = new Play())
			{
				// Purchased stars are recorded before the clear, and level and bells are changed
				// so the reset shows.
				p.GS.addStarsPurchased(3);
				p.Save.m_Level = 4;
				p.Save.m_bells = 9;
				p.Tap("Options");
				p.Tap("ClearVillage2");
				p.Tap("No");
				Assert.Equal(9, p.Save.m_bells);
				p.Tap("ClearVillage2");
				Assert.True(p.Shows("Options_ResetVillage"));
				p.Tap("Yes");
				p.Tap("OK");
				p.Tap("BackButton");
				var s = OnDisk();
				Assert.Equal(1, s.m_Level);
				Assert.Equal(500, s.m_bells);
				// A fresh save's 5 stars plus the 3 purchased.
				Assert.Equal(5 + 3, s.m_stars);
			}
		}

		[Fact]
		public void HelpShowsTheTextOpensSupportAndGoesBackByOkOrTheBackKey()
		{
			using (var p = new Play())
			{
				p.Tap("Help");
				Assert.True(p.Shows("HowToPlay_Text\n"));
				p.Tap("Contact Support");
				// Single also requires that exactly one URL was opened, and it must carry the
				// device ID.
				Assert.Contains(SystemInfo.deviceUniqueIdentifier, Engine.OpenedUrls.Single());
				p.Tap("Button_OK");
				Assert.True(p.Shows("Play"));
				p.Tap("Help");
				p.Run("key Escape");
				Assert.True(p.Shows("Play"));
				// Escape removes the help menu object itself, not just its display.
				Assert.Null(UnityEngine.Object.FindObjectOfType<HowToPlayMenu>());
			}
		}

		[Fact]
		public void HowToPlayTextKeepsTheTextBeforeTheFirstHeadingAndSplitsAtHeadings()
		{
			using (var p = new Play())
			{
				var text = new SubCategory { Name = "HowToPlay_Text" };
				text.m_Dict["Name"] = "HowToPlay_Text";
				text.m_Dict["Text"] = "Intro\nmore\n>Building\nPlace it\n<Toys\nMake them";
				// Replaces the whole Group_Text category with this one entry, so the help menu
				// lays out this text.
				GenericEditor.Categories.m_Dict["Group_Text"] = new System.Collections.Generic.List<SubCategory> { text };
				p.Tap("Help");
				var labels = GUI.LastFrame.Where(g => g.Kind == "Label").Select(g => g.Text);
				// Lines before the first heading stay one label; a line starting with '>' or '<'
				// becomes a heading label without its mark, and each body after a heading ends
				// with a newline.
				Assert.Equal(new[] { "Intro\nmore\n", "Building", "Place it\n", "Toys", "Make them\n" }, labels);
			}
		}

		[Fact]
		public void LoadReadsTheOlderFieldListSaveAndFallsBackToTheBackupOfABrokenSave()
		{
			string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
			Engine.PersistentDataPath = dir;
			Directory.CreateDirectory(dir);
			// The older format is "name|value" lines with save version 3; this good file is kept
			// and then written as the backup.
			Prefs.SetString("savedata", "m_Level|3\nm_bells|777\n");
			Prefs.SetString("savedataversion", "3");
			Prefs.Flush();
			string good = File.ReadAllText(Prefs.fileName);
			Prefs.SetString("savedata", "m_bells|3\nPValue|5\nm_Level|2\n");	// throws half way: the backup is read
			Prefs.Flush();
			File.WriteAllText(Prefs.fileNameBackup, good);
			using (var p = new Play(dir: dir))
			{
				Assert.Equal(3, p.Save.m_Level);
				Assert.Equal(777, p.Save.m_bells);
				p.Save.m_bells = 321;
				p.GS.Save();
				// The main file now holds a broken JSON save, so the restart has to fall back to
				// the backup, which must hold 321 from the last save.
				File.WriteAllText(Prefs.fileName, "i|saveVersion|4\ns|savedata|{broken\n");
				using (var q = Restart(p))
					Assert.Equal(321, q.Save.m_bells);
			}
		}

		[Fact]
		public void PlayReachesTheVillageWithItsDefaultLayoutAndARestartFindsTheSame()
		{
			var first = new Play();
			first.ToVillage();
			// The default village holds 14 objects in the map container.
			Assert.Equal(14, first.Village.mapContainer.transform.childCount);
			Assert.True(first.Shows("Lvl:1"));
			// Tool ID joined with position identifies each building, in order, so the restart must
			// rebuild the same list in the same order.
			var built = first.Save.m_mapList.Select(b => b.toolID + b.pos).ToList();
			first.Run("quit");
			using (var p = Restart(first))
			{
				p.ToVillage();
				Assert.Equal(built, p.Save.m_mapList.Select(b => b.toolID + b.pos));
				Assert.Equal(14, p.Village.mapContainer.transform.childCount);
			}
		}
	}
}
