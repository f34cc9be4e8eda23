// Stand-in game server state: one user, its monsters, deck, quest progress, friends and mail, plus master data, from gamedata.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed class GameState
	{
		public readonly object Lock = new object();

		public JsonObject Root;
		public JsonObject Master;
		public JsonObject User;
		public JsonObject Account;

		// Session of the one logged-in user; empty until Login.
		public string SessionId = string.Empty;
		public string SessionId2 = string.Empty;
		public string SessionKey = string.Empty;

		public static GameState Load(string path)
		{
			var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
			JsonObject root = JsonNode.Parse(File.ReadAllText(path), null, options).AsObject();
			var s = new GameState();
			s.Root = root;
			s.Master = root["master"].AsObject();
			s.User = root["user"].AsObject();
			s.Account = root["account"].AsObject();
			s.CurrentEvent = Str(root["events"], "current");
			s.SeedEvents(DateTime.UtcNow);
			return s;
		}

		public string DownloadVersion
		{
			get { return Str(Root, "downloadVersion", "1"); }
		}

		public string MasterVersion
		{
			get { return Str(Master, "version", "1"); }
		}

		public JsonArray Arr(JsonObject o, string key)
		{
			JsonNode n = o[key];
			if (n == null)
			{
				n = new JsonArray();
				o[key] = n;
			}
			return n.AsArray();
		}

		public JsonArray Monsters { get { return Arr(Root, "monsters"); } }
		public JsonArray Friends { get { return Arr(Root, "friends"); } }
		public JsonArray Mails { get { return Arr(Root, "mails"); } }
		public JsonObject Achievements { get { if (Root["achievements"] == null) Root["achievements"] = new JsonObject(); return Root["achievements"].AsObject(); } }
		public JsonArray QuestPlay { get { return Arr(Root, "questPlay"); } }
		public JsonArray Library { get { return Arr(Root, "library"); } }
		public JsonArray Decks { get { return Arr(Root, "decks"); } }

		// The event GetEventInfo names: "raid", "pvp" or none.
		public string CurrentEvent = string.Empty;

		public JsonObject Event(string kind)
		{
			JsonObject events = Root["events"] as JsonObject;
			return events == null ? null : events[kind] as JsonObject;
		}

		public long NextId(string key)
		{
			long v = Long(Root, key, 1000);
			Root[key] = v + 1;
			return v;
		}

		// ---- small readers ----

		public static string Str(JsonNode o, string key, string def = "")
		{
			JsonNode n = o == null ? null : o[key];
			if (n == null)
			{
				return def;
			}
			if (n is JsonValue v)
			{
				if (v.TryGetValue(out string s))
				{
					return s;
				}
				return v.ToJsonString();
			}
			return n.ToJsonString();
		}

		public static long Long(JsonNode o, string key, long def = 0)
		{
			JsonNode n = o == null ? null : o[key];
			if (n is JsonValue v)
			{
				if (v.TryGetValue(out long l))
				{
					return l;
				}
				// A value the stand-in stored as an int reads only as an int.
				if (v.TryGetValue(out int i))
				{
					return i;
				}
				if (v.TryGetValue(out double d))
				{
					return (long)d;
				}
				if (v.TryGetValue(out string s) && long.TryParse(s, out l))
				{
					return l;
				}
				if (v.TryGetValue(out bool b))
				{
					return b ? 1 : 0;
				}
			}
			return def;
		}

		public static double Dbl(JsonNode o, string key, double def = 0)
		{
			JsonNode n = o == null ? null : o[key];
			if (n is JsonValue v)
			{
				if (v.TryGetValue(out double d))
				{
					return d;
				}
				if (v.TryGetValue(out long l))
				{
					return l;
				}
				if (v.TryGetValue(out int i))
				{
					return i;
				}
			}
			return def;
		}

		public static JsonNode Clone(JsonNode n)
		{
			return n == null ? null : n.DeepClone();
		}

		/// <summary>
		/// A date in the client's server-date form (date text, timezone, timezone_type).
		/// </summary>
		public static JsonObject Date(DateTime utc)
		{
			return new JsonObject
			{
				["date"] = utc.ToString("yyyy-MM-dd HH:mm:ss"),
				["timezone"] = "UTC",
				["timezone_type"] = 3,
			};
		}

		public static JsonObject Now()
		{
			return Date(DateTime.UtcNow);
		}

		public static string DateText(DateTime utc)
		{
			return utc.ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// A date kept as "yyyy-MM-dd HH:mm:ss" (UTC); DateTime.MinValue when missing.
		/// </summary>
		public static DateTime Time(JsonNode o, string key)
		{
			DateTime t;
			if (DateTime.TryParseExact(Str(o, key), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out t))
			{
				return t;
			}
			return DateTime.MinValue;
		}

		/// <summary>
		/// The events' hour offsets ("startHours" ...) become dates around the server's start ("startDate" ...).
		/// </summary>
		private void SeedEvents(DateTime now)
		{
			now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
			string[] keys = { "start", "endBattle", "matchingEnd", "end" };
			foreach (string kind in new string[] { "raid", "pvp" })
			{
				JsonObject ev = Event(kind);
				if (ev == null)
				{
					continue;
				}
				foreach (string k in keys)
				{
					if (ev[k + "Hours"] != null)
					{
						ev[k + "Date"] = DateText(now.AddHours(Dbl(ev, k + "Hours")));
					}
				}
				JsonObject user = ev["user"] as JsonObject;
				if (user == null)
				{
					user = new JsonObject();
					ev["user"] = user;
				}
				if (ev["maxEventStamina"] != null)
				{
					user["lastUpdateEventStaminaDate"] = DateText(now);
				}
				foreach (JsonNode b in ev["bosses"] as JsonArray ?? new JsonArray())
				{
					DateTime found = now.AddHours(Dbl(b, "startHours"));
					b["startDate"] = DateText(found);
					b["limitDate"] = DateText(found.AddHours(Dbl(b, "limitHours", 24)));
					// The one who found a boss is always among its participants.
					string discoverer = Str(b, "discoverer");
					bool listed = false;
					foreach (JsonNode p in Arr(b.AsObject(), "participants"))
					{
						listed |= Str(p, "gameuserId") == discoverer;
					}
					if (!listed && discoverer.Length != 0)
					{
						Arr(b.AsObject(), "participants").Add(new JsonObject { ["gameuserId"] = discoverer, ["battleCount"] = 0, ["totalDamage"] = 0, ["createDate"] = DateText(found) });
					}
				}
			}
			// The early-clear bonuses run from "startHours" to "endHours" as well.
			foreach (JsonNode e in Arr(Root, "earlyClearBonus"))
			{
				e["startDate"] = DateText(now.AddHours(Dbl(e, "startHours")));
				e["endDate"] = DateText(now.AddHours(Dbl(e, "endHours")));
			}
		}

		// ---- master look-ups ----

		public JsonObject MasterMonster(long monsterId)
		{
			foreach (JsonNode m in Arr(Master, "monsters"))
			{
				if (Long(m, "monsterId") == monsterId)
				{
					return m.AsObject();
				}
			}
			return null;
		}

		public JsonObject UserMonster(long id)
		{
			foreach (JsonNode m in Monsters)
			{
				if (Long(m, "id") == id)
				{
					return m.AsObject();
				}
			}
			return null;
		}

		public JsonObject Friend(string gameuserId)
		{
			foreach (JsonNode f in Friends)
			{
				if (Str(f, "gameuserId") == gameuserId)
				{
					return f.AsObject();
				}
			}
			return null;
		}

		/// <summary>
		/// Parameter value from base to max over the level range, as MonsterData.Info.calcParam does.
		/// </summary>
		public static long CalcParam(JsonObject mst, int level, string baseKey, string maxKey, string growthKey, int arousal, string arousalKey)
		{
			double[] growthRate = { 0.0, 0.8, 1.0, 1.3 };
			long baseValue = Long(mst, baseKey);
			long maxValue = Long(mst, maxKey);
			int growthType = (int)Long(mst, growthKey, 1);
			if (growthType < 0 || growthType >= growthRate.Length)
			{
				growthType = 1;
			}
			int limit = (int)Long(mst, "limitLv", 1) - 1;
			long value = baseValue;
			if (limit > 0)
			{
				double rate = Math.Pow((double)(level - 1) / limit, growthRate[growthType]);
				value += (long)Math.Ceiling((maxValue - baseValue) * rate);
			}
			if (arousal > 0)
			{
				value += arousal * Long(mst, arousalKey);
			}
			return value;
		}

		/// <summary>
		/// The user's monster in the client's UserMonsterData.Info form, with master data and parameters.
		/// </summary>
		public JsonObject MonsterInfo(JsonObject m)
		{
			JsonObject mst = MasterMonster(Long(m, "monsterId"));
			int level = (int)Long(m, "level", 1);
			int arousal = (int)Long(m, "arousal");
			var o = new JsonObject
			{
				["id"] = Long(m, "id"),
				["uid"] = Str(User, "gameuserId"),
				["monsterId"] = Long(m, "monsterId"),
				["level"] = level,
				["exp"] = Long(m, "exp"),
				["skillIdLeader"] = Long(m, "skillIdLeader", mst == null ? 0 : Long(mst, "skillIdLeader")),
				["skillIdUse"] = Long(m, "skillIdUse", -1),
				["skillLvUse"] = Long(m, "skillLvUse", 1),
				["skillExpUse"] = Long(m, "skillExpUse"),
				["hpPlus"] = Long(m, "hpPlus"),
				["atkPlus"] = Long(m, "atkPlus"),
				["defPlus"] = Long(m, "defPlus"),
				["arousal"] = arousal,
				["favorite"] = Long(m, "favorite") != 0,
				["createDate"] = m["createDate"] == null ? Now() : Clone(m["createDate"]),
			};
			if (mst != null)
			{
				o["mstData"] = Clone(mst);
				o["attack"] = CalcParam(mst, level, "atkBase", "atkMax", "growthTypeAtk", arousal, "atkArousal") + Long(m, "atkPlus");
				o["defense"] = CalcParam(mst, level, "defBase", "defMax", "growthTypeDef", arousal, "defArousal") + Long(m, "defPlus");
				o["hp"] = CalcParam(mst, level, "hpBase", "hpMax", "growthTypeHp", arousal, "hpArousal") + Long(m, "hpPlus");
			}
			return o;
		}

		/// <summary>
		/// A monster in the friend/helper form (FriendData.MonsterInfo).
		/// </summary>
		public JsonObject FriendMonsterInfo(long monsterId, int level)
		{
			JsonObject mst = MasterMonster(monsterId);
			var o = new JsonObject
			{
				["monsterId"] = monsterId,
				["level"] = level,
				["exp"] = 0,
				["skillIdLeader"] = mst == null ? 0 : Long(mst, "skillIdLeader"),
				["skillIdUse"] = -1,
				["skillLvUse"] = 1,
				["arousal"] = 0,
			};
			if (mst != null)
			{
				o["mstData"] = Clone(mst);
				o["attack"] = CalcParam(mst, level, "atkBase", "atkMax", "growthTypeAtk", 0, "atkArousal");
				o["defense"] = CalcParam(mst, level, "defBase", "defMax", "growthTypeDef", 0, "defArousal");
				o["hp"] = CalcParam(mst, level, "hpBase", "hpMax", "growthTypeHp", 0, "hpArousal");
			}
			return o;
		}

		/// <summary>
		/// Adds a monster to the user's box and to the library; returns the stored entry.
		/// </summary>
		public JsonObject AddMonster(long monsterId, int level, int skillIdUse = -1, int skillLvUse = 1)
		{
			JsonObject mst = MasterMonster(monsterId);
			var m = new JsonObject
			{
				["id"] = NextId("nextMonsterId"),
				["monsterId"] = monsterId,
				["level"] = level,
				["exp"] = 0,
				["skillIdLeader"] = mst == null ? 0 : Long(mst, "skillIdLeader"),
				["skillIdUse"] = skillIdUse,
				["skillLvUse"] = skillLvUse,
				["skillExpUse"] = 0,
				["arousal"] = 0,
				["favorite"] = 0,
				["createDate"] = Now(),
			};
			Monsters.Add(m);
			AddLibrary(monsterId);
			return m;
		}

		public void AddLibrary(long monsterId)
		{
			foreach (JsonNode n in Library)
			{
				if (Long(n, "monsterId") == monsterId)
				{
					return;
				}
			}
			Library.Add(new JsonObject { ["id"] = Library.Count + 1, ["monsterId"] = monsterId, ["createDate"] = Now() });
		}

		/// <summary>
		/// Current deck as eight owned-monster ids (0 for an empty slot).
		/// </summary>
		public long[] Deck(int deckNo)
		{
			long[] deck = new long[8];
			JsonArray decks = Decks;
			if (deckNo >= 0 && deckNo < decks.Count)
			{
				JsonArray d = decks[deckNo].AsArray();
				for (int i = 0; i < 8 && i < d.Count; i++)
				{
					deck[i] = d[i].GetValue<long>();
				}
			}
			return deck;
		}

		/// <summary>
		/// Stamina recovered by the time passed since the last update, written back into the user.
		/// </summary>
		public void UpdateStamina()
		{
			long now = Long(User, "nowStamina");
			long max = Long(User, "maxStamina", 20);
			long heal = Long(User, "healSecPerStamina", 300);
			DateTime last;
			if (!DateTime.TryParse(Str(User, "lastUpdateStaminaDate"), out last))
			{
				last = DateTime.UtcNow;
			}
			if (now >= max || heal <= 0)
			{
				User["lastUpdateStaminaDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
				return;
			}
			long passed = (long)(DateTime.UtcNow - last).TotalSeconds;
			long gain = passed / heal;
			if (gain > 0)
			{
				now = Math.Min(max, now + gain);
				last = now >= max ? DateTime.UtcNow : last.AddSeconds(gain * heal);
				User["nowStamina"] = now;
			}
			User["lastUpdateStaminaDate"] = last.ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// Adds exp to the user and raises its level by the user level table; returns true on a level-up.
		/// </summary>
		public bool AddUserExp(long exp)
		{
			long total = Long(User, "exp") + exp;
			User["exp"] = total;
			long level = Long(User, "level", 1);
			long newLevel = level;
			foreach (JsonNode row in Arr(Master, "userLevel"))
			{
				if (Long(row, "total") <= total && Long(row, "level") > newLevel)
				{
					newLevel = Long(row, "level");
				}
			}
			if (newLevel != level)
			{
				User["level"] = newLevel;
				return true;
			}
			return false;
		}
	}
}
