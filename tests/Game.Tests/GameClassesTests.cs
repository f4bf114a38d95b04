/*
 * Drives the game's own classes inside the hosted engine. The tests cover the JSON save written to
 * PreviewLabs prefs and history files and read back by a second game, the one-day reset of a
 * repeatable rewarded quest, the popup dialog's answers sent to a listener, and HTTPRequest
 * against a local HttpListener. Most tests wrap a Play, whose Dispose stops the game, resets the
 * engine and deletes its temp folder. The save test instead reuses the first game's folder for a
 * second Play. Prefs and the engine are reached through static members, and the "engine"
 * collection runs these tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LitJson;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;
using Prefs = PreviewLabs.PlayerPrefs;

namespace Game.Tests
{
	/// <summary>The rules the game's own added classes rest on: the save, quest times, the popup, the HTTP request.</summary>
	[Collection("engine")]
	public class GameClassesTests
	{
		[Fact]
		public void SaveWritesTheJsonSaveWithItsVersionKeysAndLoadBringsItAllBack()
		{
			// Not in a using block, because Dispose would delete the folder the second Play loads
			// from; it is stopped by hand below.
			var first = new Play();
			var s = first.Save;
			s.m_bells = 4321;
			s.m_Level = 7;
			// A building and a quest with a list give the JSON round-trip nested objects, a
			// Vector3 and floats to keep.
			s.m_mapList.Add(new SaveData.MiniBuildInfo { toolID = "tool", pos = new Vector3(1.5f, 0, -2.25f), state = 3, timerConstruct = 12.5f, GUID = "g1" });
			s.option_musicON = false;
			s.option_soundVol = 0.25f;
			s.m_QuestStatusList.Add(new QuestStatus { QuestID = "q1", Status = QuestStatus.status.Finished, AmtDone2 = { 2, 3 }, TargetNPC = "npc" });
			// Save writes the prefs keys checked below; SaveGameHistory writes a file named after
			// the level in the save folder.
			first.GS.Save();
			first.GS.SaveGameHistory();
			first.GS.SaveGameHistory();	// the same level, xp and bells are kept once
			// saveVersion is the fixed 4, while savedataversion follows the script's own
			// SaveGameFileVersion.
			Assert.Equal(4, Prefs.GetInt("saveVersion"));
			Assert.Equal(first.GS.SaveGameFileVersion, Prefs.GetInt("savedataversion"));
			Assert.Equal(4321, JsonMapper.ToObject<SaveData>(Prefs.GetString("savedata")).m_bells);
			// After the repeated call, the _1 file name must not appear.
			Assert.True(File.Exists(Path.Combine(first.Dir, "saveGame_7.txt")));
			Assert.False(File.Exists(Path.Combine(first.Dir, "saveGame_7_1.txt")));

			first.Game.Stop();
			// Resetting the prefs makes the second game load them again, so the checks below show
			// only what was persisted.
			Prefs.reset();
			using (var p = new Play(dir: first.Dir))
			{
				var l = p.Save;
				// A different object shows the save was rebuilt from storage rather than reused.
				Assert.NotSame(s, l);
				Assert.Equal(4321, l.m_bells);
				Assert.Equal(7, l.m_Level);
				var b = Assert.Single(l.m_mapList, m => m.GUID == "g1");
				Assert.Equal(("tool", new Vector3(1.5f, 0, -2.25f), 3, 12.5f), (b.toolID, b.pos, b.state, b.timerConstruct));
				Assert.False(l.option_musicON);
				Assert.Equal(0.25f, l.option_soundVol);
				var q = Assert.Single(l.m_QuestStatusList);
				Assert.Equal(("q1", QuestStatus.status.Finished, "npc"), (q.QuestID, q.Status, q.TargetNPC));
				Assert.Equal(new[] { 2, 3 }, q.AmtDone2);
				// After loading, MiniGameAvailable has one entry for each minigames value,
				// although the first game set none.
				Assert.Equal(Enum.GetValues(typeof(GameScript.minigames)).Length, l.MiniGameAvailable.Count);
			}
		}

		[Fact]
		public void RepeatableRewardedQuestIsResetOnlyADayAfterItsCompletionTime()
		{
			using (var p = new Play())
			{
				var never = new QuestStatus();
				// A quest that was never completed reports a huge time since completion, far past
				// any one-day window.
				Assert.True(never.GetTimeSinceCompleted() > TimeSpan.FromDays(10000));
				var q = new QuestStatus { QuestID = "q1", Status = QuestStatus.status.Rewarded, Repeatable = true, AmtDone = 4, AmtDone2 = { 4, 1 }, TargetNPC = "npc" };
				p.Save.m_QuestStatusList.Add(q);
				// As QuestMenu writes it on the reward.
				q.LastCompletionTime = DateTime.Now.AddHours(-2).ToString();
				// LastCompletionTime is parsed back from its local ToString text; two hours ago
				// reads as about 2.0 hours.
				Assert.InRange(q.GetTimeSinceCompleted().TotalHours, 1.99, 2.01);
				// Two hours is inside the day, so the status stays Rewarded.
				Assert.Equal(QuestStatus.status.Rewarded, p.GS.GetQuestStatus("q1"));
				// A day and a minute ago: GetQuestStatus resets the quest to NotStarted, clears
				// its counts and target NPC, and keeps Repeatable.
				q.LastCompletionTime = DateTime.Now.AddDays(-1).AddMinutes(-1).ToString();
				Assert.Equal(QuestStatus.status.NotStarted, p.GS.GetQuestStatus("q1"));
				Assert.Equal((0, "", true), (q.AmtDone, q.TargetNPC, q.Repeatable));
				Assert.Equal(new[] { 0, 0 }, q.AmtDone2);
			}
		}

		public class Listener : MonoBehaviour
		{
			/// <summary>
			/// Filled by PopupResult, which is private and never called from C#, so the dialog
			/// reaches it by its name.
			/// </summary>
			public List<PopupDialog.Result> Results = new List<PopupDialog.Result>();

			void PopupResult(PopupDialog.Result result)
			{
				Results.Add(result);
			}
		}

		[Fact]
		public void PopupDialogSendsTheTappedAnswerToItsListenerAndCloses()
		{
			using (var p = new Play())
			{
				var listener = new GameObject("listener").AddComponent<Listener>();
				PopupDialog.Open("Sure?", PopupDialog.Types.YesNo, listener);
				// The dialog appears only after frames have run, so every Open is followed by a
				// short wait before checking or tapping.
				p.Wait(0.1f);
				Assert.True(PopupDialog.PopupActive && p.Shows("Sure?") && p.Shows("No"));
				p.Tap("No");
				Assert.False(PopupDialog.PopupActive);
				Assert.False(p.Shows("Sure?"));
				PopupDialog.Open("Now?", PopupDialog.Types.NowLater, listener);
				p.Wait(0.1f);
				// The NowLater dialog's Now answer arrives as Result.Yes.
				p.Tap("Now");
				PopupDialog.Open("Done", PopupDialog.Types.OK, listener);
				p.Wait(0.1f);
				p.Tap("OK");
				Assert.Equal(new[] { PopupDialog.Result.No, PopupDialog.Result.Yes, PopupDialog.Result.OK }, listener.Results);
				PopupDialog.Open("Gone", PopupDialog.Types.OK, listener);
				p.Wait(0.1f);
				// Closing from code sends no result, so the count stays at the three tapped
				// answers.
				PopupDialog.Close();
				p.Wait(0.1f);
				Assert.False(PopupDialog.PopupActive || p.Shows("Gone"));
				Assert.Equal(3, listener.Results.Count);
			}
		}

		[Fact]
		public void HttpRequestCallsFinishOn200AndFailOnAnErrorAndTheReplyIsParsed()
		{
			// Binding port 0 gets a free port from the OS, which is then released, because an
			// HttpListener prefix needs a concrete port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string url = "http://127.0.0.1:" + port + "/";
			var http = new HttpListener();
			http.Prefixes.Add(url);
			http.Start();
			var posted = new List<string>();
			// The background server records each request body. It answers /ok with 200 and a JSON
			// body, and any other path with 500. Once http.Close runs, GetContext throws, and the
			// catch blocks end the task quietly.
			Task.Run(() =>
			{
				try
				{
					while (true)
					{
						var c = http.GetContext();
						lock (posted)
							posted.Add(new StreamReader(c.Request.InputStream).ReadToEnd());
						bool ok = c.Request.Url.AbsolutePath == "/ok";
						c.Response.StatusCode = ok ? 200 : 500;
						byte[] body = System.Text.Encoding.UTF8.GetBytes(ok ? "{\"body\":{\"gold\":12}}" : "{\"error\":1}");
						c.Response.OutputStream.Write(body, 0, body.Length);
						c.Response.Close();
					}
				}
				catch (HttpListenerException) { }
				catch (ObjectDisposedException) { }
			});
			try
			{
				// No Play runs in this test, so the engine is reset by hand here and again in
				// finally.
				Engine.Reset();
				var calls = new List<string>();
				WWW reply = null;
				foreach (string path in new[] { "ok", "fail" })
				{
					var r = HTTPRequest.requestWithURL(url + path);
					r.funcFinishCallback = w => { calls.Add(path + " finished"); reply = w; };
					r.funcFailCallback = w => calls.Add(path + " failed " + w.error);
					// The form encoding turns the space into +, as the recorded bodies show.
					r.POST(new Dictionary<string, string> { { "user", "a b" } });
				}
				// Steps frames until both callbacks have run, at most 30 frames. One further step
				// comes before checking that no HTTPRequest.Runner remains.
				for (int i = 0; i < 30 && calls.Count < 2; i++)
					Engine.Step();
				Engine.Step();
				// The failure text is the status code and reason phrase that WWW sets for a
				// non-success reply.
				Assert.Equal(new[] { "ok finished", "fail failed 500 Internal Server Error" }, calls);
				Assert.Equal(new[] { "user=a+b", "user=a+b" }, posted);
				Assert.Null(UnityEngine.Object.FindObjectOfType<HTTPRequest.Runner>());
				var response = new MFAPIResponse(reply);
				// The number comes back as a long, hence 12L.
				Assert.Equal(12L, response.parsedBody()["gold"]);
				// parsedResponse caches: both calls return the same object.
				Assert.Same(response.parsedResponse(), response.parsedResponse());
			}
			finally
			{
				http.Close();
				Engine.Reset();
			}
		}
	}
}
