// Stand-in game server: the raid and PvP events (lists, battles, rankings, event stamina), Wi-Fi PvP records and co-op stamina return.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed partial class Api
	{
		private string MyId
		{
			get { return GameState.Str(_state.User, "gameuserId"); }
		}

		private static bool Within(JsonObject ev, string startKey, string endKey)
		{
			DateTime now = DateTime.UtcNow;
			return ev != null && GameState.Time(ev, startKey) <= now && now < GameState.Time(ev, endKey);
		}

		// ---- users seen in events ----

		/// <summary>
		/// The user or another known user (friend or not): nickname, level, avatar, power and leader.
		/// </summary>
		private JsonObject Someone(string gameuserId)
		{
			if (gameuserId == MyId)
			{
				return _state.User;
			}
			return _state.Friend(gameuserId) ?? KnownUser(gameuserId, null);
		}

		/// <summary>
		/// A leader in the client's UserMonsterData.Info form: the user's first deck monster, or another user's leader.
		/// </summary>
		private JsonObject LeaderOf(string gameuserId)
		{
			if (gameuserId == MyId)
			{
				long[] deck = _state.Deck((int)GameState.Long(_state.User, "deckNo", 1) - 1);
				JsonObject m = deck[0] == 0 ? null : _state.UserMonster(deck[0]);
				return m == null ? null : _state.MonsterInfo(m);
			}
			JsonObject u = Someone(gameuserId);
			if (u == null)
			{
				return null;
			}
			JsonObject leader = HelperLeader(u);
			leader["uid"] = gameuserId;
			return leader;
		}

		private List<string> RankedIds(bool friendsOnly)
		{
			var ids = new List<string> { MyId };
			if (friendsOnly)
			{
				foreach (JsonNode f in _state.Friends)
				{
					if (GameState.Long(f, "status", 1) == 1)
					{
						ids.Add(GameState.Str(f, "gameuserId"));
					}
				}
			}
			else
			{
				foreach (JsonNode u in _state.Arr(_state.Root, "users"))
				{
					string id = GameState.Str(u, "gameuserId");
					if (!ids.Contains(id))
					{
						ids.Add(id);
					}
				}
			}
			return ids;
		}

		/// <summary>
		/// A RankingList: the users by points, highest first; equal points share a rank.
		/// </summary>
		private JsonObject RankingList(List<string> ids, Func<string, long> points)
		{
			ids.Sort((a, b) => points(b).CompareTo(points(a)));
			var list = new JsonArray();
			long prevPoint = -1;
			long abovePoint = 0;
			int rank = 0;
			for (int i = 0; i < ids.Count; i++)
			{
				long point = points(ids[i]);
				if (point != prevPoint)
				{
					abovePoint = prevPoint;
					rank = i + 1;
					prevPoint = point;
				}
				JsonObject u = Someone(ids[i]);
				list.Add(new JsonObject
				{
					["gameuserId"] = ids[i],
					["rank"] = rank,
					["point"] = point,
					["nickname"] = GameState.Str(u, "nickname"),
					["level"] = GameState.Long(u, "level", 1),
					["avatarId"] = GameState.Long(u, "avatarId"),
					["viewUserUid"] = GameState.Str(u, "viewUserUid"),
					["updateDate"] = GameState.Now(),
					["leader"] = LeaderOf(ids[i]),
					["toBorderPoint"] = rank == 1 ? 0 : abovePoint - point,
					["totalPower"] = GameState.Long(u, "totalPower"),
					["spaceHeight"] = 0,
					["lastLoginDate"] = GameState.Now(),
				});
			}
			return new JsonObject { ["userRankingNum"] = list.Count, ["userRankingList"] = list, ["rankAggregateDate"] = GameState.Now() };
		}

		private static int RankOf(List<string> ids, Func<string, long> points, string id)
		{
			int rank = 1;
			foreach (string other in ids)
			{
				if (points(other) > points(id)) rank++;
			}
			return rank;
		}

		/// <summary>
		/// Score rewards (RewardInfo) as the result screens count them: those not reached before, the ones
		/// reached now marked granted, up to the next one still ahead.
		/// </summary>
		private JsonArray ScoreRewards(JsonObject ev, long before, long after)
		{
			var list = new JsonArray();
			foreach (JsonNode rw in _state.Arr(ev, "scoreRewards"))
			{
				long need = GameState.Long(rw, "needPoint");
				if (need <= before)
				{
					continue;
				}
				JsonObject o = rw.DeepClone().AsObject();
				o["granted"] = need <= after ? 1 : 0;
				list.Add(o);
				if (need > after)
				{
					break;
				}
			}
			return list;
		}

		/// <summary>
		/// The next reward the points have not reached, or null.
		/// </summary>
		private JsonObject NextReward(JsonObject ev, long points)
		{
			foreach (JsonNode rw in _state.Arr(ev, "scoreRewards"))
			{
				if (points < GameState.Long(rw, "needPoint"))
				{
					JsonObject o = rw.DeepClone().AsObject();
					o["granted"] = 0;
					return o;
				}
			}
			return null;
		}

		/// <summary>
		/// Rewards whose needPoint lies in (before, after] go to the user (type 1 paid, 2 free points, 3 money).
		/// </summary>
		private void GrantRewards(JsonObject ev, long before, long after)
		{
			foreach (JsonNode rw in _state.Arr(ev, "scoreRewards"))
			{
				long need = GameState.Long(rw, "needPoint");
				if (before < need && need <= after)
				{
					long type = GameState.Long(rw, "rewardType");
					string field = type == 1 ? "paidPoint" : type == 2 ? "freePoint" : type == 3 ? "money" : null;
					if (field != null)
					{
						_state.User[field] = GameState.Long(_state.User, field) + GameState.Long(rw, "amount");
					}
				}
			}
		}

		// ---- raid ----

		private JsonObject RaidUser
		{
			get { return _state.Event("raid")["user"].AsObject(); }
		}

		private long RaidPoint(string gameuserId)
		{
			JsonObject ev = _state.Event("raid");
			if (gameuserId == MyId)
			{
				return GameState.Long(RaidUser, "point");
			}
			return GameState.Long(ev["points"], gameuserId);
		}

		/// <summary>
		/// Event stamina recovered by the time passed, written back (the same count as RaidEventList.CalcRemainingGutsToRecovery).
		/// </summary>
		private long EventStamina(JsonObject ev)
		{
			JsonObject u = ev["user"].AsObject();
			long now = GameState.Long(u, "eventStamina");
			long max = GameState.Long(ev, "maxEventStamina", 10);
			long heal = Math.Max(1, GameState.Long(ev, "staminaRecoverTime", 300));
			DateTime last = GameState.Time(u, "lastUpdateEventStaminaDate");
			if (now >= max || last == DateTime.MinValue)
			{
				u["lastUpdateEventStaminaDate"] = GameState.DateText(DateTime.UtcNow);
				return now;
			}
			long gain = (long)(DateTime.UtcNow - last).TotalSeconds / heal;
			if (gain > 0)
			{
				now = Math.Min(max, now + gain);
				last = now >= max ? DateTime.UtcNow : last.AddSeconds(gain * heal);
				u["eventStamina"] = now;
				u["lastUpdateEventStaminaDate"] = GameState.DateText(last);
			}
			return now;
		}

		private JsonObject RaidBoss(ulong realId)
		{
			foreach (JsonNode b in _state.Arr(_state.Event("raid"), "bosses"))
			{
				if ((ulong)GameState.Long(b, "raidBossRealId") == realId)
				{
					return b.AsObject();
				}
			}
			return null;
		}

		private static ulong ULong(Request r, string key)
		{
			ulong v;
			return ulong.TryParse(r[key], out v) ? v : 0;
		}

		private JsonObject Participant(JsonObject boss, string gameuserId, bool add)
		{
			JsonArray list = _state.Arr(boss, "participants");
			foreach (JsonNode p in list)
			{
				if (GameState.Str(p, "gameuserId") == gameuserId)
				{
					return p.AsObject();
				}
			}
			if (!add)
			{
				return null;
			}
			var n = new JsonObject { ["gameuserId"] = gameuserId, ["battleCount"] = 0, ["totalDamage"] = 0, ["createDate"] = GameState.DateText(DateTime.UtcNow) };
			list.Add(n);
			return n;
		}

		/// <summary>
		/// ParticipantFlags of one user on a boss: discoverer 1, MVP (most damage) 2, finisher 4.
		/// </summary>
		private static long ParticipantFlag(JsonObject boss, string gameuserId)
		{
			long flag = 0;
			if (GameState.Str(boss, "discoverer") == gameuserId) flag |= 1;
			long mine = -1;
			long best = 0;
			foreach (JsonNode p in boss["participants"] as JsonArray ?? new JsonArray())
			{
				long dmg = GameState.Long(p, "totalDamage");
				if (GameState.Str(p, "gameuserId") == gameuserId) mine = dmg;
				best = Math.Max(best, dmg);
			}
			if (mine > 0 && mine == best) flag |= 2;
			if (GameState.Str(boss, "finisher") == gameuserId) flag |= 4;
			return flag;
		}

		private string BossName(JsonObject boss)
		{
			JsonObject texts = _state.Master["texts"] as JsonObject;
			return GameState.Str(texts == null ? null : texts["700"], GameState.Str(boss, "bossNameId"));
		}

		/// <summary>
		/// A boss in the client's RaidBossInfo form, seen by the user.
		/// </summary>
		private JsonObject RaidBossInfo(JsonObject boss)
		{
			JsonObject me = Participant(boss, MyId, false);
			JsonObject finder = Someone(GameState.Str(boss, "discoverer"));
			return new JsonObject
			{
				["raidBossRealId"] = GameState.Long(boss, "raidBossRealId"),
				["bossNameId"] = GameState.Long(boss, "bossNameId"),
				["bossName"] = BossName(boss),
				["monsterId"] = GameState.Long(boss, "monsterId"),
				["maxHp"] = GameState.Long(boss, "maxHp"),
				["restHp"] = GameState.Long(boss, "restHp"),
				["level"] = GameState.Long(boss, "level", 1),
				["useStamina"] = GameState.Long(boss, "useStamina", 1),
				["battleCount"] = GameState.Long(me, "battleCount"),
				["flag"] = ParticipantFlag(boss, MyId),
				["userName"] = GameState.Str(boss, "discoverer") == MyId ? string.Empty : GameState.Str(finder, "nickname"),
				["limitDate"] = GameState.Date(GameState.Time(boss, "limitDate")),
				["startDate"] = GameState.Date(GameState.Time(boss, "startDate")),
				["escapeTime"] = GameState.Long(boss, "escapeTime"),
				["rewardInfo"] = null,
				// whether the user has fought the boss (a discoverer joins it unfought)
				["participateFlag"] = GameState.Long(me, "battleCount") > 0,
			};
		}

		private JsonArray RaidBossList(Func<JsonObject, bool> pick)
		{
			var list = new JsonArray();
			foreach (JsonNode b in _state.Arr(_state.Event("raid"), "bosses"))
			{
				if (pick(b.AsObject()))
				{
					list.Add(RaidBossInfo(b.AsObject()));
				}
			}
			return list;
		}

		private static bool BossAlive(JsonObject boss)
		{
			return GameState.Long(boss, "restHp") > 0 && DateTime.UtcNow < GameState.Time(boss, "limitDate");
		}

		private JsonObject RaidEventList()
		{
			JsonObject ev = _state.Event("raid");
			long stamina = EventStamina(ev);
			JsonArray bosses = RaidBossList(b => true);
			int fresh = 0;
			foreach (JsonNode b in bosses)
			{
				if (GameState.Long(b, "battleCount") == 0) fresh++;
			}
			long point = GameState.Long(RaidUser, "point");
			return new JsonObject
			{
				["raidId"] = GameState.Str(ev, "eventId"),
				["endBattleDate"] = GameState.Date(GameState.Time(ev, "endBattleDate")),
				["raidBossNum"] = bosses.Count,
				["raidBossList"] = bosses,
				["eventStamina"] = stamina,
				["maxEventStamina"] = GameState.Long(ev, "maxEventStamina", 10),
				["lastUpdateEventStaminaDate"] = GameState.Date(GameState.Time(RaidUser, "lastUpdateEventStaminaDate")),
				["staminaRecoverTime"] = GameState.Long(ev, "staminaRecoverTime", 300),
				["exParam"] = GameState.Str(ev, "exParam"),
				["raidComboValue"] = 0,
				["raidComboDate"] = null,
				["raidComboAddValue"] = 0,
				["subdueCount"] = GameState.Long(RaidUser, "subdueCount"),
				["subduePoint"] = point,
				["ranking"] = RankOf(RankedIds(false), RaidPoint, MyId),
				["monsterId"] = GameState.Long(ev, "monsterId", 1),
				["pictureInfo"] = string.Empty,
				["bannerTop"] = string.Empty,
				["bannerHistory"] = string.Empty,
				["bannerDetail"] = string.Empty,
				["bannerEventPage"] = string.Empty,
				["bannerRankingAll"] = string.Empty,
				["bannerRankingFriend"] = string.Empty,
				["eventCount"] = bosses.Count,
				["newEventCount"] = fresh,
				["scoreRewardInfo"] = NextReward(ev, point),
				["buttonInfo"] = GameState.Clone(ev["buttons"]) ?? new JsonArray(),
			};
		}

		/// <summary>
		/// A boss found by the user: the raid's "encounter" boss, for as long as the user has no live boss of its own.
		/// </summary>
		private JsonObject Encounter(JsonObject ev)
		{
			JsonObject template = ev["encounter"] as JsonObject;
			if (template == null || !Within(ev, "startDate", "endBattleDate"))
			{
				return null;
			}
			foreach (JsonNode b in _state.Arr(ev, "bosses"))
			{
				if (GameState.Str(b, "discoverer") == MyId && BossAlive(b.AsObject()))
				{
					return null;
				}
			}
			JsonObject boss = template.DeepClone().AsObject();
			DateTime now = DateTime.UtcNow;
			boss["raidBossRealId"] = _state.NextId("nextRaidBossId");
			boss["restHp"] = GameState.Long(boss, "maxHp");
			boss["discoverer"] = MyId;
			boss["startDate"] = GameState.DateText(now);
			boss["limitDate"] = GameState.DateText(now.AddHours(GameState.Dbl(boss, "limitHours", 6)));
			boss["participants"] = new JsonArray(new JsonObject { ["gameuserId"] = MyId, ["battleCount"] = 0, ["totalDamage"] = 0, ["createDate"] = GameState.DateText(now) });
			_state.Arr(ev, "bosses").Add(boss);
			return boss;
		}

		/// <summary>
		/// The battle stage of a boss (QuestMonsterData.StageRaid with one RaidBoss).
		/// </summary>
		private JsonArray RaidStage(JsonObject boss)
		{
			JsonObject mst = _state.MasterMonster(GameState.Long(boss, "monsterId"));
			var mon = new JsonObject
			{
				["actId"] = string.Empty,
				["monsterId"] = GameState.Long(boss, "monsterId"),
				["slot"] = 3,
				["level"] = GameState.Long(boss, "level", 1),
				["skillId"] = 0,
				["skillRank"] = 1,
				["skillCondition"] = string.Empty,
				["atkInterval"] = 3,
				["skillIdLeader"] = 0,
				["scale"] = 1.0,
				["money"] = 0,
				["overwriteParam"] = string.Empty,
				["aura"] = 0,
				["enemyHp"] = 0,
				["rate"] = 100,
				["arousal"] = 0,
				["mstData"] = GameState.Clone(mst),
				["attack"] = GameState.Long(boss, "atk"),
				["defense"] = GameState.Long(boss, "def"),
				["hp"] = GameState.Long(boss, "restHp"),
				["raidBossMaxHp"] = GameState.Long(boss, "maxHp"),
				["raidBossId"] = GameState.Long(boss, "bossNameId"),
				["raidBossRealId"] = GameState.Long(boss, "raidBossRealId"),
				["bossNameId"] = GameState.Long(boss, "bossNameId"),
				["limitTime"] = GameState.Str(boss, "limitDate"),
				["atk"] = GameState.Long(boss, "atk"),
				["def"] = GameState.Long(boss, "def"),
				["maxHp"] = GameState.Long(boss, "maxHp"),
				["restHp"] = GameState.Long(boss, "restHp"),
				["bootyTextFlag"] = 0,
				["exFlag"] = 0,
			};
			return new JsonArray(new JsonObject
			{
				["exp"] = 0,
				["money"] = 0,
				["bootyId"] = 0,
				["bootyEx"] = string.Empty,
				["monsterNum"] = 1,
				["exParam"] = string.Empty,
				["monsterList"] = new JsonArray(mon),
				["bgId"] = GameState.Str(boss, "bgId", "bg_001"),
				["bgmId"] = GameState.Long(boss, "bgmId", 1),
				["battleTimeLimit"] = GameState.Long(boss, "battleTimeLimit"),
			});
		}

		private JsonObject StartRaidData(JsonObject b, JsonObject boss)
		{
			JsonArray stages = RaidStage(boss);
			return new JsonObject
			{
				["battleId"] = GameState.Long(b, "battleId"),
				["nowStamina"] = GameState.Long(_state.User, "nowStamina"),
				["maxStamina"] = GameState.Long(_state.User, "maxStamina", 20),
				["stageNum"] = stages.Count,
				["stageList"] = stages,
				["useStamina"] = GameState.Long(b, "useStamina"),
				["stamina"] = EventStamina(_state.Event("raid")),
			};
		}

		/// <summary>
		/// A RaidResult for the end of a battle on the boss (also sent with the hunted and timeout answers).
		/// </summary>
		private JsonObject RaidResult(JsonObject ev, JsonObject boss, int result, long damage, JsonObject score, long getExp)
		{
			long total = GameState.Long(score, "totalScore");
			JsonArray rewards = ScoreRewards(ev, total - GameState.Long(score, "getScore"), total);
			bool helpCall = GameState.Str(boss, "discoverer") == MyId && BossAlive(boss) && GameState.Long(boss, "helpRequested") == 0;
			return new JsonObject
			{
				["result"] = result,
				["status"] = UserInfo(),
				["helpCall"] = helpCall ? 1 : 0,
				["helperNum"] = 0,
				["damage"] = damage,
				["raidBossInfo"] = RaidBossInfo(boss),
				["getExp"] = getExp,
				["scoreRewardInfoNum"] = rewards.Count,
				["scoreRewardInfoList"] = rewards,
				["damageRewardInfo"] = null,
				["finishRewardInfo"] = null,
				["scoreInfo"] = score,
				["flag"] = ParticipantFlag(boss, MyId),
				["damageRemaining"] = 0,
				["damageRewardTextFlag"] = 0,
				["isMaxFriend"] = _state.Friends.Count >= GameState.Long(_state.User, "maxFriend", 20) ? 1 : 0,
				["exRate"] = string.Empty,
				["raidComboAddValue"] = 0,
				["eventId"] = GameState.Str(ev, "eventId"),
				["loseType"] = 0,
			};
		}

		private static JsonObject ScoreInfo(long discover, long finisher, long join, long total)
		{
			return new JsonObject
			{
				["getScore"] = discover + finisher + join,
				["totalScore"] = total,
				["discoverScore"] = discover,
				["mvpScore"] = 0,
				["finisherScore"] = finisher,
				["joinScore"] = join,
				["monsterBonusScore"] = 0,
			};
		}

		/// <summary>
		/// The event shown to the client (GetEventInfo, the home info) in its EventInfo form, or null when none runs.
		/// </summary>
		private JsonObject CurrentEventInfo()
		{
			JsonObject ev = _state.CurrentEvent.Length == 0 ? null : _state.Event(_state.CurrentEvent);
			if (ev == null || !Within(ev, "startDate", "endDate"))
			{
				return null;
			}
			bool pvp = _state.CurrentEvent == "pvp";
			return new JsonObject
			{
				["eventId"] = GameState.Str(ev, "eventId"),
				["eventType"] = GameState.Long(ev, "eventType", pvp ? 5 : 1),
				["startDate"] = GameState.Date(GameState.Time(ev, "startDate")),
				["endDate"] = GameState.Date(GameState.Time(ev, "endDate")),
				["endBattleDate"] = pvp ? null : GameState.Date(GameState.Time(ev, "endBattleDate")),
				["endEncountDate"] = null,
				["matchingEndDate"] = pvp ? GameState.Date(GameState.Time(ev, "matchingEndDate")) : null,
				["pointEventNum"] = 0,
				["pointEventList"] = new JsonArray(),
			};
		}

		private void RegisterRaid()
		{
			// The event GetEventInfo names; its dates come from the events' seeded hours.
			On("GetEventInfo", r =>
			{
				JsonObject info = CurrentEventInfo();
				return info == null ? Reply.Fail("no_event") : Reply.Ok(info);
			});
			// The raid check after a quest: the user's event state, and a boss found when the user has none alive.
			On("CheckRaidEvent", r =>
			{
				JsonObject ev = _state.Event("raid");
				if (_state.CurrentEvent != "raid" || !Within(ev, "startDate", "endDate"))
				{
					return Reply.Fail("no_event");
				}
				JsonObject found = Encounter(ev);
				long stamina = EventStamina(ev);
				JsonArray bosses = found != null ? new JsonArray(RaidBossInfo(found)) : RaidBossList(BossAlive);
				long point = GameState.Long(RaidUser, "point");
				JsonArray rewards = ScoreRewards(ev, point, point);
				return Reply.Ok(new JsonObject
				{
					["encount"] = found != null ? 1 : 0,
					["raidId"] = GameState.Str(ev, "eventId"),
					["endBattleDate"] = GameState.Date(GameState.Time(ev, "endBattleDate")),
					["eventStamina"] = stamina,
					["maxEventStamina"] = GameState.Long(ev, "maxEventStamina", 10),
					["staminaRecoverTime"] = GameState.Long(ev, "staminaRecoverTime", 300),
					["lastUpdateEventStaminaDate"] = GameState.Date(GameState.Time(RaidUser, "lastUpdateEventStaminaDate")),
					["raidBossNum"] = bosses.Count,
					["raidBossList"] = bosses,
					["point"] = 0,
					["bonusPoint"] = 0,
					["totalPoint"] = point,
					["scoreRewardInfoNum"] = rewards.Count,
					["scoreRewardInfoList"] = rewards,
					["eventType"] = GameState.Long(ev, "eventType", 1),
					["bgId"] = GameState.Str(found ?? ev, "bgId", "bg_001"),
				});
			});
			On("GetRaidEventList", r => Within(_state.Event("raid"), "startDate", "endDate") ? Reply.Ok(RaidEventList()) : Reply.Fail("no_event"));
			// Bosses the user found or fought, alive or not.
			On("GetRaidHistoryList", r =>
			{
				JsonObject ev = _state.Event("raid");
				if (!Within(ev, "startDate", "endDate"))
				{
					return Reply.Fail("no_event");
				}
				JsonArray list = RaidBossList(b => GameState.Str(b, "discoverer") == MyId || GameState.Long(Participant(b, MyId, false), "battleCount") > 0);
				return Reply.Ok(new JsonObject
				{
					["raidId"] = GameState.Str(ev, "eventId"),
					["raidBossMaxNum"] = list.Count,
					["raidBossNum"] = list.Count,
					["raidBossList"] = list,
				});
			});
			On("GetParticipantList", r =>
			{
				if (!Within(_state.Event("raid"), "startDate", "endDate"))
				{
					return Reply.Fail("no_event");
				}
				JsonObject boss = RaidBoss(ULong(r, "raid_boss_real_id"));
				if (boss == null)
				{
					return Reply.Fail("boss_not_found");
				}
				var list = new JsonArray();
				foreach (JsonNode p in _state.Arr(boss, "participants"))
				{
					string id = GameState.Str(p, "gameuserId");
					JsonObject u = Someone(id);
					list.Add(new JsonObject
					{
						["gameuserId"] = id,
						["raidBossRealId"] = GameState.Long(boss, "raidBossRealId"),
						["status"] = 1,
						["battleCount"] = GameState.Long(p, "battleCount"),
						["totalDamage"] = GameState.Long(p, "totalDamage"),
						["nickname"] = GameState.Str(u, "nickname"),
						["avatarId"] = GameState.Long(u, "avatarId"),
						["level"] = GameState.Long(u, "level", 1),
						["leader"] = LeaderOf(id),
						["flag"] = ParticipantFlag(boss, id),
						["createDate"] = GameState.Date(p["createDate"] != null ? GameState.Time(p, "createDate") : GameState.Time(boss, "startDate")),
						["lastLoginDate"] = GameState.Now(),
					});
				}
				return Reply.Ok(new JsonObject { ["participantNum"] = list.Count, ["participantList"] = list });
			});
			On("GetRaidAllRanking", r => Within(_state.Event("raid"), "startDate", "endDate") ? Reply.Ok(RankingList(RankedIds(false), RaidPoint)) : Reply.Fail("no_event"));
			On("GetRaidFriendRanking", r => Within(_state.Event("raid"), "startDate", "endDate") ? Reply.Ok(RankingList(RankedIds(true), RaidPoint)) : Reply.Fail("no_event"));
			// Raid helpers: the user's friends, as for a quest.
			On("SearchRaidHelper", r =>
			{
				if (!Within(_state.Event("raid"), "startDate", "endBattleDate"))
				{
					return Reply.Fail("no_event");
				}
				var list = new JsonArray();
				foreach (JsonNode f in _state.Friends)
				{
					if (GameState.Long(f, "status", 1) == 1)
					{
						list.Add(HelperInfo(f, 1));
					}
				}
				return Reply.Ok(new JsonObject { ["helperNum"] = list.Count, ["helperList"] = list });
			});
			// The finder of a live boss asks the friends for help, once per boss; request 0 asks nobody.
			On("RequestRaidHelper", r =>
			{
				if (!Within(_state.Event("raid"), "startDate", "endBattleDate"))
				{
					return Reply.Fail("no_event");
				}
				if (r.Long("request") == 0)
				{
					return Reply.Fail("no_request");
				}
				JsonObject boss = RaidBoss(ULong(r, "raid_boss_real_id"));
				if (boss == null)
				{
					return Reply.Fail("boss_not_found");
				}
				if (GameState.Long(boss, "restHp") == 0)
				{
					return Reply.Fail("end_battle_hunted");
				}
				if (DateTime.UtcNow >= GameState.Time(boss, "limitDate"))
				{
					return Reply.Fail("end_battle_timeout");
				}
				if (GameState.Str(boss, "discoverer") != MyId)
				{
					return Reply.Fail("not_discoverer");
				}
				if (GameState.Long(boss, "helpRequested") != 0)
				{
					return Reply.Fail("helper_selected");
				}
				boss["helpRequested"] = 1;
				int helpers = 0;
				foreach (JsonNode f in _state.Friends)
				{
					if (GameState.Long(f, "status", 1) == 1) helpers++;
				}
				return Reply.Ok(new JsonObject { ["helperNum"] = helpers, ["raidComboAddValue"] = 0 });
			});

			// A raid battle: event stamina (1 to the maximum) is taken; a resend with the same request_id gets the same battle.
			On("StartRaidBattle", r =>
			{
				JsonObject ev = _state.Event("raid");
				if (!Within(ev, "startDate", "endBattleDate") || r["raid_id"] != GameState.Str(ev, "eventId"))
				{
					return Reply.Fail("no_event");
				}
				JsonObject boss = RaidBoss(ULong(r, "raid_boss_real_id"));
				if (boss == null)
				{
					return Reply.Fail("boss_not_found");
				}
				JsonObject running = _state.Root["raidBattle"] as JsonObject;
				if (running != null && r["request_id"].Length != 0 && GameState.Str(running, "requestId") == r["request_id"])
				{
					return Reply.Ok(StartRaidData(running, boss));
				}
				if (GameState.Long(boss, "restHp") == 0)
				{
					return Reply.Fail("end_battle_hunted");
				}
				if (DateTime.UtcNow >= GameState.Time(boss, "limitDate"))
				{
					return Reply.Fail("end_battle_timeout");
				}
				long use = r.Long("use_event_stamina");
				long max = GameState.Long(ev, "maxEventStamina", 10);
				long stamina = EventStamina(ev);
				if (use < 1 || use > max || use > stamina)
				{
					return Reply.Fail("invalid_stamina");
				}
				string helper = r["helper_gameuser_id"];
				if (helper.Length != 0 && _state.Friend(helper) == null)
				{
					return Reply.Fail("helper_not_found");
				}
				if (stamina >= max)
				{
					RaidUser["lastUpdateEventStaminaDate"] = GameState.DateText(DateTime.UtcNow);
				}
				RaidUser["eventStamina"] = stamina - use;
				Participant(boss, MyId, true);
				var b = new JsonObject
				{
					["battleId"] = _state.NextId("nextBattleId"),
					["raidBossRealId"] = GameState.Long(boss, "raidBossRealId"),
					["useStamina"] = use,
					["helper"] = helper,
					["requestId"] = r["request_id"],
				};
				_state.Root["raidBattle"] = b;
				return Reply.Ok(StartRaidData(b, boss));
			});
			// The end of a raid battle: battle_result holds the battle id and the damage; the boss loses that much HP.
			On("EndRaidBattle", r =>
			{
				JsonObject ev = _state.Event("raid");
				if (!Within(ev, "startDate", "endDate"))
				{
					return Reply.Fail("no_event");
				}
				int battleId;
				int sent;
				if (!Token.MaskedPair(r["battle_result"], out battleId, out sent))
				{
					return Reply.Fail("invalid_param");
				}
				JsonObject b = _state.Root["raidBattle"] as JsonObject;
				if (b == null || GameState.Long(b, "battleId") != battleId)
				{
					return Reply.Fail("invalid_state");
				}
				_state.Root.Remove("raidBattle");
				JsonObject boss = RaidBoss((ulong)GameState.Long(b, "raidBossRealId"));
				if (boss == null)
				{
					return Reply.Fail("boss_not_found");
				}
				long total = GameState.Long(RaidUser, "point");
				if (DateTime.UtcNow >= GameState.Time(boss, "limitDate"))
				{
					return new Reply { Info = "end_battle_timeout", Data = RaidResult(ev, boss, 2, 0, ScoreInfo(0, 0, 0, total), 0) };
				}
				if (GameState.Long(boss, "restHp") == 0)
				{
					return new Reply { Info = "end_battle_hunted", Data = RaidResult(ev, boss, 3, 0, ScoreInfo(0, 0, 0, total), 0) };
				}
				long rest = GameState.Long(boss, "restHp");
				long damage = Math.Min(Math.Max(0, sent), rest);
				JsonObject me = Participant(boss, MyId, true);
				bool first = GameState.Long(me, "battleCount") == 0;
				me["battleCount"] = GameState.Long(me, "battleCount") + 1;
				me["totalDamage"] = GameState.Long(me, "totalDamage") + damage;
				rest -= damage;
				boss["restHp"] = rest;
				bool finished = rest == 0;
				if (finished)
				{
					boss["finisher"] = MyId;
					RaidUser["subdueCount"] = GameState.Long(RaidUser, "subdueCount") + 1;
				}
				long join = GameState.Long(ev, "joinScore") + damage / Math.Max(1, GameState.Long(ev, "damagePerScore", 100));
				long discover = first && GameState.Str(boss, "discoverer") == MyId ? GameState.Long(ev, "discoverScore") : 0;
				long finisher = finished ? GameState.Long(ev, "finisherScore") : 0;
				long after = total + join + discover + finisher;
				RaidUser["point"] = after;
				GrantRewards(ev, total, after);
				long getExp = 0;
				if (finished)
				{
					getExp = GameState.Long(ev, "winExp");
					_state.User["money"] = GameState.Long(_state.User, "money") + GameState.Long(ev, "winMoney");
					_state.AddUserExp(getExp);
				}
				int result = finished ? 1 : damage > 0 ? 0 : 2;
				return Reply.Ok(RaidResult(ev, boss, result, damage, ScoreInfo(discover, finisher, join, after), getExp));
			});
			On("GetRecoveryEventStaminaPaidCost", r => Within(_state.Event("raid"), "startDate", "endBattleDate")
				? Reply.Ok(new JsonObject { ["paidCost"] = GameState.Long(_state.Event("raid"), "recoveryCost", 5) })
				: Reply.Fail("no_event"));
			// Fills the event stamina for paid points, at the price the client confirmed.
			On("BuyRecoveryEventStamina", r =>
			{
				JsonObject ev = _state.Event("raid");
				if (!Within(ev, "startDate", "endBattleDate"))
				{
					return Reply.Fail("no_event");
				}
				long cost = GameState.Long(ev, "recoveryCost", 5);
				long max = GameState.Long(ev, "maxEventStamina", 10);
				if (r.Long("paid_cost", -1) != cost)
				{
					return new Reply { Info = "invalid_paid_cost", Data = new JsonObject { ["paidCost"] = cost, ["eventStamina"] = EventStamina(ev), ["maxEventStamina"] = max, ["status"] = UserInfo() } };
				}
				if (EventStamina(ev) >= max)
				{
					return Reply.Fail("max_event_stamina");
				}
				long paid = GameState.Long(_state.User, "paidPoint");
				if (paid < cost)
				{
					return Reply.Fail("need_paid_point");
				}
				_state.User["paidPoint"] = paid - cost;
				RaidUser["eventStamina"] = max;
				RaidUser["lastUpdateEventStaminaDate"] = GameState.DateText(DateTime.UtcNow);
				return Reply.Ok(new JsonObject { ["paidCost"] = cost, ["eventStamina"] = max, ["maxEventStamina"] = max, ["status"] = UserInfo() });
			});
		}

		// ---- PvP ----

		private JsonObject PvPUser
		{
			get { return _state.Event("pvp")["user"].AsObject(); }
		}

		private JsonObject Opponent(string gameuserId)
		{
			foreach (JsonNode o in _state.Arr(_state.Event("pvp"), "opponents"))
			{
				if (GameState.Str(o, "gameuserId") == gameuserId)
				{
					return o.AsObject();
				}
			}
			return null;
		}

		private long PvPPoint(string gameuserId)
		{
			return GameState.Long(gameuserId == MyId ? PvPUser : Opponent(gameuserId), "rankingPoint");
		}

		private JsonObject Arena(string arenaId)
		{
			foreach (JsonNode a in _state.Arr(_state.Event("pvp"), "arenas"))
			{
				if (GameState.Str(a, "arenaId") == arenaId)
				{
					return a.AsObject();
				}
			}
			return null;
		}

		private JsonObject ArenaInfo(JsonNode a)
		{
			JsonObject o = a.DeepClone().AsObject();
			o["eventId"] = GameState.Str(_state.Event("pvp"), "eventId");
			return o;
		}

		/// <summary>
		/// An opponent in the client's OpponentInfo form: its deck slots 1-4 monsters, 5-8 equipment (none here).
		/// A seeded opponent's deck holds four monsters: the battle fills an empty one of slots 1-4 with a dummy.
		/// </summary>
		private JsonObject OpponentInfo(JsonObject o)
		{
			string id = GameState.Str(o, "gameuserId");
			JsonObject u = Someone(id);
			var deck = new JsonObject();
			JsonArray monsters = _state.Arr(o, "deck");
			for (int i = 0; i < 8; i++)
			{
				JsonNode m = i < monsters.Count ? monsters[i] : null;
				JsonObject info = m == null ? null : _state.MonsterInfo(new JsonObject
				{
					["id"] = 0,
					["monsterId"] = GameState.Long(m, "monsterId"),
					["level"] = GameState.Long(m, "level", 1),
					["skillIdUse"] = -1,
					["skillLvUse"] = 1,
				});
				if (info != null)
				{
					info["uid"] = id;
				}
				deck["deck" + (i + 1)] = info;
			}
			return new JsonObject
			{
				["gameuserId"] = id,
				["viewUserUid"] = GameState.Str(u, "viewUserUid"),
				["avatarId"] = GameState.Long(u, "avatarId"),
				["nickname"] = GameState.Str(u, "nickname"),
				["level"] = GameState.Long(u, "level", 1),
				["leader"] = GameState.Clone(deck["deck1"]),
				["rankingPoint"] = GameState.Long(o, "rankingPoint"),
				["battlePoint"] = GameState.Long(o, "battlePoint"),
				["stackAvgTime"] = GameState.Long(o, "stackAvgTime"),
				["stackAvgLine"] = GameState.Long(o, "stackAvgLine"),
				["deckInfo"] = deck,
				["lastLoginDate"] = GameState.Now(),
				["totalPower"] = GameState.Long(u, "totalPower"),
			};
		}

		private JsonObject PvPEventList()
		{
			JsonObject ev = _state.Event("pvp");
			var arenas = new JsonArray();
			foreach (JsonNode a in _state.Arr(ev, "arenas"))
			{
				arenas.Add(ArenaInfo(a));
			}
			var ids = new List<string> { MyId };
			foreach (JsonNode o in _state.Arr(ev, "opponents"))
			{
				ids.Add(GameState.Str(o, "gameuserId"));
			}
			JsonObject u = PvPUser;
			return new JsonObject
			{
				["eventId"] = GameState.Str(ev, "eventId"),
				["eventStartDate"] = GameState.Date(GameState.Time(ev, "startDate")),
				["eventEndDate"] = GameState.Date(GameState.Time(ev, "endDate")),
				["matchingEndDate"] = GameState.Date(GameState.Time(ev, "matchingEndDate")),
				["monsterId"] = GameState.Long(ev, "monsterId", 1),
				["pictureTop"] = string.Empty,
				["pictureInfo"] = string.Empty,
				["arenaNum"] = arenas.Count,
				["arenaList"] = arenas,
				["ranking"] = RankOf(ids, PvPPoint, MyId),
				["rankingPoint"] = GameState.Long(u, "rankingPoint"),
				["battlePoint"] = GameState.Long(u, "battlePoint"),
				["battleCount"] = GameState.Long(u, "battleCount"),
				["winCount"] = GameState.Long(u, "winCount"),
				["loseCount"] = GameState.Long(u, "loseCount"),
				["buttonInfo"] = GameState.Clone(ev["buttons"]) ?? new JsonArray(),
			};
		}

		private JsonObject StartPvPData(JsonObject b)
		{
			JsonObject ev = _state.Event("pvp");
			return new JsonObject
			{
				["battleId"] = GameState.Long(b, "battleId"),
				["opponentData"] = OpponentInfo(Opponent(GameState.Str(b, "opponentId"))),
				["arenaInfo"] = ArenaInfo(Arena(GameState.Str(b, "arenaId"))),
				["nowStamina"] = GameState.Long(_state.User, "nowStamina"),
				["maxStamina"] = GameState.Long(_state.User, "maxStamina", 20),
				["continuePoint"] = GameState.Long(_state.Master, "continuePoint", 5),
				["lastUpdateStaminaDate"] = new JsonObject { ["date"] = GameState.Str(_state.User, "lastUpdateStaminaDate"), ["timezone"] = "UTC", ["timezone_type"] = 3 },
				["retireBp"] = GameState.Long(ev, "retireBp"),
				["stageNum"] = 0,
				["stageList"] = new JsonArray(),
			};
		}

		private void RegisterPvP()
		{
			On("GetPvPEventList", r => Within(_state.Event("pvp"), "startDate", "endDate") ? Reply.Ok(PvPEventList()) : Reply.Fail("no_event"));
			// Every seeded opponent, while matching is open.
			On("GetPvPMatchingList", r =>
			{
				JsonObject ev = _state.Event("pvp");
				if (!Within(ev, "startDate", "endDate"))
				{
					return Reply.Fail("no_event");
				}
				if (!Within(ev, "startDate", "matchingEndDate"))
				{
					return Reply.Fail("end_matching");
				}
				var list = new JsonArray();
				foreach (JsonNode o in _state.Arr(ev, "opponents"))
				{
					list.Add(OpponentInfo(o.AsObject()));
				}
				if (list.Count == 0)
				{
					return Reply.Fail("opponent_not_found");
				}
				return Reply.Ok(new JsonObject { ["matchingNum"] = list.Count, ["matchingList"] = list });
			});
			On("GetPvPAllRanking", r =>
			{
				JsonObject ev = _state.Event("pvp");
				if (!Within(ev, "startDate", "endDate"))
				{
					return Reply.Fail("no_event");
				}
				var ids = new List<string> { MyId };
				foreach (JsonNode o in _state.Arr(ev, "opponents"))
				{
					ids.Add(GameState.Str(o, "gameuserId"));
				}
				return Reply.Ok(RankingList(ids, PvPPoint));
			});
			On("GetPvPFriendRanking", r => Within(_state.Event("pvp"), "startDate", "endDate") ? Reply.Ok(RankingList(RankedIds(true), PvPPoint)) : Reply.Fail("no_event"));
			// A PvP battle in an arena against an opponent: the arena's stamina is taken; a resend with the same request_id gets the same battle.
			On("StartPvPBattle", r =>
			{
				JsonObject ev = _state.Event("pvp");
				if (!Within(ev, "startDate", "endDate"))
				{
					return Reply.Fail("no_event");
				}
				JsonObject running = _state.Root["pvpBattle"] as JsonObject;
				if (running != null && r["request_id"].Length != 0 && GameState.Str(running, "requestId") == r["request_id"])
				{
					return Reply.Ok(StartPvPData(running));
				}
				if (!Within(ev, "startDate", "matchingEndDate"))
				{
					return Reply.Fail("end_matching");
				}
				JsonObject arena = Arena(r["arena_id"]);
				if (arena == null)
				{
					return Reply.Fail("arena_info_not_found");
				}
				if (Opponent(r["opponent_id"]) == null)
				{
					return Reply.Fail("opponent_not_found");
				}
				_state.UpdateStamina();
				long stamina = GameState.Long(_state.User, "nowStamina");
				long need = GameState.Long(arena, "needStamina");
				if (stamina < need)
				{
					return Reply.Fail("need_stamina");
				}
				if (stamina >= GameState.Long(_state.User, "maxStamina", 20))
				{
					_state.User["lastUpdateStaminaDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
				}
				_state.User["nowStamina"] = stamina - need;
				var b = new JsonObject
				{
					["battleId"] = _state.NextId("nextBattleId"),
					["arenaId"] = r["arena_id"],
					["opponentId"] = r["opponent_id"],
					["requestId"] = r["request_id"],
					["continueNum"] = 0,
				};
				_state.Root["pvpBattle"] = b;
				return Reply.Ok(StartPvPData(b));
			});
			// The end of a PvP battle: battle_id is the running battle's id on a win, another id on a loss.
			// A loss is always a give-up (the client ends a PvP battle lost only through its retire dialogs), which pays retireBp.
			On("EndPvPBattle", r =>
			{
				JsonObject ev = _state.Event("pvp");
				if (!Within(ev, "startDate", "endDate"))
				{
					return Reply.Fail("no_event");
				}
				JsonObject b = _state.Root["pvpBattle"] as JsonObject;
				if (b == null)
				{
					return Reply.Fail("invalid_state");
				}
				int sentId;
				bool win = Token.SessionInt(r["battle_id"], SessionKeyOf(r), out sentId) && sentId == GameState.Long(b, "battleId");
				_state.Root.Remove("pvpBattle");
				JsonObject arena = Arena(GameState.Str(b, "arenaId"));
				JsonObject opponent = Opponent(GameState.Str(b, "opponentId"));
				JsonObject u = PvPUser;
				long rankingPoint = GameState.Long(u, "rankingPoint");
				long battlePoint = GameState.Long(u, "battlePoint");
				// Arenas without ranking (pointType 1) move no ranking points.
				long getRanking = GameState.Long(arena, "pointType") == 1 ? 0 : win ? GameState.Long(ev, "winRankingPoint") : -Math.Min(rankingPoint, GameState.Long(ev, "loseRankingPoint"));
				long getBattle = win ? GameState.Long(ev, "winBattlePoint") : GameState.Long(ev, "retireBp");
				u["rankingPoint"] = rankingPoint + getRanking;
				u["battlePoint"] = battlePoint + getBattle;
				u["battleCount"] = GameState.Long(u, "battleCount") + 1;
				u[win ? "winCount" : "loseCount"] = GameState.Long(u, win ? "winCount" : "loseCount") + 1;
				GrantRewards(ev, battlePoint, battlePoint + getBattle);
				long getExp = win ? GameState.Long(ev, "winExp") : 0;
				long getMoney = win ? GameState.Long(ev, "winMoney") : 0;
				_state.User["money"] = GameState.Long(_state.User, "money") + getMoney;
				_state.AddUserExp(getExp);
				JsonObject leader = LeaderOf(MyId);
				JsonArray rewards = ScoreRewards(ev, battlePoint, battlePoint + getBattle);
				return Reply.Ok(new JsonObject
				{
					["isWin"] = win,
					["leaderMonsterId"] = GameState.Long(leader, "monsterId"),
					["status"] = UserInfo(),
					["opponentData"] = opponent == null ? null : OpponentInfo(opponent),
					["getExp"] = getExp,
					["getMoney"] = getMoney,
					["getRankingPoint"] = getRanking,
					["getBattlePoint"] = getBattle,
					["getBonusBattlePoint"] = 0,
					["totalRankingPoint"] = rankingPoint + getRanking,
					["totalBattlePoint"] = battlePoint + getBattle,
					["scoreRewardInfoNum"] = rewards.Count,
					["scoreRewardInfoList"] = rewards,
				});
			});
			// Continuing a PvP battle costs paid points, at the price the client shows (continue_point).
			On("PvPContinueBattle", r =>
			{
				JsonObject b = _state.Root["pvpBattle"] as JsonObject;
				if (b == null)
				{
					return Reply.Fail("no_battle");
				}
				if (!Within(_state.Event("pvp"), "startDate", "endDate"))
				{
					return Reply.Fail("no_event");
				}
				long cost = GameState.Long(_state.Master, "continuePoint", 5);
				long paid = GameState.Long(_state.User, "paidPoint");
				if (r.Long("continue_point", cost) != cost)
				{
					return new Reply { Info = "invalid_continue_point", Data = new JsonObject { ["paidPoint"] = paid, ["continuePoint"] = cost, ["continueNum"] = GameState.Long(b, "continueNum") } };
				}
				if (paid < cost)
				{
					return Reply.Fail("need_point");
				}
				_state.User["paidPoint"] = paid - cost;
				b["continueNum"] = GameState.Long(b, "continueNum") + 1;
				return Reply.Ok(new JsonObject { ["paidPoint"] = paid - cost, ["continuePoint"] = cost, ["continueNum"] = GameState.Long(b, "continueNum") });
			});

			// Wi-Fi PvP records: wins, losses and the current winning streak per user (practice games do not count).
			On("GetMultiPvPUserData", r =>
			{
				string id = r["gameuser_id"].Length == 0 ? MyId : r["gameuser_id"];
				// Another device's player keeps the record in that account's state.
				GameState owner = _state;
				foreach (GameState s in Everyone)
				{
					if (id == GameState.Str(s.User, "gameuserId"))
					{
						owner = s;
					}
				}
				JsonObject rec = owner.Root["multiPvP"] as JsonObject;
				JsonNode mine = rec == null ? null : rec[id];
				return Reply.Ok(new JsonObject
				{
					["gameuserId"] = id,
					["winCount"] = GameState.Long(mine, "winCount"),
					["loseCount"] = GameState.Long(mine, "loseCount"),
					["continueWinCount"] = GameState.Long(mine, "continueWinCount"),
				});
			});
			On("MultiPvPEndBattle", r =>
			{
				int won;
				if (!Token.SessionInt(r["token"], SessionKeyOf(r), out won))
				{
					return Reply.Fail("invalid_param");
				}
				JsonObject rec = _state.Root["multiPvP"] as JsonObject;
				if (rec == null)
				{
					rec = new JsonObject();
					_state.Root["multiPvP"] = rec;
				}
				JsonObject mine = rec[MyId] as JsonObject;
				if (mine == null)
				{
					mine = new JsonObject { ["winCount"] = 0, ["loseCount"] = 0, ["continueWinCount"] = 0 };
					rec[MyId] = mine;
				}
				// battle_mode 100 two players, 200 three; 300 is practice.
				long mode = r.Long("battle_mode");
				if (mode == 100 || mode == 200)
				{
					if (won == 1)
					{
						mine["winCount"] = GameState.Long(mine, "winCount") + 1;
						mine["continueWinCount"] = GameState.Long(mine, "continueWinCount") + 1;
					}
					else
					{
						mine["loseCount"] = GameState.Long(mine, "loseCount") + 1;
						mine["continueWinCount"] = 0;
					}
				}
				return Reply.Ok(new JsonObject
				{
					["winCount"] = GameState.Long(mine, "winCount"),
					["loseCount"] = GameState.Long(mine, "loseCount"),
					["continueWinCount"] = GameState.Long(mine, "continueWinCount"),
					["doPublicity"] = 0,
					["gachaTicketCount"] = 0,
					["achievedDataList"] = new JsonArray(),
				});
			});

			// A co-op battle broken off: the stamina its mission took comes back and the battle ends.
			On("CoopQuestRecoveryStamina", r =>
			{
				JsonObject b = _state.Root["battle"] as JsonObject;
				int sentId;
				if (b == null || !Token.SessionInt(r["battle_id"], SessionKeyOf(r), out sentId) || sentId != GameState.Long(b, "battleId"))
				{
					return Reply.Fail("invalid_state");
				}
				JsonObject mission = MasterMission(GameState.Str(b, "questId"), GameState.Str(b, "missionId"));
				long back = GameState.Long(mission, "requireStamina");
				_state.UpdateStamina();
				_state.User["nowStamina"] = GameState.Long(_state.User, "nowStamina") + back;
				_state.User["battleId"] = 0;
				_state.Root.Remove("battle");
				return Reply.Ok(new JsonObject { ["status"] = UserInfo(), ["recoveryStamina"] = back });
			});
		}

		/// <summary>
		/// The session key a request's tokens were masked with (the form's, else the current one).
		/// </summary>
		private string SessionKeyOf(Request r)
		{
			return r["session_key"].Length != 0 ? r["session_key"] : _state.SessionKey;
		}
	}
}
