using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Game.Tests
{
	/// <summary>The game started through the host's own scenes, in a fresh save folder, played by the host's commands.</summary>
	public sealed class Play : IDisposable
	{
		public readonly Host.Game Game;
		public readonly string Dir;

		public Play(bool server = false, string dir = null)
		{
			UnityEngine.Random.InitState(1);
			Dir = dir ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
			Game = new Host.Game(Dir, server ? 0 : -1);
		}

		public GameScript GS { get { return UnityEngine.Object.FindObjectOfType<GameScript>(); } }
		public SaveData Save { get { return GS.m_SaveData; } }
		public VillageScript Village { get { return UnityEngine.Object.FindObjectOfType<VillageScript>(); } }

		public void Run(params string[] commands)
		{
			foreach (var c in commands)
				Game.Command(c);
		}

		public void Wait(float seconds)
		{
			Engine.Run(seconds);
		}

		public void Tap(string text)
		{
			Assert.True(Game.Tap(text), "\"" + text + "\" is not on the screen:\n" + Game.Screen());
		}

		public bool Shows(string text)
		{
			return GUI.LastFrame.Any(g => g.Text == text || g.Texture == text);
		}

		/// <summary>Play from the main menu to the village, past the splash, the story page and the promo picture.</summary>
		public void ToVillage()
		{
			Tap("Play");
			Wait(8);
			if (UnityEngine.Object.FindObjectOfType<GarraRo>() != null)
				Tap("BackButton");
			Wait(1);
			Assert.NotNull(Village);
		}

		public void Dispose()
		{
			Game.Stop();
			Engine.Reset();
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}
}
