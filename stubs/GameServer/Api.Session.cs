// Stand-in game server: session, account, master data and user data APIs.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed partial class Api
	{
		private void RegisterSession()
		{
			// Login: the one registered user, by gameuser_id and password.
			On("Login", r =>
			{
				if (r["gameuser_id"] != GameState.Str(_state.Account, "gameuser_id") || r["password"] != GameState.Str(_state.Account, "password"))
				{
					return Reply.Fail("not_found");
				}
				_state.SessionId = NewKey();
				_state.SessionId2 = NewKey();
				_state.SessionKey = NewKey();
				_state.UpdateStamina();
				return new Reply { IsLogin = true, Data = Empty() };
			});
			On("Relogin", r =>
			{
				if (_state.SessionId.Length == 0 || r["session_id"] != _state.SessionId || r["session_id2"] != _state.SessionId2)
				{
					return Reply.Fail("invalid_session");
				}
				_state.SessionKey = NewKey();
				return new Reply { IsLogin = true, Data = Empty() };
			});
			// Account creation hands out the one registered account (app_id, gameuser_id, password).
			Func<Request, Reply> createAccount = r =>
			{
				_state.SessionId = NewKey();
				_state.SessionId2 = NewKey();
				_state.SessionKey = NewKey();
				return new Reply { IsLogin = true, Data = GameState.Clone(_state.Account) };
			};
			On("CreateAccount", createAccount);
			On("FixCreateAccount", createAccount);

			On("UpdatePushNotificationId", r => Reply.Ok(Empty()));
			On("LogNotification", r => Reply.Ok(Empty()));
			On("GetServerTime", r => Reply.Ok(new JsonObject { ["nowDate"] = GameState.Now() }));

			// Takeover: a code for this user, and taking over by uid and code.
			On("StartTakeover", r =>
			{
				string code = NewKey().Substring(0, 8);
				DateTime expiration = DateTime.UtcNow.AddDays(7);
				_state.Root["takeoverCode"] = code;
				_state.Root["takeoverExpiration"] = GameState.DateText(expiration);
				return Reply.Ok(new JsonObject
				{
					["uid"] = GameState.Str(_state.User, "viewUserUid"),
					["code"] = code,
					["expiration"] = GameState.Date(expiration),
				});
			});
			// The account of any device (uid and its code); test_mode only finds it, else the asking device
			// signs in as that account from now on (its app_id and password) and the code is used up.
			// A known uid with another code (or none issued) misses the code: miss_lock_code.
			On("EndTakeover", r =>
			{
				GameState from = null;
				foreach (GameState s in Everyone)
				{
					if (r["uid"] == GameState.Str(s.User, "viewUserUid"))
					{
						from = s;
					}
				}
				if (from == null)
				{
					return Reply.Fail("not_found");
				}
				if (r["code"] != GameState.Str(from.Root, "takeoverCode", null))
				{
					return Reply.Fail("miss_lock_code");
				}
				if (GameState.Time(from.Root, "takeoverExpiration") < DateTime.UtcNow)
				{
					return Reply.Fail("expiration");
				}
				if (from == _state)
				{
					return Reply.Fail("same_user");
				}
				if (r["test_mode"] == "1")
				{
					return Reply.Fail("found");
				}
				from.Account["app_id"] = GameState.Str(_state.Account, "app_id");
				from.Account["password"] = GameState.Str(_state.Account, "password");
				from.Root.Remove("takeoverCode");
				return Reply.Ok(new JsonObject { ["gameuserId"] = GameState.Str(from.User, "gameuserId") });
			});
			On("UpdateSecretCode", r =>
			{
				string code = NewKey().Substring(0, 12);
				_state.Root["secretCode"] = code;
				return Reply.Ok(new JsonObject { ["secretCode"] = code });
			});
			// A serial code of the data file's list, once per user: its type. No code at all is an invalid code.
			On("SerialCode", r =>
			{
				if (r["code"].Length == 0)
				{
					return Reply.Fail("invalid_code");
				}
				foreach (JsonNode c in _state.Arr(_state.Root, "serialCodes"))
				{
					if (GameState.Str(c, "code") != r["code"])
					{
						continue;
					}
					JsonArray used = _state.Arr(_state.Root, "usedSerialCodes");
					foreach (JsonNode u in used)
					{
						if (u.GetValue<string>() == r["code"])
						{
							return Reply.Fail("used");
						}
					}
					used.Add(r["code"]);
					return Reply.Ok(new JsonObject { ["type"] = GameState.Str(c, "type") });
				}
				return Reply.Fail("not_found");
			});
		}

		private void RegisterMaster()
		{
			// Versioned masters: same_version when the client's copy is current, else the list.
			MasterList("GetMonsterList", "monsterNum", "monsterList", "monsters");
			MasterList("GetSkillList", "skillNum", "skillList", "skills");
			MasterList("GetMonsterLevelUpExpList", "monsterLevelUpInfoNum", "monsterLevelUpInfoList", "levelUp");
			MasterList("GetEvolutionCombineList", null, "evolutionCombineList", "evolutionCombine");
			MasterList("GetAvatarList", "avatarNum", "avatarList", "avatars");
			MasterList("GetGachaTopicMonsterList", null, "gachaTopicMonsterList", "gachaTopicMonsters");
			MasterList("GetSkillAIList", null, "skillAIList", "skillAI");
			MasterList("GetEventMonsterBonusList", null, "bonusList", "eventMonsterBonus");
			MasterList("GetQuestMonsterBonusList", null, "bonusList", "questMonsterBonus");
			MasterList("GetRaidMonsterBonusList", null, "bonusList", "raidMonsterBonus");
			MasterList("GetMonsterTypeCategoryList", null, "typeList", "monsterTypeCategory");
			MasterList("GetTeamSkillConditionList", "conditionNum", "conditionList", "teamSkillCondition");
			MasterList("GetBonusParamList", null, "bonusList", "bonusParam");
			MasterList("GetEvolutionMaterialViewList", null, "viewList", "evolutionMaterialView");
			MasterList("GetMissionUserConditionList", null, "dataList", "missionUserCondition");
			MasterList("GetEmoticonList", null, "dataList", "emoticons");

			// A privilege API (privilege_info "PrivilegeAPI=GetVersionInfo:api"): the versions of the masters and texts served.
			On("GetVersionInfo", r =>
			{
				if (!GameState.Str(_state.Root, "privilegeInfo").Contains("GetVersionInfo:api"))
				{
					return Reply.Fail("unknown");
				}
				var list = new JsonArray();
				foreach (string name in new[] { "MONSTER_LIST", "SKILL_LIST", "MONSTER_LEVEL_UP_LIST", "EVO_COMBINE_LIST", "AVATAR_LIST", "GACHA_TOPIC_MONSTER_LIST",
					"SKILL_AI_LIST", "EVENT_MONSTER_BONUS_LIST", "QUEST_MONSTER_BONUS_LIST", "MONSTER_TYPE_CATEGORY_LIST", "TEAM_SKILL_CONDITION_LIST", "BONUS_PARAM_LIST",
					"EVOLUTION_MATERIAL_VIEW_LIST", "MISSION_USER_CONDITION_LIST", "EMOTICON_LIST", "ACHIEVEMENT_MISSION_LIST", "MANAGEMENT_PRIZE_LIST" })
				{
					list.Add(new JsonObject { ["id"] = 0, ["name"] = name, ["version"] = _state.MasterVersion });
				}
				foreach (var t in _state.Master["texts"] as JsonObject ?? new JsonObject())
				{
					list.Add(new JsonObject { ["id"] = int.Parse(t.Key), ["name"] = "LOCALIZED_TEXT_LIST", ["version"] = _state.MasterVersion });
				}
				return Reply.Ok(new JsonObject { ["versionNum"] = list.Count, ["versionList"] = list });
			});

			// The gacha list is sent whole each time (GachaList.Version is always empty on the client).
			On("GetGachaList", r => Reply.Ok(GachaListData()));

			// Texts by category: "100@ver*110@ver*..."; a category at the current version is same_version.
			On("GetLocalizedTextList", r =>
			{
				JsonObject texts = _state.Master["texts"] as JsonObject ?? new JsonObject();
				// One category's subcategory (a quest's scenario texts): "category" and "subcategory",
				// answered as that one category's data; texts["category"]["subcategory"] holds them.
				if (r["category"].Length != 0)
				{
					if (r["version"] == _state.MasterVersion)
					{
						return Reply.Fail("same_version");
					}
					var subList = new JsonArray();
					if (texts[r["category"]] is JsonObject subCat && subCat[r["subcategory"]] is JsonObject sub)
					{
						foreach (var t in sub)
						{
							subList.Add(new JsonObject { ["textId"] = t.Key, ["text"] = GameState.Clone(t.Value) });
						}
					}
					return Reply.Ok(new JsonObject
					{
						["version"] = _state.MasterVersion,
						["category"] = (int)r.Long("category"),
						["subcategory"] = r["subcategory"],
						["textNum"] = subList.Count,
						["textList"] = subList,
					});
				}
				var list = new JsonArray();
				foreach (string entry in r["list"].Split('*', StringSplitOptions.RemoveEmptyEntries))
				{
					string[] kv = entry.Split('@');
					int category;
					if (!int.TryParse(kv[0], out category))
					{
						continue;
					}
					string version = kv.Length > 1 ? kv[1] : string.Empty;
					var data = new JsonObject { ["version"] = _state.MasterVersion, ["category"] = category, ["subcategory"] = string.Empty };
					if (version == _state.MasterVersion)
					{
						data["info"] = "same_version";
					}
					else
					{
						var textList = new JsonArray();
						if (texts[category.ToString()] is JsonObject cat)
						{
							foreach (var t in cat)
							{
								textList.Add(new JsonObject { ["textId"] = t.Key, ["text"] = GameState.Clone(t.Value) });
							}
						}
						data["textNum"] = textList.Count;
						data["textList"] = textList;
					}
					list.Add(data);
				}
				return Reply.Ok(new JsonObject { ["dataNum"] = list.Count, ["dataList"] = list });
			});

			// Quests by category, in the client's order (normal, special, event): "cat@ver*cat@ver*cat@ver".
			On("GetQuestList", r =>
			{
				string[] groups = { "normal", "special", "event" };
				JsonObject quests = _state.Master["quests"] as JsonObject ?? new JsonObject();
				var list = new JsonArray();
				string[] entries = r["list"].Split('*', StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < entries.Length; i++)
				{
					string[] kv = entries[i].Split('@');
					int category;
					if (!int.TryParse(kv[0], out category))
					{
						continue;
					}
					string version = kv.Length > 1 ? kv[1] : string.Empty;
					var data = new JsonObject { ["version"] = _state.MasterVersion, ["category"] = category };
					if (version == _state.MasterVersion)
					{
						data["info"] = "same_version";
					}
					else
					{
						var questList = new JsonArray();
						if (i < groups.Length && quests[groups[i]] is JsonArray src)
						{
							foreach (JsonNode q in src)
							{
								JsonObject copy = q.DeepClone().AsObject();
								copy["category"] = category;
								questList.Add(copy);
							}
						}
						data["questNum"] = questList.Count;
						data["questList"] = questList;
					}
					list.Add(data);
				}
				return Reply.Ok(new JsonObject { ["dataNum"] = list.Count, ["dataList"] = list });
			});

			// Missions of one quest.
			On("GetMissionList", r =>
			{
				if (r["version"] == _state.MasterVersion)
				{
					return Reply.Fail("same_version");
				}
				var list = new JsonArray();
				foreach (JsonNode m in _state.Arr(_state.Master, "missions"))
				{
					if (GameState.Str(m, "questId") == r["quest_id"])
					{
						list.Add(m.DeepClone());
					}
				}
				return Reply.Ok(new JsonObject { ["version"] = _state.MasterVersion, ["missionNum"] = list.Count, ["missionList"] = list });
			});

			// Achievements and their prizes: each part ("achievementMission@V*managementPrize@V") is
			// sent whole unless the client already holds the master's version.
			On("GetAchievementMissionList", r =>
			{
				var held = new Dictionary<string, string>();
				foreach (string part in r["version"].Split('*'))
				{
					int at = part.IndexOf('@');
					if (at > 0) held[part.Substring(0, at)] = part.Substring(at + 1);
				}
				var reply = new JsonObject();
				foreach (string key in new[] { "achievementMission", "managementPrize" })
				{
					string v;
					if (held.TryGetValue(key, out v) && v == _state.MasterVersion)
					{
						reply[key] = new JsonObject { ["info"] = "same_version" };
						continue;
					}
					JsonArray src = _state.Arr(_state.Master, key);
					reply[key] = new JsonObject { ["version"] = _state.MasterVersion, ["info"] = string.Empty, ["dataNum"] = src.Count, ["dataList"] = src.DeepClone() };
				}
				return Reply.Ok(reply);
			});
		}

		private void MasterList(string api, string numKey, string listKey, string masterKey)
		{
			On(api, r =>
			{
				if (r["version"] == _state.MasterVersion)
				{
					return Reply.Fail("same_version");
				}
				JsonArray src = _state.Arr(_state.Master, masterKey);
				var data = new JsonObject { ["version"] = _state.MasterVersion };
				if (numKey != null)
				{
					data[numKey] = src.Count;
				}
				data[listKey] = src.DeepClone();
				return Reply.Ok(data);
			});
		}

		private JsonObject GachaListData()
		{
			var list = new JsonArray();
			foreach (JsonNode g in _state.Arr(_state.Master, "gacha"))
			{
				JsonObject copy = g.DeepClone().AsObject();
				copy["startDate"] = GameState.Date(DateTime.UtcNow.AddDays(-1));
				copy["endDate"] = GameState.Date(DateTime.UtcNow.AddDays(30));
				copy["createDate"] = GameState.Date(DateTime.UtcNow.AddDays(-1));
				copy["updateDate"] = GameState.Date(DateTime.UtcNow.AddDays(-1));
				list.Add(copy);
			}
			// The gacha tickets, each with the count the user holds.
			var tickets = new JsonArray();
			foreach (JsonNode t in _state.Arr(_state.Master, "gachaTickets"))
			{
				JsonObject ticket = t.DeepClone().AsObject();
				foreach (JsonNode held in _state.Arr(_state.Root, "gachaTickets"))
				{
					if (GameState.Long(held, "ticketId") == GameState.Long(t, "ticketId")) ticket["stockCount"] = GameState.Long(held, "stockCount");
				}
				tickets.Add(ticket);
			}
			return new JsonObject
			{
				["version"] = string.Empty,
				["gachaNum"] = list.Count,
				["gachaList"] = list,
				["gachaTicketNum"] = tickets.Count,
				["gachaTicketInfoList"] = tickets,
			};
		}

		// ---- user ----

		private JsonObject UserInfo()
		{
			_state.UpdateStamina();
			JsonObject u = _state.User;
			int deckNo = (int)GameState.Long(u, "deckNo", 1);
			long[] current = _state.Deck(deckNo - 1);
			// numFriend is the registered friends only (status 1), not requests sent or received.
			int friends = 0;
			foreach (JsonNode f in _state.Friends)
			{
				if (GameState.Long(f, "status", 1) == 1) friends++;
			}
			var deckList = new JsonArray();
			for (int d = 0; d < _state.Decks.Count; d++)
			{
				long[] deck = _state.Deck(d);
				var di = new JsonObject { ["deckNo"] = d + 1 };
				for (int i = 0; i < 8; i++)
				{
					di["deck" + (i + 1)] = deck[i];
				}
				deckList.Add(di);
			}
			var o = new JsonObject
			{
				["deckList"] = deckList,
				["gameuserId"] = GameState.Str(u, "gameuserId"),
				["nickname"] = u["nickname"] == null ? null : GameState.Str(u, "nickname"),
				["viewUserUid"] = GameState.Str(u, "viewUserUid"),
				["avatarId"] = GameState.Long(u, "avatarId"),
				["battleId"] = GameState.Long(u, "battleId"),
				["level"] = GameState.Long(u, "level", 1),
				["exp"] = GameState.Long(u, "exp"),
				["money"] = GameState.Long(u, "money"),
				["nowStamina"] = GameState.Long(u, "nowStamina"),
				["maxStamina"] = GameState.Long(u, "maxStamina", 20),
				["lastUpdateStaminaDate"] = new JsonObject { ["date"] = GameState.Str(u, "lastUpdateStaminaDate"), ["timezone"] = "UTC", ["timezone_type"] = 3 },
				["lastCheckPaidInfoDate"] = GameState.Now(),
				["freePoint"] = GameState.Long(u, "freePoint"),
				["paidPoint"] = GameState.Long(u, "paidPoint"),
				["healSecPerStamina"] = GameState.Long(u, "healSecPerStamina", 300),
				["numFriend"] = friends,
				["maxFriend"] = GameState.Long(u, "maxFriend", 20),
				["maxMonster"] = GameState.Long(u, "maxMonster", 100),
				["deckCost"] = GameState.Long(u, "deckCost"),
				["totalPower"] = GameState.Long(u, "totalPower"),
				["deckNo"] = deckNo,
				["nowDate"] = GameState.Now(),
				["initClientVersion"] = GameState.Str(u, "initClientVersion"),
			};
			for (int i = 0; i < 8; i++)
			{
				o["deck" + (i + 1)] = current[i];
			}
			return o;
		}

		// The home's quest/achievement messages or banners, or the shop's sale products, shown from yesterday for a month.
		private JsonArray Dated(string key)
		{
			var list = new JsonArray();
			foreach (JsonNode n in _state.Arr(_state.Master, key))
			{
				JsonObject copy = n.DeepClone().AsObject();
				copy["startDate"] = GameState.Date(DateTime.UtcNow.AddDays(-1));
				copy["endDate"] = GameState.Date(DateTime.UtcNow.AddDays(30));
				list.Add(copy);
			}
			return list;
		}

		// The shop's sale: the master's saleMessage and its saleProducts.
		private JsonObject SaleInfo()
		{
			JsonArray list = Dated("saleProducts");
			return new JsonObject { ["message"] = GameState.Str(_state.Master, "saleMessage"), ["saleProductNum"] = list.Count, ["saleProductList"] = list };
		}

		private JsonObject MonsterList(IEnumerable<JsonNode> monsters)
		{
			var list = new JsonArray();
			foreach (JsonNode m in monsters)
			{
				list.Add(_state.MonsterInfo(m.AsObject()));
			}
			return new JsonObject { ["monsterNum"] = list.Count, ["monsterList"] = list };
		}

		private JsonObject FriendTop()
		{
			int waiting = 0;
			int requests = 0;
			foreach (JsonNode f in _state.Friends)
			{
				long status = GameState.Long(f, "status", 1);
				if (status == 2) waiting++;
				if (status == 3) requests++;
			}
			int unread = 0;
			foreach (JsonNode m in _state.Mails)
			{
				if (GameState.Long(m, "status") == 0) unread++;
			}
			return new JsonObject
			{
				["friendsNum"] = _state.Friends.Count - waiting - requests,
				["waitingFriendsNum"] = waiting,
				["requestFriendsNum"] = requests,
				["newFriendsNum"] = 0,
				["requestFriends"] = requests,
				["unreadMail"] = unread,
				["presentBorderLevel"] = 1,
				["presentStatus"] = GameState.Long(_state.User, "presentStatus"),
			};
		}

		// The user's achievement progress values and mission statuses, as the data file seeds them.
		private JsonObject AchievementUserData()
		{
			JsonObject a = _state.Achievements;
			JsonArray values = _state.Arr(a, "values");
			JsonArray statuses = _state.Arr(a, "statuses");
			return new JsonObject { ["dataNum"] = values.Count, ["dataList"] = values.DeepClone(), ["statusNum"] = statuses.Count, ["statusList"] = statuses.DeepClone() };
		}

		private void RegisterUser()
		{
			On("GetUserData", r => Reply.Ok(UserInfo()));
			On("GetMonsterData", r => Reply.Ok(MonsterList(_state.Monsters)));
			On("GetFriendTopData", r => Reply.Ok(FriendTop()));
			On("GetAchievementMissionData", r => Reply.Ok(AchievementUserData()));
			On("GetAchievementMonsterData", r =>
			{
				var list = new JsonArray();
				foreach (JsonNode n in _state.Library)
				{
					list.Add(new JsonObject { ["id"] = GameState.Long(n, "id"), ["monsterId"] = GameState.Long(n, "monsterId"), ["createDate"] = GameState.Clone(n["createDate"]) ?? GameState.Now() });
				}
				return Reply.Ok(new JsonObject { ["achievementMonsterNum"] = list.Count, ["achievementMonsterList"] = list });
			});
			On("GetQuestData", r => Reply.Ok(QuestData()));
			On("GetHomeInfo", r => Reply.Ok(new JsonObject
			{
				["buttonInfo"] = Dated("homeButtons"),
				["bannerInfo"] = Dated("homeBanners"),
				["achievementUserData"] = AchievementUserData(),
				["friendTopData"] = FriendTop(),
				["saleInfo"] = SaleInfo(),
				["eventInfo"] = CurrentEventInfo(),
				["nowDate"] = GameState.Now(),
			}));
			On("GetShopSaleInfo", r => Reply.Ok(new JsonObject
			{
				["saleInfo"] = SaleInfo(),
			}));
			On("SetTotalPower", r =>
			{
				_state.User["totalPower"] = r.Long("total_power", GameState.Long(_state.User, "totalPower"));
				return Reply.Ok(Empty());
			});
			// Selects the current deck (1-based deck_no).
			On("SetDeck", r =>
			{
				long deckNo = r.Long("deck_no", 1);
				if (deckNo < 1 || deckNo > _state.Decks.Count)
				{
					return Reply.Fail("invalid_param");
				}
				_state.User["deckNo"] = deckNo;
				_state.User["totalPower"] = r.Long("total_power", GameState.Long(_state.User, "totalPower"));
				return Reply.Ok(UserInfo());
			});
			// Deck contents: deck1..deck8 (owned-monster ids) for deck_no or the current deck.
			On("ChangeDeck", r =>
			{
				int deckNo = (int)r.Long("deck_no", GameState.Long(_state.User, "deckNo", 1));
				if (deckNo < 1 || deckNo > _state.Decks.Count)
				{
					return Reply.Fail("invalid_param");
				}
				long[] deck = _state.Deck(deckNo - 1);
				for (int i = 0; i < 8; i++)
				{
					string key = "deck" + (i + 1);
					if (r.Form.ContainsKey(key))
					{
						long id = r.Long(key);
						if (id != 0 && _state.UserMonster(id) == null)
						{
							return Reply.Fail("need_monster");
						}
						deck[i] = id;
					}
				}
				var arr = new JsonArray();
				foreach (long id in deck)
				{
					arr.Add(id);
				}
				_state.Decks[deckNo - 1] = arr;
				return Reply.Ok(UserInfo());
			});
			On("SelectAvatar", r =>
			{
				long avatarId = r.Long("avatar_id", -1);
				bool known = false;
				foreach (JsonNode a in _state.Arr(_state.Master, "avatars"))
				{
					if (GameState.Long(a, "avatarId") == avatarId) known = true;
				}
				if (!known)
				{
					return Reply.Fail("invalid_param");
				}
				_state.User["avatarId"] = avatarId;
				return Reply.Ok(new JsonObject { ["selectId"] = avatarId });
			});
			On("CheckNickname", r => r["nickname"].Trim().Length == 0 ? Reply.Fail("negative") : Reply.Ok(Empty()));
			// First start: nickname, avatar and the first monster chosen in the tutorial.
			On("InitGame", r =>
			{
				if (r["nickname"].Trim().Length == 0)
				{
					return Reply.Fail("invalid_param");
				}
				_state.User["nickname"] = r["nickname"];
				_state.User["avatarId"] = r.Long("avatar_id", GameState.Long(_state.User, "avatarId"));
				long monsterId = r.Long("monster_id");
				if (monsterId != 0 && _state.MasterMonster(monsterId) != null)
				{
					JsonObject m = _state.AddMonster(monsterId, 1);
					long[] deck = _state.Deck((int)GameState.Long(_state.User, "deckNo", 1) - 1);
					if (deck[0] == 0)
					{
						var arr = new JsonArray(GameState.Long(m, "id"), deck[1], deck[2], deck[3], deck[4], deck[5], deck[6], deck[7]);
						_state.Decks[(int)GameState.Long(_state.User, "deckNo", 1) - 1] = arr;
					}
				}
				return Reply.Ok(UserInfo());
			});
			// Monsters offered at the first start.
			On("GetInitMonsterList", r =>
			{
				JsonArray src = _state.Arr(_state.Master, "initMonsters");
				return Reply.Ok(new JsonObject { ["dataNum"] = src.Count, ["dataList"] = src.DeepClone() });
			});
			On("GetInitMonsterData", r =>
			{
				JsonArray src = _state.Arr(_state.Master, "initMonsters");
				if (src.Count == 0)
				{
					return Reply.Fail("not_found");
				}
				return Reply.Ok(src[_random.Next(src.Count)].DeepClone());
			});
		}

		private JsonObject QuestData()
		{
			var playList = new JsonArray();
			var byQuest = new Dictionary<string, JsonArray>();
			foreach (JsonNode p in _state.QuestPlay)
			{
				string q = GameState.Str(p, "questId");
				JsonArray ms;
				if (!byQuest.TryGetValue(q, out ms))
				{
					ms = new JsonArray();
					byQuest[q] = ms;
					playList.Add(new JsonObject { ["questId"] = q, ["missionNum"] = 0, ["missionList"] = ms });
				}
				ms.Add(new JsonObject
				{
					["missionId"] = GameState.Str(p, "missionId"),
					["clearCount"] = GameState.Long(p, "clearCount"),
					["playCount"] = GameState.Long(p, "playCount"),
					["createDate"] = GameState.Now(),
				});
			}
			foreach (JsonNode p in playList)
			{
				p["missionNum"] = p["missionList"].AsArray().Count;
			}
			// Every quest of the master is open, with its missions and no time limits.
			var enableList = new JsonArray();
			var missionsByQuest = new Dictionary<string, JsonArray>();
			foreach (JsonNode m in _state.Arr(_state.Master, "missions"))
			{
				string q = GameState.Str(m, "questId");
				JsonArray ms;
				if (!missionsByQuest.TryGetValue(q, out ms))
				{
					ms = new JsonArray();
					missionsByQuest[q] = ms;
				}
				ms.Add(new JsonObject { ["missionId"] = GameState.Str(m, "missionId"), ["needUserLevel"] = GameState.Long(m, "needUserLevel") });
			}
			foreach (var kv in missionsByQuest)
			{
				enableList.Add(new JsonObject
				{
					["questId"] = kv.Key,
					["missionNum"] = kv.Value.Count,
					["missionList"] = kv.Value,
					["conditionNum"] = 1,
					["conditionList"] = new JsonArray(new JsonObject { ["flag"] = 0, ["timeOffsetMin"] = 0 }),
				});
			}
			return new JsonObject
			{
				["playNum"] = playList.Count,
				["playList"] = playList,
				["enableNum"] = enableList.Count,
				["enableList"] = enableList,
				["missionListVersion"] = _state.MasterVersion,
				["nowDate"] = GameState.Now(),
			};
		}
	}
}
