// Stand-in game server: quest battles, monsters, gacha, friends, mail and the remaining menu APIs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed partial class Api
	{
		// ---- quests ----

		private JsonObject MasterMission(string questId, string missionId)
		{
			foreach (JsonNode m in _state.Arr(_state.Master, "missions"))
			{
				if (GameState.Str(m, "questId") == questId && GameState.Str(m, "missionId") == missionId)
				{
					return m.AsObject();
				}
			}
			return null;
		}

		/// <summary>
		/// The stages of a mission for the battle: its enemies with their master data and parameters.
		/// </summary>
		private JsonArray Stages(string missionId)
		{
			var list = new JsonArray();
			JsonObject stages = _state.Master["stages"] as JsonObject;
			JsonArray src = stages == null ? null : stages[missionId] as JsonArray;
			if (src == null)
			{
				return list;
			}
			foreach (JsonNode s in src)
			{
				JsonObject stage = s.DeepClone().AsObject();
				var monsters = new JsonArray();
				foreach (JsonNode e in _state.Arr(stage, "monsterList"))
				{
					JsonObject mon = e.DeepClone().AsObject();
					JsonObject mst = _state.MasterMonster(GameState.Long(mon, "monsterId"));
					int level = (int)GameState.Long(mon, "level", 1);
					if (mst != null)
					{
						mon["mstData"] = mst.DeepClone();
						mon["attack"] = GameState.CalcParam(mst, level, "atkBase", "atkMax", "growthTypeAtk", 0, "atkArousal");
						mon["defense"] = GameState.CalcParam(mst, level, "defBase", "defMax", "growthTypeDef", 0, "defArousal");
						mon["hp"] = GameState.CalcParam(mst, level, "hpBase", "hpMax", "growthTypeHp", 0, "hpArousal");
					}
					monsters.Add(mon);
				}
				stage["monsterNum"] = monsters.Count;
				stage["monsterList"] = monsters;
				list.Add(stage);
			}
			return list;
		}

		private JsonObject BattleData()
		{
			JsonObject b = _state.Root["battle"] as JsonObject;
			string missionId = GameState.Str(b, "missionId");
			JsonArray stages = Stages(missionId);
			return new JsonObject
			{
				["battleId"] = GameState.Long(b, "battleId"),
				["questId"] = GameState.Str(b, "questId"),
				["missionId"] = missionId,
				["nowStamina"] = GameState.Long(_state.User, "nowStamina"),
				["maxStamina"] = GameState.Long(_state.User, "maxStamina", 20),
				["continuePoint"] = GameState.Long(_state.Master, "continuePoint", 5),
				["lastUpdateStaminaDate"] = new JsonObject { ["date"] = GameState.Str(_state.User, "lastUpdateStaminaDate"), ["timezone"] = "UTC", ["timezone_type"] = 3 },
				["stageNum"] = stages.Count,
				["stageList"] = stages,
				["continueLimitNum"] = GameState.Long(_state.Master, "continueLimitNum", 3),
			};
		}

		private JsonObject QuestPlay(string questId, string missionId)
		{
			foreach (JsonNode p in _state.QuestPlay)
			{
				if (GameState.Str(p, "questId") == questId && GameState.Str(p, "missionId") == missionId)
				{
					return p.AsObject();
				}
			}
			var n = new JsonObject { ["questId"] = questId, ["missionId"] = missionId, ["clearCount"] = 0, ["playCount"] = 0 };
			_state.QuestPlay.Add(n);
			return n;
		}

		private JsonObject HelperInfo(JsonNode f, uint type)
		{
			return new JsonObject
			{
				["gameuserId"] = GameState.Str(f, "gameuserId"),
				["nickname"] = GameState.Str(f, "nickname"),
				["avatarId"] = GameState.Long(f, "avatarId"),
				["userUid"] = GameState.Long(f, "userUid", SmallUid(GameState.Str(f, "viewUserUid"))),
				["viewUserUid"] = GameState.Str(f, "viewUserUid"),
				["level"] = GameState.Long(f, "level", 1),
				["type"] = type,
				["freePoint"] = GameState.Long(_state.Master, "helperFreePoint", 10),
				["totalPower"] = GameState.Long(f, "totalPower"),
				["deadlineDate"] = GameState.Date(DateTime.UtcNow.AddDays(1)),
				["leader"] = HelperLeader(f),
				["lastLoginDate"] = GameState.Now(),
			};
		}

		// HelperData.Info.userUid is a uint: the last nine digits of the view uid.
		private static long SmallUid(string viewUid)
		{
			string digits = viewUid.Length > 9 ? viewUid.Substring(viewUid.Length - 9) : viewUid;
			long v;
			return long.TryParse(digits, out v) ? v : 0;
		}

		private JsonObject HelperLeader(JsonNode f)
		{
			long monsterId = GameState.Long(f, "leaderMonsterId");
			int level = (int)GameState.Long(f, "leaderLevel", 1);
			var m = new JsonObject { ["id"] = 0, ["monsterId"] = monsterId, ["level"] = level, ["skillIdUse"] = -1, ["skillLvUse"] = 1 };
			return _state.MonsterInfo(m);
		}

		// A helper GetHelperList offers: a friend (status 1), or another user of the data file who is none (no friend entry).
		private JsonObject Helper(string gameuserId)
		{
			JsonObject f = _state.Friend(gameuserId);
			if (f != null)
			{
				return GameState.Long(f, "status", 1) == 1 ? f : null;
			}
			return KnownUser(gameuserId, null);
		}

		// A user's clear of a mission (its "cleared" entry, with the battle's time), or null.
		private static JsonNode Cleared(JsonNode u, string questId, string missionId)
		{
			foreach (JsonNode c in u["cleared"] as JsonArray ?? new JsonArray())
			{
				if (GameState.Str(c, "questId") == questId && GameState.Str(c, "missionId") == missionId)
				{
					return c;
				}
			}
			return null;
		}

		// The early-clear bonuses of a mission cleared now that still have places left (nowCount below firstNum)
		// and that this user has not had: each counts the clear and pays its paid points; the points paid.
		private long EarlyClearBonus(string questId, string missionId)
		{
			long paid = 0;
			DateTime now = DateTime.UtcNow;
			foreach (JsonNode e in _state.Arr(_state.Root, "earlyClearBonus"))
			{
				if (GameState.Str(e, "questId") != questId || GameState.Str(e, "missionId") != missionId
					|| now < GameState.Time(e, "startDate") || GameState.Time(e, "endDate") < now
					|| GameState.Long(e, "nowCount") >= GameState.Long(e, "firstNum") || GameState.Long(e, "receiveBonus") != 0)
				{
					continue;
				}
				e["nowCount"] = GameState.Long(e, "nowCount") + 1;
				e["receiveBonus"] = true;
				paid += GameState.Long(e, "paidPoint");
			}
			_state.User["paidPoint"] = GameState.Long(_state.User, "paidPoint") + paid;
			return paid;
		}

		private void RegisterQuest()
		{
			// Helpers: the user's friends (type 1, HelperData.FriendType.Friend_e), then the other users of the data
			// file who are not friends (type 2, Helper_e).
			On("GetHelperList", r =>
			{
				var list = new JsonArray();
				foreach (JsonNode f in _state.Friends)
				{
					if (GameState.Long(f, "status", 1) == 1)
					{
						list.Add(HelperInfo(f, 1));
					}
				}
				foreach (JsonNode u in _state.Arr(_state.Root, "users"))
				{
					if (_state.Friend(GameState.Str(u, "gameuserId")) == null)
					{
						list.Add(HelperInfo(u, 2));
					}
				}
				return Reply.Ok(new JsonObject { ["helperNum"] = list.Count, ["helperList"] = list });
			});

			// A battle: stamina is taken and the battle id kept until EndBattle.
			On("StartBattle", r =>
			{
				JsonObject mission = MasterMission(r["quest_id"], r["mission_id"]);
				if (mission == null)
				{
					return Reply.Fail("invalid_param");
				}
				if (GameState.Long(_state.User, "battleId") != 0)
				{
					return Reply.Fail("invalid_state");
				}
				string helper = r["helper_gameuser_id"];
				if (helper.Length != 0 && Helper(helper) == null)
				{
					return Reply.Fail("helper_not_found");
				}
				_state.UpdateStamina();
				long stamina = GameState.Long(_state.User, "nowStamina");
				long need = GameState.Long(mission, "requireStamina");
				if (stamina < need)
				{
					return Reply.Fail("need_stamina");
				}
				bool wasFull = stamina >= GameState.Long(_state.User, "maxStamina", 20);
				_state.User["nowStamina"] = stamina - need;
				if (wasFull)
				{
					_state.User["lastUpdateStaminaDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
				}
				long battleId = _state.NextId("nextBattleId");
				_state.User["battleId"] = battleId;
				_state.Root["battle"] = new JsonObject
				{
					["battleId"] = battleId,
					["questId"] = r["quest_id"],
					["missionId"] = r["mission_id"],
					["helper"] = helper,
					["continueNum"] = 0,
				};
				JsonObject play = QuestPlay(r["quest_id"], r["mission_id"]);
				play["playCount"] = GameState.Long(play, "playCount") + 1;
				return Reply.Ok(BattleData());
			});
			On("GetBattleData", r =>
			{
				if (!(_state.Root["battle"] is JsonObject))
				{
					return Reply.Fail("no_battle");
				}
				return Reply.Ok(BattleData());
			});
			// The battle ends: battle_id (the client's session-key token) holding the running battle's id is a win, anything else a loss.
			// A win pays the mission's early-clear bonuses (getPaidPoint).
			On("EndBattle", r =>
			{
				JsonObject b = _state.Root["battle"] as JsonObject;
				if (b == null)
				{
					return Reply.Fail("no_battle");
				}
				int sentId;
				bool win = Token.SessionInt(r["battle_id"], SessionKeyOf(r), out sentId) && sentId == GameState.Long(b, "battleId");
				long getExp = 0;
				long getMoney = 0;
				long getPaidPoint = 0;
				var got = new JsonArray();
				if (win)
				{
					foreach (JsonNode s in Stages(GameState.Str(b, "missionId")))
					{
						getExp += GameState.Long(s, "exp");
						getMoney += GameState.Long(s, "money");
						long booty = GameState.Long(s, "bootyMonsterId");
						if (booty != 0 && _state.MasterMonster(booty) != null && _state.Monsters.Count < GameState.Long(_state.User, "maxMonster", 100))
						{
							got.Add(_state.MonsterInfo(_state.AddMonster(booty, 1)));
						}
					}
					JsonObject play = QuestPlay(GameState.Str(b, "questId"), GameState.Str(b, "missionId"));
					play["clearCount"] = GameState.Long(play, "clearCount") + 1;
					_state.User["money"] = GameState.Long(_state.User, "money") + getMoney;
					_state.AddUserExp(getExp);
					getPaidPoint = EarlyClearBonus(GameState.Str(b, "questId"), GameState.Str(b, "missionId"));
				}
				_state.User["battleId"] = 0;
				_state.Root.Remove("battle");
				return Reply.Ok(new JsonObject
				{
					["status"] = UserInfo(),
					["getExp"] = getExp,
					["getMoney"] = getMoney,
					["getPaidPoint"] = getPaidPoint,
					["monsterNum"] = got.Count,
					["monsterList"] = got,
					["isMaxFriend"] = _state.Friends.Count >= GameState.Long(_state.User, "maxFriend", 20) ? 1 : 0,
				});
			});
			// Continuing costs paid points, which the stand-in user does not have unless the data file gives some;
			// the shortage is "need_point", the answer ContinueBattle handles. The price the client shows
			// (continue_point) must be StartBattle's; a battle whose continues are limited (continue_limit 1,
			// ContinueBattle.CONTINUE_TYPE_LIMIT: co-op) has StartBattle's continueLimitNum of them.
			On("ContinueBattle", r =>
			{
				JsonObject b = _state.Root["battle"] as JsonObject;
				if (b == null)
				{
					return Reply.Fail("no_battle");
				}
				long cost = GameState.Long(_state.Master, "continuePoint", 5);
				long paid = GameState.Long(_state.User, "paidPoint");
				if (r.Long("continue_point", cost) != cost)
				{
					return new Reply { Info = "invalid_continue_point", Data = new JsonObject { ["paidPoint"] = paid, ["continuePoint"] = cost, ["continueNum"] = GameState.Long(b, "continueNum") } };
				}
				if (r.Long("continue_limit") == 1 && GameState.Long(b, "continueNum") >= GameState.Long(_state.Master, "continueLimitNum", 3))
				{
					return Reply.Fail("continue_limit");
				}
				if (paid < cost)
				{
					return Reply.Fail("need_point");
				}
				_state.User["paidPoint"] = paid - cost;
				b["continueNum"] = GameState.Long(b, "continueNum") + 1;
				return Reply.Ok(new JsonObject { ["paidPoint"] = paid - cost, ["continuePoint"] = cost, ["continueNum"] = GameState.Long(b, "continueNum") });
			});
			On("GetRecoveryStaminaPaidCost", r => Reply.Ok(new JsonObject
			{
				["maxStamina"] = GameState.Long(_state.User, "maxStamina", 20),
				["paidCost"] = GameState.Long(_state.Master, "staminaRecoveryCost", 5),
			}));
			On("BuyRecoveryStamina", r =>
			{
				long cost = GameState.Long(_state.Master, "staminaRecoveryCost", 5);
				long paid = GameState.Long(_state.User, "paidPoint");
				if (paid < cost)
				{
					return Reply.Fail("need_paid_point");
				}
				long max = GameState.Long(_state.User, "maxStamina", 20);
				long before = GameState.Long(_state.User, "nowStamina");
				_state.User["paidPoint"] = paid - cost;
				_state.User["nowStamina"] = Math.Max(before, max);
				_state.User["lastUpdateStaminaDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
				return Reply.Ok(new JsonObject
				{
					["nowStamina"] = Math.Max(before, max),
					["paidPoint"] = paid - cost,
					["recoveryStamina"] = Math.Max(0, max - before),
					["paidCost"] = cost,
					["lastUpdateStaminaDate"] = GameState.Now(),
				});
			});
			// The players who cleared a mission: the users of the data file with it among their "cleared", with the battle's time and their leader.
			On("GetQuestClearUserList", r =>
			{
				var list = new JsonArray();
				foreach (JsonNode u in _state.Arr(_state.Root, "users"))
				{
					JsonNode clear = Cleared(u, r["quest_id"], r["mission_id"]);
					if (clear != null)
					{
						list.Add(new JsonObject
						{
							["gameuserId"] = GameState.Str(u, "gameuserId"),
							["nickname"] = GameState.Str(u, "nickname"),
							["level"] = GameState.Long(u, "level", 1),
							["avatarId"] = GameState.Long(u, "avatarId"),
							["hpBase"] = GameState.Long(u, "hpBase"),
							["battleTime"] = GameState.Dbl(clear, "battleTime"),
							["leader"] = HelperLeader(u),
							["totalPower"] = GameState.Long(u, "totalPower"),
						});
					}
				}
				return Reply.Ok(new JsonObject { ["userNum"] = list.Count, ["userList"] = list });
			});
			// A cleared player's deck: the user's "deck" (slots 1-8, each a monster and its level).
			On("GetQuestClearDeck", r =>
			{
				JsonObject u = KnownUser(r["clear_gameuser_id"], null);
				if (u == null || Cleared(u, r["quest_id"], r["mission_id"]) == null)
				{
					return Reply.Fail("user_not_found");
				}
				var list = new JsonArray();
				foreach (JsonNode d in _state.Arr(u, "deck"))
				{
					JsonObject m = _state.MonsterInfo(new JsonObject { ["id"] = GameState.Long(d, "slot"), ["monsterId"] = GameState.Long(d, "monsterId"), ["level"] = GameState.Long(d, "level", 1) });
					m["uid"] = GameState.Str(u, "gameuserId");
					list.Add(new JsonObject { ["slot"] = GameState.Long(d, "slot"), ["monsterInfo"] = m });
				}
				return Reply.Ok(new JsonObject { ["slotNum"] = list.Count, ["slotList"] = list });
			});
			// The early-clear bonuses of the data file, counted by EndBattle, with whether this user had each.
			On("GetEarlyClearBonusData", r =>
			{
				var list = new JsonArray();
				foreach (JsonNode e in _state.Arr(_state.Root, "earlyClearBonus"))
				{
					list.Add(new JsonObject
					{
						["bonusId"] = GameState.Long(e, "bonusId"),
						["receiveBonus"] = GameState.Long(e, "receiveBonus") != 0,
						["startDate"] = GameState.Date(GameState.Time(e, "startDate")),
						["endDate"] = GameState.Date(GameState.Time(e, "endDate")),
						["firstNum"] = GameState.Long(e, "firstNum"),
						["nowCount"] = GameState.Long(e, "nowCount"),
						["tickerTextBeing"] = GameState.Str(e, "tickerTextBeing"),
						["tickerTextEnd"] = GameState.Str(e, "tickerTextEnd"),
					});
				}
				return Reply.Ok(new JsonObject { ["earlyClearBonusNum"] = list.Count, ["earlyClearBonusList"] = list });
			});
			On("GetFriendUserList", r =>
			{
				var list = new JsonArray();
				foreach (JsonNode f in _state.Friends)
				{
					list.Add(new JsonObject { ["gameuserId"] = GameState.Str(f, "gameuserId"), ["totalPower"] = GameState.Long(f, "totalPower") });
				}
				return Reply.Ok(new JsonObject { ["friendUserList"] = list });
			});
		}

		// ---- monsters ----

		private List<JsonObject> OwnedMonsters(Request r, string key, out string error)
		{
			var list = new List<JsonObject>();
			error = null;
			foreach (long id in r.Ids(key))
			{
				JsonObject m = _state.UserMonster(id);
				if (m == null)
				{
					error = "need_monster";
					return null;
				}
				list.Add(m);
			}
			if (list.Count == 0)
			{
				error = "invalid_param";
				return null;
			}
			return list;
		}

		private bool InDeck(long id)
		{
			for (int d = 0; d < _state.Decks.Count; d++)
			{
				foreach (long x in _state.Deck(d))
				{
					if (x == id) return true;
				}
			}
			return false;
		}

		private void RemoveMonsters(List<JsonObject> list)
		{
			foreach (JsonObject m in list)
			{
				_state.Monsters.Remove(m);
			}
		}

		/// <summary>The exp a monster needs from its level to the next (the level table's "exp", or another column by key); 0 when the table has no row.</summary>
		private long NextLevelExp(long levelUpInfoId, int level, string key = "exp")
		{
			foreach (JsonNode row in _state.Arr(_state.Master, "levelUp"))
			{
				if (GameState.Long(row, "monsterLevelUpInfoId", 1) == levelUpInfoId && GameState.Long(row, "level") == level)
				{
					return GameState.Long(row, key);
				}
			}
			return 0;
		}

		/// <summary>A monster's skill entry of the master (its own skillIdUse, or its master's where -1); null for none.</summary>
		private JsonObject UseSkill(JsonObject m, JsonObject mst)
		{
			long skillId = GameState.Long(m, "skillIdUse", -1);
			if (skillId == -1)
			{
				skillId = mst == null ? 0 : GameState.Long(mst, "skillIdUse");
			}
			foreach (JsonNode s in _state.Arr(_state.Master, "skills"))
			{
				if (GameState.Long(s, "skillId") == skillId)
				{
					return s.AsObject();
				}
			}
			return null;
		}

		/// <summary>A key of a master monster's exParam ("KEY=value|..."); null when it has none.</summary>
		private static string ExParam(JsonObject mst, string key)
		{
			foreach (string item in GameState.Str(mst, "exParam").Split('|'))
			{
				int index = item.IndexOf('=');
				if (index >= 0 && item.Substring(0, index) == key)
				{
					return item.Substring(index + 1);
				}
			}
			return null;
		}

		/// <summary>Whether a material raises the base's arousal, as UserMonsterData.checkCanArousal decides.</summary>
		private static bool CanArousal(JsonObject b, JsonObject bMst, JsonObject m, JsonObject mMst)
		{
			if (GameState.Long(b, "id") == GameState.Long(m, "id") || GameState.Long(m, "favorite") != 0 || bMst == null || mMst == null)
			{
				return false;
			}
			if (GameState.Long(bMst, "arousalMax") == 0 || GameState.Long(b, "arousal") >= GameState.Long(bMst, "arousalMax"))
			{
				return false;
			}
			if ((GameState.Long(mMst, "specialParam") & 0x200) != 0)
			{
				return true;
			}
			long rare;
			if (long.TryParse(ExParam(mMst, "CONBINE_AROUSAL_RARE"), out rare) && rare != 0 && GameState.Long(bMst, "rare") == rare)
			{
				return true;
			}
			string group = ExParam(bMst, "COMBINE_AROUSAL_GROUP_ID");
			if (!string.IsNullOrEmpty(group) && group == ExParam(mMst, "COMBINE_AROUSAL_GROUP_ID"))
			{
				return true;
			}
			return GameState.Long(bMst, "monsterId") == GameState.Long(mMst, "monsterId") && GameState.Long(bMst, "rare") == GameState.Long(mMst, "rare");
		}

		private void RegisterMonster()
		{
			On("SellMonster", r =>
			{
				string error;
				List<JsonObject> list = OwnedMonsters(r, "ids", out error);
				if (list == null)
				{
					return Reply.Fail(error);
				}
				long price = 0;
				foreach (JsonObject m in list)
				{
					if (InDeck(GameState.Long(m, "id")) || GameState.Long(m, "favorite") != 0)
					{
						return Reply.Fail("invalid_param");
					}
					JsonObject mst = _state.MasterMonster(GameState.Long(m, "monsterId"));
					price += mst == null ? 0 : GameState.Long(mst, "salePrice") * GameState.Long(m, "level", 1);
				}
				RemoveMonsters(list);
				_state.User["money"] = GameState.Long(_state.User, "money") + price;
				return Reply.Ok(new JsonObject { ["price"] = price, ["monster"] = MonsterList(_state.Monsters) });
			});
			// Power-up: the materials' combine exp goes to the base, as MonsterCombine reckons it (× 1.5 for a
			// material of the base's attribute; a negative combineExp from rarity, level and cost); it costs
			// 100 × base level per material plus 1% of the materials' accumulated exp (level "total" + exp).
			// Each material whose skill has the base skill's combineType, or that always raises skills, raises
			// the skill a level up to its limitLv; each material that can arouse the base adds its arousal + 1,
			// up to the base's arousalMax.
			On("CombineMonster", r =>
			{
				JsonObject baseMon = _state.UserMonster(r.Long("base_id"));
				string error;
				List<JsonObject> list = OwnedMonsters(r, "ids", out error);
				if (baseMon == null || list == null)
				{
					return Reply.Fail(baseMon == null ? "need_monster" : error);
				}
				JsonObject baseMst = _state.MasterMonster(GameState.Long(baseMon, "monsterId"));
				JsonObject baseSkill = UseSkill(baseMon, baseMst);
				int oldSkillLv = (int)GameState.Long(baseMon, "skillLvUse", 1);
				int skillLv = oldSkillLv;
				int oldArousal = (int)GameState.Long(baseMon, "arousal");
				int arousal = 0;
				long materialExp = 0;
				long exp = 0;
				bool sameAttribute = false;
				foreach (JsonObject m in list)
				{
					if (GameState.Long(m, "id") == GameState.Long(baseMon, "id") || InDeck(GameState.Long(m, "id")))
					{
						return Reply.Fail("invalid_param");
					}
					JsonObject mst = _state.MasterMonster(GameState.Long(m, "monsterId"));
					float attributeBonus = mst != null && baseMst != null && GameState.Long(mst, "attribute") == GameState.Long(baseMst, "attribute") ? 1.5f : 1.0f;
					sameAttribute |= attributeBonus > 1.0f;
					long combineExp = mst == null ? 0 : GameState.Long(mst, "combineExp");
					int rareIndex = mst == null || (GameState.Long(mst, "specialParam") & 4) != 0 ? 0 : (int)Math.Min(Math.Max(0, GameState.Long(mst, "rare")), CombineRare.Length - 1);
					exp += combineExp >= 0 ? (long)(combineExp * attributeBonus)
						: (long)((10.0f * CombineRare[rareIndex] * (GameState.Long(m, "level", 1) * 200f) + GameState.Long(mst, "cost") * 100f) * attributeBonus);
					materialExp += NextLevelExp(mst == null ? 1 : GameState.Long(mst, "monsterLevelUpInfoId", 1), (int)GameState.Long(m, "level", 1), "total") + GameState.Long(m, "exp");
					JsonObject skill = UseSkill(m, mst);
					if (baseSkill != null && skillLv < GameState.Long(baseSkill, "limitLv")
						&& ((skill != null && GameState.Long(skill, "combineType") == GameState.Long(baseSkill, "combineType")) || (mst != null && (GameState.Long(mst, "specialParam") & 0x10) != 0)))
					{
						skillLv++;
					}
					if (CanArousal(baseMon, baseMst, m, mst))
					{
						arousal += (int)GameState.Long(m, "arousal") + 1;
					}
				}
				long cost = (long)(GameState.Long(baseMon, "level", 1) * 100 * list.Count + materialExp * 0.01f);
				long money = GameState.Long(_state.User, "money");
				if (money < cost)
				{
					return Reply.Fail("need_money");
				}
				int oldLevel = (int)GameState.Long(baseMon, "level", 1);
				long oldExp = GameState.Long(baseMon, "exp");
				long newExp = oldExp + exp;
				int limit = baseMst == null ? 1 : (int)GameState.Long(baseMst, "limitLv", 1);
				long levelUpInfoId = baseMst == null ? 1 : GameState.Long(baseMst, "monsterLevelUpInfoId", 1);
				// A monster's exp counts toward its next level, as the client's preview reckons it:
				// each level's "exp" of the level table is spent in turn; at the level cap the rest is cut.
				int newLevel = oldLevel;
				long need;
				while (newLevel < limit && (need = NextLevelExp(levelUpInfoId, newLevel)) > 0 && newExp >= need)
				{
					newExp -= need;
					newLevel++;
				}
				long roundDown = 0;
				if (newLevel >= limit)
				{
					roundDown = newExp;
					newExp = 0;
				}
				baseMon["exp"] = newExp;
				baseMon["level"] = newLevel;
				baseMon["skillLvUse"] = skillLv;
				int newArousal = arousal == 0 ? oldArousal : (int)Math.Min(oldArousal + arousal, GameState.Long(baseMst, "arousalMax"));
				baseMon["arousal"] = newArousal;
				RemoveMonsters(list);
				_state.User["money"] = money - cost;
				return Reply.Ok(new JsonObject
				{
					["monsterDataLevel"] = newLevel,
					["monsterDataExp"] = newExp,
					["monsterDataSkillLvUse"] = skillLv,
					["money"] = money - cost,
					["exp"] = exp,
					["cost"] = cost,
					["diffLevel"] = newLevel - oldLevel,
					["diffExp"] = newExp - oldExp,
					["diffSkillLvUse"] = skillLv - oldSkillLv,
					["roundDownExp"] = roundDown,
					["successExpRate"] = 1.0,
					["successName"] = "succsess",
					["isMaterialMonsterSameAttribute"] = sameAttribute ? 1 : 0,
					["hpPlus"] = GameState.Long(baseMon, "hpPlus"),
					["atkPlus"] = GameState.Long(baseMon, "atkPlus"),
					["defPlus"] = GameState.Long(baseMon, "defPlus"),
					["diffHpPlus"] = 0,
					["diffAtkPlus"] = 0,
					["diffDefPlus"] = 0,
					["arousal"] = newArousal,
					["diffArousal"] = newArousal - oldArousal,
				});
			});
			// Evolution by an entry of the evolution master (combine_info_id): base and materials become the evolved monster.
			On("EvolutionCombineMonster", r =>
			{
				JsonObject baseMon = _state.UserMonster(r.Long("base_id"));
				if (baseMon == null)
				{
					return Reply.Fail("need_monster");
				}
				JsonObject evo = null;
				foreach (JsonNode e in _state.Arr(_state.Master, "evolutionCombine"))
				{
					if (GameState.Long(e, "evolutionCombineInfoId") == r.Long("combine_info_id")) evo = e.AsObject();
				}
				if (evo == null || GameState.Long(evo, "monsterId") != GameState.Long(baseMon, "monsterId"))
				{
					return Reply.Fail("invalid_master_data");
				}
				var materials = new List<JsonObject>();
				foreach (long id in r.Ids("ids"))
				{
					JsonObject m = _state.UserMonster(id);
					if (m == null || id == GameState.Long(baseMon, "id"))
					{
						return Reply.Fail("need_monster");
					}
					materials.Add(m);
				}
				long cost = GameState.Long(evo, "money");
				long money = GameState.Long(_state.User, "money");
				if (money < cost)
				{
					return Reply.Fail("need_money");
				}
				long evoId = GameState.Long(evo, "evoMonsterId");
				JsonObject evoMst = _state.MasterMonster(evoId);
				if (evoMst == null)
				{
					return Reply.Fail("invalid_master_data");
				}
				RemoveMonsters(materials);
				baseMon["monsterId"] = evoId;
				baseMon["level"] = 1;
				baseMon["exp"] = 0;
				baseMon["skillIdLeader"] = GameState.Long(evoMst, "skillIdLeader");
				_state.AddLibrary(evoId);
				_state.User["money"] = money - cost;
				var deleted = new List<string>();
				foreach (JsonObject m in materials) deleted.Add(GameState.Long(m, "id").ToString());
				return Reply.Ok(new JsonObject
				{
					["evo_monster_id"] = evoId,
					["evo_monster_data_level"] = 1,
					["evo_monster_data_exp"] = 0,
					["evo_monster_data_skill_id_leader"] = GameState.Long(evoMst, "skillIdLeader"),
					["evo_monster_data_skill_id_use"] = GameState.Long(baseMon, "skillIdUse", -1),
					["evo_monster_data_skill_lv_use"] = GameState.Long(baseMon, "skillLvUse", 1),
					["evo_monster_data_skill_exp_use"] = GameState.Long(baseMon, "skillExpUse"),
					["money"] = money - cost,
					["cost"] = cost,
					["delete_monster_ids"] = string.Join(",", deleted),
				});
			});
			// Favourite flag: ids with status 1 (on) or 0 (off).
			On("RegisterFavoriteMonster", r =>
			{
				bool on = r.Long("status") != 0;
				var changed = new JsonArray();
				foreach (long id in r.Ids("ids"))
				{
					JsonObject m = _state.UserMonster(id);
					if (m != null && (GameState.Long(m, "favorite") != 0) != on)
					{
						m["favorite"] = on ? 1 : 0;
						changed.Add(id);
					}
				}
				return Reply.Ok(new JsonObject { ["changeNum"] = changed.Count, ["changeList"] = changed });
			});
			On("GetExtensionMaxMonsterPaidCost", r => Reply.Ok(new JsonObject
			{
				["paidCost"] = GameState.Long(_state.Master, "extensionCost", 5) * Math.Max(1, r.Long("extension_count", 1)),
				["limitMaxMonster"] = GameState.Long(_state.Master, "limitMaxMonster", 500),
			}));
			On("BuyExtensionMaxMonster", r =>
			{
				long count = Math.Max(1, r.Long("extension_count", 1));
				long cost = GameState.Long(_state.Master, "extensionCost", 5) * count;
				long paid = GameState.Long(_state.User, "paidPoint");
				if (paid < cost)
				{
					return Reply.Fail("need_paid_point");
				}
				long limit = GameState.Long(_state.Master, "limitMaxMonster", 500);
				long max = Math.Min(limit, GameState.Long(_state.User, "maxMonster", 100) + count);
				_state.User["paidPoint"] = paid - cost;
				_state.User["maxMonster"] = max;
				return Reply.Ok(new JsonObject { ["maxMonster"] = max, ["paidPoint"] = paid - cost, ["extensionCount"] = count, ["paidCost"] = cost, ["limitMaxMonster"] = limit });
			});
		}

		// ---- gacha ----

		private JsonObject MasterGacha(long gachaId)
		{
			foreach (JsonNode g in _state.Arr(_state.Master, "gacha"))
			{
				if (GameState.Long(g, "gachaId") == gachaId) return g.AsObject();
			}
			return null;
		}

		/// <summary>The gacha "one more" draws, as GetGachaList lists it: a step gacha's next step, else the same gacha; none after a type 4 gacha.</summary>
		private JsonObject NextGachaInfo(JsonObject g)
		{
			if (GameState.Long(g, "type") == 4)
			{
				return null;
			}
			long next = GameState.Long(g, "gachaId");
			string group = GameState.Str(g, "stepGroup");
			foreach (JsonNode s in _state.Arr(_state.Master, "gacha"))
			{
				if (group.Length != 0 && GameState.Str(s, "stepGroup") == group && GameState.Long(s, "stepNumber") == GameState.Long(g, "stepNumber") + 1) next = GameState.Long(s, "gachaId");
			}
			foreach (JsonNode info in GachaListData()["gachaList"].AsArray())
			{
				if (GameState.Long(info, "gachaId") == next) return info.DeepClone().AsObject();
			}
			return null;
		}

		/// <summary>What the user holds of a gacha's cost: friend points (costType 0), paid points (1) or the gacha's ticket (2); -1 for another cost.</summary>
		private long GachaBalance(JsonObject g)
		{
			switch (GameState.Long(g, "costType"))
			{
				case 0: return GameState.Long(_state.User, "freePoint");
				case 1: return GameState.Long(_state.User, "paidPoint");
				case 2: return GameState.Long(UserTicket(GameState.Long(g, "ticketId")), "stockCount");
				default: return -1;
			}
		}

		private void PayGacha(JsonObject g, long left)
		{
			switch (GameState.Long(g, "costType"))
			{
				case 0: _state.User["freePoint"] = left; break;
				case 1: _state.User["paidPoint"] = left; break;
				case 2: UserTicket(GameState.Long(g, "ticketId"))["stockCount"] = left; break;
			}
		}

		/// <summary>The user's count of a gacha ticket (the data file's gachaTickets), added at 0 when the user holds none.</summary>
		private JsonObject UserTicket(long ticketId)
		{
			foreach (JsonNode t in _state.Arr(_state.Root, "gachaTickets"))
			{
				if (GameState.Long(t, "ticketId") == ticketId) return t.AsObject();
			}
			var held = new JsonObject { ["ticketId"] = ticketId, ["stockCount"] = 0 };
			_state.Arr(_state.Root, "gachaTickets").Add(held);
			return held;
		}

		/// <summary>The rewards of count draws, each picked by ratio; null when the gacha's ratios add up to nothing.</summary>
		private JsonArray DrawRewards(JsonObject g, int count)
		{
			JsonArray rewards = _state.Arr(g, "gachaRewardList");
			long total = 0;
			foreach (JsonNode rw in rewards) total += GameState.Long(rw, "ratio");
			if (total <= 0)
			{
				return null;
			}
			var drawn = new JsonArray();
			for (int i = 0; i < count; i++)
			{
				long pick = (long)(_random.NextDouble() * total);
				JsonNode chosen = rewards[rewards.Count - 1];
				foreach (JsonNode rw in rewards)
				{
					pick -= GameState.Long(rw, "ratio");
					if (pick < 0) { chosen = rw; break; }
				}
				drawn.Add(chosen.DeepClone());
			}
			return drawn;
		}

		/// <summary>
		/// A draw's answer (GachaResultList): its monsters, put in the box when kept (else id 0, still pending), the balance of the
		/// gacha's cost, and its retries.
		/// </summary>
		private JsonObject GachaResult(JsonObject g, JsonArray drawn, bool keep, long retryCount, JsonObject next)
		{
			var results = new JsonArray();
			var rewardIds = new JsonArray();
			foreach (JsonNode rw in drawn)
			{
				rewardIds.Add(GameState.Long(rw, "rewardId"));
				JsonNode info = rw["monsterInfo"];
				JsonObject m = keep ? _state.AddMonster(GameState.Long(info, "monsterId"), (int)GameState.Long(info, "level", 1), (int)GameState.Long(info, "skillIdUse", -1), (int)GameState.Long(info, "skillLvUse", 1)) : null;
				results.Add(new JsonObject
				{
					["id"] = m == null ? 0 : GameState.Long(m, "id"),
					["monsterId"] = GameState.Long(info, "monsterId"),
					["skillIdLeader"] = GameState.Long(_state.MasterMonster(GameState.Long(info, "monsterId")), "skillIdLeader"),
					["skillIdUse"] = GameState.Long(info, "skillIdUse", -1),
					["skillLvUse"] = GameState.Long(info, "skillLvUse", 1),
					["level"] = GameState.Long(info, "level", 1),
					["exp"] = 0,
					["favorite"] = false,
					["createDate"] = GameState.Now(),
					["uid"] = GameState.Str(_state.User, "gameuserId"),
				});
			}
			return new JsonObject
			{
				["point"] = GachaBalance(g),
				["gachaNum"] = results.Count,
				["gachaList"] = results,
				["gachaId"] = GameState.Long(g, "gachaId"),
				["rewardTableId"] = GameState.Str(g, "rewardTableId"),
				["rewardIds"] = rewardIds,
				["discountUserCount"] = 0,
				["maxRetryCount"] = GameState.Long(g, "maxRetryCount"),
				["retryCount"] = retryCount,
				["costType"] = GameState.Long(g, "costType"),
				["nextGachaInfo"] = next,
				["userStockCount"] = GameState.Long(g, "userStockCount", -1),
			};
		}

		private void RegisterGacha()
		{
			On("GetGachaDrawList", r =>
			{
				JsonObject g = MasterGacha(r.Long("gacha_id"));
				if (g == null)
				{
					return Reply.Fail("gacha_data_not_found");
				}
				var list = new JsonArray();
				long total = 0;
				foreach (JsonNode rw in _state.Arr(g, "gachaRewardList")) total += GameState.Long(rw, "ratio");
				foreach (JsonNode rw in _state.Arr(g, "gachaRewardList"))
				{
					if (GameState.Long(rw, "type") == 4)
					{
						list.Add(new JsonObject
						{
							["monsterId"] = GameState.Long(rw["monsterInfo"], "monsterId"),
							["rate"] = total == 0 ? 0.0 : (double)GameState.Long(rw, "ratio") / total,
						});
					}
				}
				return Reply.Ok(new JsonObject { ["isViewDrawRate"] = 1, ["drawList"] = list, ["drawNum"] = list.Count });
			});
			// A draw: the cost by costType (0 friend points, 1 paid points, 2 the gacha's ticket), then monsters by ratio. A gacha with
			// retries (maxRetryCount) keeps its draw pending (the user's retryGacha): its monsters join the box when it is kept.
			On("AlphaGacha", r =>
			{
				JsonObject g = MasterGacha(r.Long("gacha_id"));
				if (g == null)
				{
					return Reply.Fail("gacha_data_not_found");
				}
				long cost = GameState.Long(g, "cost");
				long have = GachaBalance(g);
				if (have < 0 || have < cost)
				{
					return Reply.Fail("cost_short");
				}
				int count = (int)Math.Max(1, GameState.Long(g, "dischargeNumber", 1));
				if (_state.Monsters.Count + count > GameState.Long(_state.User, "maxMonster", 100))
				{
					return Reply.Fail("space_short");
				}
				JsonArray drawn = DrawRewards(g, count);
				if (drawn == null)
				{
					return Reply.Fail("rarity_data_not_found");
				}
				PayGacha(g, have - cost);
				bool retries = GameState.Long(g, "maxRetryCount") > 0;
				if (retries)
				{
					_state.Root["retryGacha"] = new JsonObject { ["gachaId"] = GameState.Long(g, "gachaId"), ["retryCount"] = 0, ["drawn"] = drawn };
				}
				return Reply.Ok(GachaResult(g, drawn, !retries, 0, NextGachaInfo(g)));
			});
			// The pending draw of a gacha with retries, as its last answer held it; no_retry when none is pending. The retry answers
			// hold no nextGachaInfo: SummonTop takes the next gacha from AlphaGacha's answer and the kept one's, and resumes a retry
			// with no gacha selected, where initDispResult would read the step of the selected one.
			On("GetRetryGacha", r =>
			{
				JsonObject pending = _state.Root["retryGacha"] as JsonObject;
				JsonObject g = pending == null ? null : MasterGacha(GameState.Long(pending, "gachaId"));
				if (g == null)
				{
					return Reply.Fail("no_retry");
				}
				return Reply.Ok(GachaResult(g, pending["drawn"].AsArray(), false, GameState.Long(pending, "retryCount"), null));
			});
			// A retry: the pending draw drawn again, while retry_count matches the count so far and retries are left.
			On("GetNextRetryGacha", r =>
			{
				JsonObject pending = _state.Root["retryGacha"] as JsonObject;
				JsonObject g = pending == null ? null : MasterGacha(GameState.Long(pending, "gachaId"));
				if (g == null)
				{
					return Reply.Fail("no_retry");
				}
				long retries = GameState.Long(pending, "retryCount");
				if (r.Long("retry_count", -1) != retries)
				{
					return Reply.Fail("mismatch_count");
				}
				if (retries >= GameState.Long(g, "maxRetryCount"))
				{
					return Reply.Fail("no_retry");
				}
				pending["drawn"] = DrawRewards(g, pending["drawn"].AsArray().Count);
				pending["retryCount"] = retries + 1;
				return Reply.Ok(GachaResult(g, pending["drawn"].AsArray(), false, retries + 1, null));
			});
			// The pending draw kept: its monsters join the box, answered with their ids (the client adds them as answered).
			On("SelectRetryGacha", r =>
			{
				JsonObject pending = _state.Root["retryGacha"] as JsonObject;
				JsonObject g = pending == null ? null : MasterGacha(GameState.Long(pending, "gachaId"));
				if (g == null)
				{
					return Reply.Fail("no_retry");
				}
				if (r.Long("retry_count", -1) != GameState.Long(pending, "retryCount"))
				{
					return Reply.Fail("mismatch_count");
				}
				_state.Root.Remove("retryGacha");
				return Reply.Ok(GachaResult(g, pending["drawn"].AsArray(), true, GameState.Long(pending, "retryCount"), NextGachaInfo(g)));
			});
			On("GetGachaNews", r => NewsReply(r, "gachaNews", n => true));
		}

		// News of a master list, each message as the client's GetNews.Decode reads it ("size:" and gzip in Base64).
		private Reply NewsReply(Request r, string key, Func<JsonNode, bool> shown)
		{
			var list = new JsonArray();
			var ids = new List<string>();
			foreach (JsonNode n in _state.Arr(_state.Master, key))
			{
				if (!shown(n))
				{
					continue;
				}
				JsonObject news = n.DeepClone().AsObject();
				byte[] text = Encoding.UTF8.GetBytes(GameState.Str(n, "message"));
				var packed = new MemoryStream();
				using (var gzip = new GZipStream(packed, CompressionMode.Compress))
				{
					gzip.Write(text, 0, text.Length);
				}
				news["message"] = text.Length + ":" + Convert.ToBase64String(packed.ToArray());
				news["order"] = list.Count;
				news["endDate"] = GameState.Date(DateTime.UtcNow.AddDays(30));
				list.Add(news);
				ids.Add(GameState.Str(n, "newsId"));
			}
			if (list.Count == 0)
			{
				return Reply.Fail("no_message");
			}
			if (r["news_ids"] == string.Join("*", ids))
			{
				return Reply.Fail("no_update");
			}
			return Reply.Ok(new JsonObject { ["newsNum"] = list.Count, ["newsList"] = list });
		}

		// ---- friends and mail ----

		private JsonObject FriendInfo(JsonNode f)
		{
			return new JsonObject
			{
				["gameuserId"] = GameState.Str(f, "gameuserId"),
				["status"] = GameState.Long(f, "status", 1),
				["flag"] = GameState.Long(f, "flag"),
				["intimacy"] = GameState.Long(f, "intimacy"),
				["viewUserUid"] = GameState.Str(f, "viewUserUid"),
				["nickname"] = GameState.Str(f, "nickname"),
				["level"] = GameState.Long(f, "level", 1),
				["avatarId"] = GameState.Long(f, "avatarId"),
				["updateDate"] = GameState.Now(),
				["leader"] = _state.FriendMonsterInfo(GameState.Long(f, "leaderMonsterId"), (int)GameState.Long(f, "leaderLevel", 1)),
				["lastLoginDate"] = GameState.Now(),
				["totalPower"] = GameState.Long(f, "totalPower"),
			};
		}

		/// <summary>
		/// A user known to the stand-in (the others in the data file), by gameuser id or view uid.
		/// </summary>
		private JsonObject KnownUser(string gameuserId, string viewUid)
		{
			foreach (JsonNode u in _state.Arr(_state.Root, "users"))
			{
				if ((gameuserId != null && GameState.Str(u, "gameuserId") == gameuserId) || (viewUid != null && GameState.Str(u, "viewUserUid") == viewUid))
				{
					return u.AsObject();
				}
			}
			return null;
		}

		/// <summary>Another device's account by its player's gameuser id; null when none.</summary>
		private GameState Device(string gameuserId)
		{
			foreach (GameState s in Everyone)
			{
				if (s != _state && gameuserId == GameState.Str(s.User, "gameuserId")) return s;
			}
			return null;
		}

		/// <summary>A user of the data file, else a device's player (this one's or another's), by id or uid; null when none.</summary>
		private JsonObject AnyUser(string gameuserId, string viewUid)
		{
			JsonObject u = KnownUser(gameuserId, viewUid);
			foreach (GameState s in Everyone)
			{
				if (u == null && ((gameuserId != null && gameuserId == GameState.Str(s.User, "gameuserId")) || (viewUid != null && viewUid == GameState.Str(s.User, "viewUserUid"))))
				{
					u = new JsonObject
					{
						["gameuserId"] = GameState.Str(s.User, "gameuserId"),
						["viewUserUid"] = GameState.Str(s.User, "viewUserUid"),
						["avatarId"] = GameState.Long(s.User, "avatarId"),
						["nickname"] = GameState.Str(s.User, "nickname"),
						["level"] = GameState.Long(s.User, "level", 1),
						["totalPower"] = GameState.Long(s.User, "totalPower"),
					};
				}
			}
			return u;
		}

		private JsonObject MailById(long id)
		{
			foreach (JsonNode m in _state.Mails)
			{
				if (GameState.Long(m, "mailDataId") == id) return m.AsObject();
			}
			return null;
		}

		private void RegisterFriend()
		{
			On("InitializeFriend", r => Reply.Ok(FriendTop()));
			On("GetFriendList", r =>
			{
				var list = new JsonArray();
				foreach (JsonNode f in _state.Friends)
				{
					list.Add(FriendInfo(f));
				}
				return Reply.Ok(new JsonObject { ["friendNum"] = list.Count, ["friendList"] = list });
			});
			On("UpdateFriendFlag", r =>
			{
				foreach (JsonNode f in _state.Friends)
				{
					f["flag"] = 0;
				}
				return Reply.Ok(Empty());
			});
			On("SearchUserFromUid", r =>
			{
				string uid = r["user_uid"];
				// A device's own user, or another device's (the takeover's source, found from the title).
				JsonObject u = AnyUser(null, uid);
				if (u == null)
				{
					return Reply.Fail("not_found");
				}
				return Reply.Ok(new JsonObject
				{
					["gameuserId"] = GameState.Str(u, "gameuserId"),
					["viewUserUid"] = GameState.Str(u, "viewUserUid"),
					["avatarId"] = GameState.Long(u, "avatarId"),
					["nickname"] = GameState.Str(u, "nickname"),
					["level"] = GameState.Long(u, "level", 1),
					["updateDate"] = GameState.Now(),
					["leader"] = _state.FriendMonsterInfo(GameState.Long(u, "leaderMonsterId", 1), (int)GameState.Long(u, "leaderLevel", 1)),
					["lastLoginDate"] = GameState.Now(),
					["totalPower"] = GameState.Long(u, "totalPower"),
				});
			});
			// A request to a known user (or another device's, a co-op partner): it waits (status 2) until that user
			// answers; another device's player gets it among its requests (status 3) to answer in its friend menu.
			On("RequestFriend", r =>
			{
				string id = r["gameuser_id"];
				JsonObject f = _state.Friend(id);
				if (f != null)
				{
					long status = GameState.Long(f, "status", 1);
					return Reply.Fail(status == 1 ? "friend_status_friend" : status == 2 ? "friend_status_waiting" : "friend_status_request");
				}
				JsonObject u = AnyUser(id, null);
				if (u == null)
				{
					return Reply.Fail("user_not_found");
				}
				if (_state.Friends.Count >= GameState.Long(_state.User, "maxFriend", 20))
				{
					return Reply.Fail("max_value");
				}
				JsonObject n = u.DeepClone().AsObject();
				n["status"] = 2;
				_state.Friends.Add(n);
				GameState to = Device(id);
				if (to != null && to.Friend(MyId) == null)
				{
					JsonObject me = AnyUser(MyId, null);
					me["status"] = 3;
					to.Friends.Add(me);
				}
				return Reply.Ok(Empty());
			});
			// An answer to a request (status 3): consent 1 makes a friend, else the request goes; so with the sender's
			// waiting entry when the sender is another device's player.
			On("ReplyRequestFriend", r =>
			{
				bool consent = r.Long("consent") == 1;
				string id = r["gameuser_id"];
				var targets = new List<JsonNode>();
				foreach (JsonNode f in _state.Friends)
				{
					if (GameState.Long(f, "status", 1) == 3 && (id.Length == 0 || GameState.Str(f, "gameuserId") == id)) targets.Add(f);
				}
				if (targets.Count == 0)
				{
					return Reply.Fail("no_request");
				}
				foreach (JsonNode f in targets)
				{
					if (consent) f["status"] = 1; else _state.Friends.Remove(f);
					GameState from = Device(GameState.Str(f, "gameuserId"));
					JsonObject mine = from == null ? null : from.Friend(MyId);
					if (mine == null) continue;
					if (consent) mine["status"] = 1; else from.Friends.Remove(mine);
				}
				return Reply.Ok(Empty());
			});
			On("FriendRelease", r =>
			{
				JsonObject f = _state.Friend(r["gameuser_id"]);
				if (f == null)
				{
					return Reply.Fail("user_not_found");
				}
				_state.Friends.Remove(f);
				return Reply.Ok(Empty());
			});
			// The gift box: one present to a friend (every level reaches presentBorderLevel 1, FriendTop); then presentStatus is 1.
			On("FriendPresent", r =>
			{
				JsonObject f = _state.Friend(r["present_user_id"]);
				if (f == null)
				{
					return Reply.Fail("user_not_found");
				}
				if (GameState.Long(_state.User, "presentStatus") != 0)
				{
					return Reply.Fail("already_register");
				}
				_state.User["presentStatus"] = 1;
				return Reply.Ok(Empty());
			});
			// The friend points others' battles with this user as helper earned since it was last asked (the data
			// file's helperProfit, already in the user's free points), told once.
			On("GetHelperProfit", r =>
			{
				JsonObject profit = _state.Root["helperProfit"] as JsonObject;
				if (profit == null || GameState.Long(profit, "freePoint") == 0)
				{
					return Reply.Fail("no_profit");
				}
				_state.Root.Remove("helperProfit");
				return Reply.Ok(profit);
			});

			On("GetMailList", r =>
			{
				var list = new JsonArray();
				foreach (JsonNode m in _state.Mails)
				{
					list.Add(new JsonObject
					{
						["mailDataId"] = GameState.Long(m, "mailDataId"),
						["gameuserId"] = GameState.Str(m, "gameuserId"),
						["type"] = GameState.Long(m, "type"),
						["status"] = GameState.Long(m, "status"),
						["subject"] = GameState.Str(m, "subject"),
						["createDate"] = GameState.Now(),
						["nickname"] = GameState.Str(m, "nickname"),
						["level"] = GameState.Long(m, "level", 1),
						["avatarId"] = GameState.Long(m, "avatarId"),
						["monsterId"] = GameState.Long(m, "monsterId"),
					});
				}
				return Reply.Ok(new JsonObject { ["mailNum"] = list.Count, ["mailList"] = list });
			});
			On("GetMailMessageData", r =>
			{
				var list = new JsonArray();
				foreach (long id in r.Ids("ids"))
				{
					JsonObject m = MailById(id);
					if (m != null)
					{
						list.Add(new JsonObject { ["mailDataId"] = id, ["gameuserId"] = GameState.Str(m, "gameuserId"), ["message"] = GameState.Str(m, "message"), ["createDate"] = GameState.Now() });
					}
				}
				if (list.Count == 0)
				{
					return Reply.Fail("no_message");
				}
				return Reply.Ok(new JsonObject { ["mailMessageDataNum"] = list.Count, ["mailMessageDataList"] = list });
			});
			On("UpdateMailStatus", r =>
			{
				long status = r.Long("status", 1);
				foreach (long id in r.Ids("ids"))
				{
					JsonObject m = MailById(id);
					if (m != null) m["status"] = status;
				}
				return Reply.Ok(Empty());
			});
			// A mail whose present is not yet received stays.
			On("DeleteMail", r =>
			{
				foreach (long id in r.Ids("ids"))
				{
					JsonObject m = MailById(id);
					if (m != null && m["attachment"] != null && GameState.Long(m, "accepted") == 0)
					{
						return Reply.Fail("attachment_data_found");
					}
				}
				foreach (long id in r.Ids("ids"))
				{
					JsonObject m = MailById(id);
					if (m != null) _state.Mails.Remove(m);
				}
				return Reply.Ok(Empty());
			});
			// Presents: each mail's attachment (type 1 paid points, 2 free points, 3 money, 4 monster) goes to the user once.
			On("AcceptMailAttachmentData", r =>
			{
				var list = new JsonArray();
				foreach (long id in r.Ids("ids"))
				{
					JsonObject m = MailById(id);
					JsonObject a = m == null ? null : m["attachment"] as JsonObject;
					if (a == null || GameState.Long(m, "accepted") != 0)
					{
						continue;
					}
					long type = GameState.Long(a, "type");
					long point = GameState.Long(a, "point");
					JsonNode monsterData = null;
					if (type == 2) _state.User["freePoint"] = GameState.Long(_state.User, "freePoint") + point;
					else if (type == 1) _state.User["paidPoint"] = GameState.Long(_state.User, "paidPoint") + point;
					else if (type == 3) _state.User["money"] = GameState.Long(_state.User, "money") + point;
					else if (type == 4)
					{
						if (_state.Monsters.Count >= GameState.Long(_state.User, "maxMonster", 100))
						{
							return Reply.Fail("space_short");
						}
						monsterData = _state.MonsterInfo(_state.AddMonster(GameState.Long(a, "monsterId"), (int)GameState.Long(a, "level", 1)));
					}
					m["accepted"] = 1;
					m["status"] = 1;
					list.Add(new JsonObject
					{
						["mailAttachmentDataId"] = id,
						["mailDataId"] = id,
						["gameuserId"] = GameState.Str(m, "gameuserId"),
						["data"] = a.ToJsonString(),
						["createDate"] = GameState.Now(),
						["monsterData"] = monsterData,
					});
				}
				if (list.Count == 0)
				{
					return Reply.Fail("data_not_found");
				}
				return Reply.Ok(new JsonObject { ["mailAttachmentDataNum"] = list.Count, ["mailAttachmentDataList"] = list });
			});
			// Sent mail goes to the addressee's mailbox, kept with that user of the data file (no one plays them).
			On("SendMail", r =>
			{
				JsonObject to = KnownUser(r["to"], null);
				if (to == null)
				{
					return Reply.Fail("user_not_found");
				}
				_state.Arr(to, "mails").Add(new JsonObject
				{
					["mailDataId"] = _state.NextId("nextMailDataId"),
					["gameuserId"] = GameState.Str(_state.User, "gameuserId"),
					["type"] = 3,
					["status"] = 0,
					["subject"] = r["subject"],
					["message"] = r["message"],
					["nickname"] = GameState.Str(_state.User, "nickname"),
					["level"] = GameState.Long(_state.User, "level", 1),
					["avatarId"] = GameState.Long(_state.User, "avatarId"),
				});
				return Reply.Ok(Empty());
			});
		}

		// ---- the rest ----

		// MonsterCombine's rarity coefficients (RE) for a negative combineExp.
		private static readonly float[] CombineRare = { 1.5f, 0.3f, 0.5f, 1.5f, 1.8f, 2.1f, 2.4f, 2.8f, 3.2f, 5f, 10f, 15f };
		// The login counts and the bonus tables they index: total (bonus type 1) and continued (2) login days.
		private static readonly string[] LoginCounts = { "totalLoginCount", "continueLoginCount" };
		private static readonly string[] LoginTables = { "total", "continue" };

		// The login counts, the bonuses given now, the stamp card and the next total and continued bonuses (type 1, 2) to come.
		private JsonObject LoginBonusInfo(JsonArray bonus, long stampGet)
		{
			var next = new JsonArray();
			for (int i = 0; i < 2; i++)
			{
				long days = GameState.Long(_state.Root, LoginCounts[i]);
				foreach (JsonNode entry in _state.Arr(LoginBonusTable, LoginTables[i]))
				{
					if (GameState.Long(entry, "days") > days)
					{
						next.Add(new JsonObject { ["type"] = i + 1, ["list"] = entry["list"].DeepClone(), ["afterDays"] = GameState.Long(entry, "days") - days });
						break;
					}
				}
			}
			return new JsonObject
			{
				["totalLoginCount"] = GameState.Long(_state.Root, "totalLoginCount"),
				["continueLoginCount"] = GameState.Long(_state.Root, "continueLoginCount"),
				["loginStampCount"] = GameState.Long(_state.Root, "loginStampCount"),
				["loginStampGetCount"] = stampGet,
				["bonus"] = bonus,
				["loginStampPrizeList"] = _state.Arr(LoginBonusTable, "stamp").DeepClone(),
				["nextBonus"] = next,
			};
		}

		private JsonObject LoginBonusTable
		{
			get { return _state.Master["loginBonus"] as JsonObject ?? new JsonObject(); }
		}

		// One bonus (type 1 total, 2 continued, 3 stamp) of the prizes given; each prize goes to the user
		// (type 1 monster box, 3 money, 4 paid points, 5 free points).
		private void GiveLoginBonus(JsonArray bonus, int type, JsonArray list)
		{
			string[] fields = { null, "maxMonster", null, "money", "paidPoint", "freePoint" };
			foreach (JsonNode prize in list)
			{
				long kind = GameState.Long(prize, "type");
				if (kind < fields.Length && fields[kind] != null)
				{
					_state.User[fields[kind]] = GameState.Long(_state.User, fields[kind]) + GameState.Long(prize, "count");
				}
			}
			bonus.Add(new JsonObject { ["type"] = type, ["list"] = list.DeepClone() });
		}

		private void RegisterOther()
		{
			// Counts login days; the first login of a day earns the bonus table's entries for the total and the
			// continued login days ("days") and the stamp card's next stamp (the card starts again when full).
			On("LoginBonus", r =>
			{
				string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
				string last = GameState.Str(_state.Root, "lastLoginDay");
				var bonus = new JsonArray();
				if (last == today)
				{
					return Reply.Ok(LoginBonusInfo(bonus, 0));
				}
				bool yesterday = last == DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd");
				_state.Root["totalLoginCount"] = GameState.Long(_state.Root, "totalLoginCount") + 1;
				_state.Root["continueLoginCount"] = yesterday ? GameState.Long(_state.Root, "continueLoginCount") + 1 : 1;
				_state.Root["lastLoginDay"] = today;
				for (int i = 0; i < 2; i++)
				{
					foreach (JsonNode entry in _state.Arr(LoginBonusTable, LoginTables[i]))
					{
						if (GameState.Long(entry, "days") == GameState.Long(_state.Root, LoginCounts[i]))
						{
							GiveLoginBonus(bonus, i + 1, entry["list"].AsArray());
						}
					}
				}
				JsonArray card = _state.Arr(LoginBonusTable, "stamp");
				if (card.Count == 0)
				{
					return Reply.Ok(LoginBonusInfo(bonus, 0));
				}
				long stamps = GameState.Long(_state.Root, "loginStampCount") % card.Count + 1;
				_state.Root["loginStampCount"] = stamps;
				GiveLoginBonus(bonus, 3, new JsonArray(card[(int)stamps - 1].DeepClone()));
				return Reply.Ok(LoginBonusInfo(bonus, 1));
			});
			On("GetLoginBonusInfo", r => Reply.Ok(LoginBonusInfo(new JsonArray(), 0)));
			// The news of the menus type_flag names (bit 1 << "menu"): no_message when there is none, no_update when
			// the client's news_ids are the same.
			On("GetNews", r => NewsReply(r, "news", n => (r.Long("type_flag") & (1L << (int)GameState.Long(n, "menu"))) != 0));
			// An achievement's reward: reward_mode 1 takes a cleared mission (status 1 or 101) to received (2)
			// and gives the user its prizes (the mission's attachData, prize ids joined by '*'; types as
			// for mail presents); reward_mode 0 only marks a mission whose condition is met as cleared.
			On("AcceptAchievementMission", r =>
			{
				long id = r.Long("achievement_id");
				long mode = r.Long("reward_mode");
				JsonObject status = null;
				foreach (JsonNode n in _state.Arr(_state.Achievements, "statuses"))
				{
					if (GameState.Long(n, "achievementId") == id) status = n.AsObject();
				}
				JsonObject mission = null;
				foreach (JsonNode n in _state.Arr(_state.Master, "achievementMission"))
				{
					if (GameState.Long(n, "id") == id) mission = n.AsObject();
				}
				long now = GameState.Long(status, "status");
				if (status == null || mission == null || (now != 1 && now != 101) || (mode == 0 && now != 101))
				{
					return Reply.Fail("invalid_state");
				}
				JsonArray prizes = null;
				if (mode == 1)
				{
					prizes = new JsonArray();
					foreach (string prizeId in GameState.Str(mission, "attachData").Split('*'))
					{
						foreach (JsonNode p in _state.Arr(_state.Master, "managementPrize"))
						{
							if (GameState.Long(p, "prizeId").ToString() != prizeId) continue;
							string data = GameState.Str(p, "data");
							JsonNode d = JsonNode.Parse(data);
							long type = GameState.Long(d, "type");
							long point = GameState.Long(d, "point");
							if (type == 1) _state.User["paidPoint"] = GameState.Long(_state.User, "paidPoint") + point;
							else if (type == 2) _state.User["freePoint"] = GameState.Long(_state.User, "freePoint") + point;
							else if (type == 3) _state.User["money"] = GameState.Long(_state.User, "money") + point;
							else if (type == 4) _state.AddMonster(GameState.Long(d, "monsterId"), (int)GameState.Long(d, "level", 1));
							prizes.Add(data);
						}
					}
				}
				status["status"] = mode == 1 ? 2 : 1;
				return Reply.Ok(new JsonObject
				{
					["achievementId"] = id,
					["rewardMode"] = mode,
					["isAccept"] = mode == 1,
					["prizeNum"] = prizes == null ? 0 : prizes.Count,
					["prizeList"] = prizes,
				});
			});

			// Billing: the master's products, on sale from a day ago for a month; a known product may
			// be prepaid, and nothing is ever paid.
			On("GetPaymentProductList", r =>
			{
				var data = new JsonArray();
				foreach (JsonNode p in _state.Arr(_state.Master, "products"))
				{
					JsonObject d = p.DeepClone().AsObject();
					d["start_date"] = GameState.Date(DateTime.UtcNow.AddDays(-1));
					d["end_date"] = GameState.Date(DateTime.UtcNow.AddDays(30));
					d["create_date"] = GameState.Date(DateTime.UtcNow.AddDays(-1));
					data.Add(new JsonObject { ["detail"] = new JsonArray(d) });
				}
				// The products' extras (badge, bonus) are the sale's products of the seed.
				JsonArray ex = Dated("saleProducts");
				return Reply.Ok(new JsonObject
				{
					["data"] = data,
					["exDataNum"] = ex.Count,
					["exDataList"] = ex,
					["limitedBonusNum"] = 0,
					["limitedBonusList"] = new JsonArray(),
				});
			});
			On("Prepayment", r =>
			{
				foreach (JsonNode p in _state.Arr(_state.Master, "products"))
				{
					if (GameState.Str(p, "product_id") == r["product_id"]) return Reply.Ok(Empty());
				}
				return Reply.Fail("unknown_productid");
			});
			On("PaymentGoogle", r => Reply.Fail("unknown_productid"));
		}
	}
}
