// Stands in for the game's server: answers the JSON messages that MFAPI posts (form field "json",
// envelope {"_t":"mfmessage","body":{"_t":message,...}}) and that Metrics sends (postEvent, getAd)
// at one POST path, from accounts, saves, remissions, levels and events kept in memory. Replies are
// {"_t":"mfmessage","body":{"_t":message+"Res",...}}; errors carry body.errcode and body.errmsg.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace GameServerStandIn
{
	public class PostedEvent
	{
		public string Uuid, Value, SendTime;
	}

	public class GameServer
	{
		public const string DefaultPath = "/santaapi/api/json/v2";
		public const string AdImagePath = "/ad/blank.png";
		public const string AdLinkPath = "/ad/link";

		class Save { public string Id, File, Level, Xp; public long Date; }
		class Account { public string Id, Email, Password; public List<Save> Saves = new List<Save>(); }

		readonly HttpListener listener = new HttpListener();
		readonly object gate = new object();
		readonly string path;
		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, int> remissions = new Dictionary<string, int>();
		readonly Dictionary<string, string> levels = new Dictionary<string, string>();
		readonly List<PostedEvent> events = new List<PostedEvent>();
		readonly List<string> recoveryMails = new List<string>();
		readonly byte[] adImage = BlankPng(400, 300);
		int lastId;

		static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>Port 0 picks a free port. path is the message path, DefaultPath for the game's.</summary>
		public GameServer(int port, string path)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			this.path = path;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Prefixes.Add("http://localhost:" + port + "/");
		}

		public int Port { get; private set; }
		public string Url { get { return "http://127.0.0.1:" + Port + path; } }

		public void Start()
		{
			listener.Start();
			Task.Run(Serve);
		}

		public void Stop()
		{
			listener.Close();
		}

		/// <summary>Stars waiting for a device, paid once by its next getRemission.</summary>
		public void AddRemission(string deviceId, int stars)
		{
			lock (gate)
			{
				int held;
				remissions.TryGetValue(deviceId, out held);
				remissions[deviceId] = held + stars;
			}
		}

		public List<PostedEvent> Events { get { lock (gate) return new List<PostedEvent>(events); } }

		/// <summary>The addresses password recovery mails were sent to.</summary>
		public List<string> RecoveryMails { get { lock (gate) return new List<string>(recoveryMails); } }

		/// <summary>The last level sendLevel reported for a device, or null.</summary>
		public string LevelOf(string deviceId)
		{
			lock (gate) { string level; return levels.TryGetValue(deviceId, out level) ? level : null; }
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				try { Handle(ctx); }
				catch (Exception e) { Reply(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); }
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			HttpListenerRequest req = ctx.Request;
			string root = "http://" + req.Url.Authority;
			if (req.HttpMethod == "GET" && req.Url.AbsolutePath == AdImagePath)
			{
				Reply(ctx, 200, "image/png", adImage);
				return;
			}
			if (req.HttpMethod != "POST" || req.Url.AbsolutePath != path)
			{
				Reply(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
				return;
			}
			string form;
			using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8)) form = reader.ReadToEnd();
			Dictionary<string, object> body;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(HttpUtility.ParseQueryString(form)["json"] ?? ""))
				{
					JsonElement msg = doc.RootElement.GetProperty("body");
					string t = Str(msg, "_t");
					lock (gate) body = Dispatch(t, msg, root);
					body["_t"] = t + "Res";
				}
			}
			catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
			{
				body = Error(91, "Unreadable message.");
			}
			Dictionary<string, object> envelope = new Dictionary<string, object> { { "_t", "mfmessage" }, { "body", body } };
			Reply(ctx, 200, "application/json; charset=utf-8", JsonSerializer.SerializeToUtf8Bytes(envelope, JsonOptions));
		}

		Dictionary<string, object> Dispatch(string t, JsonElement msg, string root)
		{
			string email = Str(msg, "email");
			Account account = null;
			if (email != null) accounts.TryGetValue(email, out account);
			Dictionary<string, object> r = new Dictionary<string, object>();
			switch (t)
			{
			case "registerUser":
				string password = Str(msg, "password");
				if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return Error(5, "Email and password are required.");
				if (account != null) return Error(1, "This email is already registered.");
				account = new Account { Id = NewId(), Email = email, Password = password };
				accounts[email] = account;
				r["user"] = UserOf(account, false);
				return r;
			case "loginUser":
				if (account == null || account.Password != Str(msg, "password")) return Error(2, "Wrong email or password.");
				r["user"] = UserOf(account, true);
				return r;
			case "saveGame":
				if (account == null) return Error(3, "Unknown email.");
				Save save = new Save { Id = NewId(), File = Str(msg, "file"), Level = Str(msg, "level"), Xp = Str(msg, "xp"), Date = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
				account.Saves.Add(save);
				r["game"] = GameOf(save, false);
				return r;
			case "getSaveGames":
				if (account == null) return Error(3, "Unknown email.");
				List<object> games = new List<object>();
				foreach (Save s in account.Saves) games.Add(GameOf(s, false));
				r["games"] = games;
				return r;
			case "getSaveGame":
				Save found = account == null ? null : account.Saves.Find(s => s.Id == Str(msg, "idSaveGame"));
				if (found == null) return Error(4, "Save game not found.");
				r["game"] = GameOf(found, true);
				return r;
			case "sendPasswordRecoveryEmail":
				if (account == null) return Error(3, "Unknown email.");
				recoveryMails.Add(account.Email);
				r["email"] = account.Email;
				return r;
			case "getRemission":
				string uid = Str(msg, "uid") ?? "";
				int stars;
				remissions.TryGetValue(uid, out stars);
				remissions.Remove(uid);
				r["stars"] = stars;
				return r;
			case "sendLevel":
				levels[Str(msg, "uid") ?? ""] = Str(msg, "level");
				r["uid"] = Str(msg, "uid");
				r["level"] = Str(msg, "level");
				return r;
			case "getAd":
				r["mediaUrl"] = root + AdImagePath;
				r["linkUrl"] = root + AdLinkPath;
				return r;
			case "postEvent":
				JsonElement ev = msg.GetProperty("event");
				events.Add(new PostedEvent { Uuid = Str(ev, "uuid"), Value = Str(ev, "value"), SendTime = Str(ev, "sendtime") });
				return r;
			default:
				return Error(90, "Unknown message: " + t);
			}
		}

		Dictionary<string, object> UserOf(Account a, bool withGame)
		{
			Dictionary<string, object> user = new Dictionary<string, object> { { "_id", Oid(a.Id) }, { "email", a.Email } };
			if (withGame) user["game"] = a.Saves.Count == 0 ? null : GameOf(a.Saves[a.Saves.Count - 1], true);
			return user;
		}

		static Dictionary<string, object> GameOf(Save s, bool withFile)
		{
			Dictionary<string, object> game = new Dictionary<string, object> { { "_id", Oid(s.Id) }, { "date", s.Date }, { "level", s.Level }, { "xp", s.Xp } };
			if (withFile) game["file"] = s.File;
			return game;
		}

		static Dictionary<string, object> Oid(string id) { return new Dictionary<string, object> { { "$oid", id } }; }

		static Dictionary<string, object> Error(int code, string text)
		{
			return new Dictionary<string, object> { { "errcode", code }, { "errmsg", text } };
		}

		string NewId() { return (++lastId).ToString("x24"); }

		// A string property as sent; a number or other value as its JSON text; null when absent.
		static string Str(JsonElement e, string name)
		{
			JsonElement v;
			if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out v) || v.ValueKind == JsonValueKind.Null) return null;
			return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
		}

		static void Reply(HttpListenerContext ctx, int status, string type, byte[] data)
		{
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = type;
			ctx.Response.ContentLength64 = data.Length;
			ctx.Response.OutputStream.Write(data, 0, data.Length);
			ctx.Response.Close();
		}

		// A plain white PNG of the given size, the placeholder ad picture.
		static byte[] BlankPng(int width, int height)
		{
			byte[] rows = new byte[(width * 3 + 1) * height];
			for (int i = 0; i < rows.Length; i++) rows[i] = (byte)(i % (width * 3 + 1) == 0 ? 0 : 255);
			MemoryStream idat = new MemoryStream();
			using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Optimal, true)) z.Write(rows, 0, rows.Length);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, (uint)width);
			BigEndian(header, 4, (uint)height);
			header[8] = 8; // bit depth; colour type 2 (RGB), no interlace
			header[9] = 2;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", idat.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(MemoryStream png, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			BigEndian(chunk, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			Array.Copy(data, 0, chunk, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; i++)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BigEndian(chunk, data.Length + 8, ~crc);
			png.Write(chunk, 0, chunk.Length);
		}

		static void BigEndian(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}
	}
}
