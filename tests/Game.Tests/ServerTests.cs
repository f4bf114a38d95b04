/*
 * Plays the online features against a game server the host runs when Play is made with server set
 * to true. The tests cover account creation, logging out and back in to the server's save,
 * snapshot upload and restore, error popups, password recovery mails, the offline block, queued
 * metrics sent once the server is back, remission stars, the promo picture and page hooks. Fields
 * are filled by tapping a drawn field's centre and sending a type command. Each server answer gets
 * a second of engine time before its popup is checked. Server-side records such as recovery mails,
 * events and remissions are read and set through p.Game.Server.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Game.Tests
{
	/// <summary>The online parts of the game played against the game server stand-in on a free port.</summary>
	[Collection("engine")]
	public class ServerTests
	{
		// Taps the last drawn field of that kind and types into it.
		static void Type(Play p, string kind, string text)
		{
			// The rect is in GUI coordinates, so its centre goes straight to Tap; Last throws if
			// no field of that kind was drawn.
			var f = GUI.LastFrame.Last(g => g.Kind == kind);
			p.Game.Tap(f.Rect.x + f.Rect.width / 2, f.Rect.y + f.Rect.height / 2);
			p.Run("type \"" + text + "\"");
		}

		// On an account screen: fills email and password and taps the button.
		static void Fill(Play p, string email, string password, string button)
		{
			Type(p, "TextField", email);
			// A null password skips the password field; the recovery screen passes null.
			if (password != null)
				Type(p, "PasswordField", password);
			p.Tap(button);
			p.Wait(1);
		}

		static void CreateAccount(Play p)
		{
			p.Tap("Options");
			p.Tap("Account");
			// Every test that needs an account creates this one address and password.
			Fill(p, "elf@pole.org", "pw1", "btnCreateAccount");
			Assert.True(p.Shows("Registration Successful."));
			p.Tap("OK");
		}

		[Fact]
		public void AccountCreatedLoggedOutAndLoggedInAgainWithTheServerSave()
		{
			using (var p = new Play(server: true))
			{
				CreateAccount(p);
				int bells = p.Save.m_bells;
				p.GS.SaveGameHistory(); // the snapshot a quit leaves
				p.Tap("Options");
				p.Tap("Account");
				p.Tap("Log out elf@pole.org"); // uploads the snapshots first
				p.Wait(1);
				p.Tap("OK");
				// A local change made after logging out; logging in must replace it with the bells
				// from the server save.
				p.Save.m_bells = bells + 7;
				p.Tap("Log in with existing account");
				Fill(p, "elf@pole.org", "pw1", "btnContinueAccountExisting");
				Assert.True(p.Shows("Login Successful."));
				Assert.Equal(bells, p.Save.m_bells);
			}
		}

		[Fact]
		public void SnapshotsSavedToTheServerAndOneRestoredFromTheList()
		{
			using (var p = new Play(server: true))
			{
				CreateAccount(p);
				int bells = p.Save.m_bells;
				p.GS.SaveGameHistory();
				p.Tap("Options");
				p.Tap("Save");
				p.Wait(1);
				Assert.True(p.Shows("Save Finish"));
				// Saving to the server leaves no local saveGame files in the folder.
				Assert.Empty(Directory.GetFiles(p.Dir, "saveGame_*"));
				p.Tap("OK");
				p.Save.m_bells = bells + 7;
				p.Tap("Restore");
				p.Wait(1);
				// Picks the last snapshot button whose label contains ",lvl 1".
				p.Tap(GUI.LastFrame.Last(g => g.Kind == "Button" && g.Text.Contains(",lvl 1")).Text);
				p.Tap("Yes");
				p.Wait(1);
				Assert.True(p.Shows("Restored OK"));
				Assert.Equal(bells, p.Save.m_bells);
			}
		}

		[Fact]
		public void ServerErrorsRecoveryAndOfflineAreShown()
		{
			using (var p = new Play(server: true))
			{
				CreateAccount(p);
				p.Tap("Options");
				p.Tap("Account");
				p.Tap("Log out elf@pole.org");
				p.Wait(1);
				p.Tap("OK");
				// The address differs only in case, and the server still treats it as taken.
				Fill(p, "Elf@pole.org", "pw2", "btnCreateAccount");
				Assert.True(p.Shows("This email is already registered."));
				p.Tap("OK");
				p.Tap("Log in with existing account");
				Fill(p, "elf@pole.org", "bad", "btnContinueAccountExisting");
				Assert.True(p.Shows("Wrong email or password."));
				p.Tap("OK");
				p.Tap("btnGoToRedeemPassword");
				Fill(p, "elf@pole.org", null, "btnRedeemPassword");
				Assert.True(p.Shows("An email has been sent with your password, check your inbox."));
				// The server records each recovery mail; exactly one was sent here.
				Assert.Equal(new[] { "elf@pole.org" }, p.Game.Server.RecoveryMails);
				p.Tap("OK");
				p.Tap("Options");
				p.Tap("Account");
				p.Tap("Log in with existing account");
				p.Tap("btnGoToRedeemPassword");
				Fill(p, "x", null, "btnRedeemPassword"); // the field keeps its text: elf@pole.orgx
				Assert.True(p.Shows("Unknown email."));
				p.Tap("OK");
				// Marks the device offline, so Account shows the online-only notice.
				Application.internetReachability = NetworkReachability.NotReachable;
				p.Tap("Account");
				Assert.True(p.Shows("You must be online"));
			}
		}

		[Fact]
		public void MetricsEventsWaitInTheStoreWhileTheServerIsDownAndAreSentWhenItIsBack()
		{
			// Not disposed, because its folder is reused by the next two games; the last Play's
			// Dispose deletes it.
			var down = new Play(server: true);
			down.Game.Server.Stop();
			down.Tap("Options");
			down.Tap("ClearVillage2");
			down.Tap("Yes");
			down.Tap("OK");
			down.Tap("BackButton"); // saves the store
			Assert.Contains("game|clear|", PreviewLabs.PlayerPrefs.GetString("unsent_out"));
			PreviewLabs.PlayerPrefs.SetString("dates", "10122026");      // an earlier day's messages, not sent yet
			PreviewLabs.PlayerPrefs.SetString("dates_count", "0");
			PreviewLabs.PlayerPrefs.SetString("unsent_10122026", "tap|old|5");
			var offline = new Play(dir: down.Dir);     // started again the same day, the server still down
			offline.Wait(1);
			Assert.Contains("game|clear|", PreviewLabs.PlayerPrefs.GetString("unsent_out"));
			Assert.False(PreviewLabs.PlayerPrefs.HasKey("unsent_"));  // kept for no earlier day
			Assert.Equal("tap|old|5", PreviewLabs.PlayerPrefs.GetString("unsent_10122026"));
			// Sends one more than Max_Messages_Stored events while offline; the earlier game|clear
			// message must still be in the store afterwards.
			for (int i = 0; i <= METRIC.m.Max_Messages_Stored; i++)
				METRIC.SEND("tap|" + i);
			offline.Wait(1);
			Assert.Contains("game|clear|", PreviewLabs.PlayerPrefs.GetString("unsent_out"));
			// Third start, now with the server up: within five seconds the stored messages of both
			// days reach it, and their prefs keys are emptied or removed.
			using (var p = new Play(server: true, dir: down.Dir))
			{
				p.Wait(5);
				Assert.Contains("game|clear", p.Game.Server.Events.Select(e => e.Value));
				Assert.Contains("tap|old", p.Game.Server.Events.Select(e => e.Value));
				Assert.False(PreviewLabs.PlayerPrefs.HasKey("unsent_10122026"));
				Assert.Equal("", PreviewLabs.PlayerPrefs.GetString("unsent_out"));
			}
		}

		[Fact]
		public void RemissionStarsAreAddedOnceOnEnteringTheVillage()
		{
			using (var p = new Play(server: true))
			{
				int stars = p.Save.m_stars;
				// A remission of 3 stars for this device's identifier.
				p.Game.Server.AddRemission(SystemInfo.deviceUniqueIdentifier, 3);
				p.ToVillage();
				Assert.Equal(stars + 3, p.Save.m_stars);
				// Escape and a wait leave the village, so entering again checks that the 3 stars
				// are not added a second time.
				p.Run("key Escape", "wait 2");
				p.ToVillage();
				Assert.Equal(stars + 3, p.Save.m_stars);
			}
		}

		[Fact]
		public void PromoPictureIsShownOverTheVillageAndItsTapOpensItsLink()
		{
			using (var p = new Play(server: true))
			{
				p.Tap("Play");
				p.Wait(8);
				string root = "http://localhost:" + p.Game.Server.Port;
				// The promo picture is drawn as a texture named after its url, which Tap matches.
				// Tapping it opens the link url and hides the picture.
				p.Tap(root + GameServerStandIn.GameServer.AdImagePath);
				Assert.Equal(new[] { root + GameServerStandIn.GameServer.AdLinkPath }, Engine.OpenedUrls);
				Assert.False(p.Shows(root + GameServerStandIn.GameServer.AdImagePath));
			}
		}

		[Fact]
		public void PageHooksSetTheUrlAndTokenAndAreRecorded()
		{
			using (var p = new Play(server: true))
			{
				// Initialize takes the url and the token joined by "|". UnityReadyToBrowser must
				// make the last external call, with nothing after the name but a space.
				p.Run("page Initialize \"" + p.Game.Server.Url + "|tok\"", "page UnityReadyToBrowser");
				Assert.Equal(p.Game.Server.Url, MFAPI.GetInstance().url);
				Assert.Equal("tok", MFAPI.GetInstance().accessToken);
				Assert.Contains("LogOnBrowser url: " + p.Game.Server.Url, Engine.ExternalCalls);
				Assert.Equal("OnUnityReady ", Engine.ExternalCalls.Last());
			}
		}
	}
}
