/*
 * Maps a numeric skill type to the puzzle-skill object that runs it on the board. Each object gets
 * the skill's data record, an attribute value and the quest engine. The only working member is a
 * static method, so callers never need an instance, and the public constructor is empty. A null
 * result means no board-side object is created for that type.
 */
namespace DRASANEX.ObnerixQuest
{
	public class PuzzleSkillFactory
	{
		public PuzzleSkillFactory()
		{
		}
		
		/// <summary>
		/// The raw int is cast to the enum without a range check. A value outside the enum, or any
		/// type not listed below, falls through the switch and returns null, the same as the
		/// explicit no-op cases. A new object is built on each call and nothing is cached.
		/// </summary>
		public static PuzzleSkillBase CreatePuzzleSkill(int type, SkillData.Info info, int attribute, QuestEngine engine)
		{
			PuzzleSkillBase ret = null;
			
			SkillData.SkillType resType = (SkillData.SkillType)type;
			
			switch(resType)
			{
				// Most cases pass the caller's attribute on unchanged.
				case SkillData.SkillType.NarrowArea_e: ret = new PuzzleSkillNarrowArea(info, attribute, engine);  break;
				case SkillData.SkillType.WideArea_e: ret = new PuzzleSkillWideArea(info, attribute, engine);  break;
				case SkillData.SkillType.ClearBottom_e: ret = new PuzzleSkillClearBottom(info, attribute, engine);  break;	
				// This case passes the fixed value 6 as the attribute, as do ShiftLeft, FixHole,
				// MinoGravity and BadMinoRain below. For those skills the attribute the caller
				// supplies has no effect.
				case SkillData.SkillType.MinoRain_e: ret = new PuzzleSkillMinoRain(info, 6, engine);  break;
				case SkillData.SkillType.HeavyMino_e: ret = new PuzzleSkillHeavyMino(info, attribute, engine);  break;
				case SkillData.SkillType.Explosion_e: ret = new PuzzleSkillExplosion(info, attribute, engine);  break;
				case SkillData.SkillType.ShiftLeft_e: ret = new PuzzleSkillShiftLeft(info, 6, engine);  break;
				case SkillData.SkillType.ClearTop_e: ret = new PuzzleSkillClearTop(info, attribute, engine);  break;
				case SkillData.SkillType.Compressor_e: ret = new PuzzleSkillCompressor(info, attribute, engine);  break;
				case SkillData.SkillType.ChainClear_e: ret = new PuzzleSkillChainClear(info, attribute, engine);  break;
				case SkillData.SkillType.FixHole_e: ret = new PuzzleSkillFixHole(info, 6, engine);  break;
				case SkillData.SkillType.MinoChangeMini_e: ret = new PuzzleSkillMinoChangeMini(info, attribute, engine);  break;
				case SkillData.SkillType.MinoChangeBest_e: ret = new PuzzleSkillMinoChangeBest(info, attribute, engine);  break;
				// All six shape variants fall through to one shared class with the same arguments,
				// so any difference between them has to come from the data in info.
				case SkillData.SkillType.MinoChangeT_e: 
				case SkillData.SkillType.MinoChangeO_e: 
				case SkillData.SkillType.MinoChangeS_e: 
				case SkillData.SkillType.MinoChangeZ_e: 
				case SkillData.SkillType.MinoChangeJ_e: 
				case SkillData.SkillType.MinoChangeL_e: 
					ret = new PuzzleSkillMinoChange(info, attribute, engine);  break;
				case SkillData.SkillType.Arrangement_e: ret = new PuzzleSkillArrangement(info, attribute, engine);  break;
				case SkillData.SkillType.MinoCrash_e: ret = new PuzzleSkillMinoCrash(info, attribute, engine);  break;
				case SkillData.SkillType.Iaid_e: ret = new PuzzleSkillIAid(info, attribute, engine);  break;
				case SkillData.SkillType.Irash_e: ret = new PuzzleSkillIRush(info, attribute, engine);  break;
				case SkillData.SkillType.MinoGravity_e: ret = new PuzzleSkillGravity(info, 6, engine);  break;
				// This type and every later type handled with a bare break leave ret null, so the
				// caller gets no puzzle-skill object for them.
				case SkillData.SkillType.AutoDrop_e: break; // do nothing.
				case SkillData.SkillType.Darkness_e: ret = new PuzzleSkillDarkness(info, attribute, engine);  break;
				case SkillData.SkillType.HideNext_e: ret = new PuzzleSkillHideNext(info, attribute, engine);  break;
				case SkillData.SkillType.MinoStop_e: break; // do nothing.
				case SkillData.SkillType.SlowDrop_e: ret = new PuzzleSkillSlowDrop(info, attribute, engine); break;
				case SkillData.SkillType.ArmorPierceMyAtk_e: break; // do nothing.
				case SkillData.SkillType.AreaOfEffect_e: break; // do nothing.
				case SkillData.SkillType.Tank_e: break; // do nothing.
				case SkillData.SkillType.BadMinoRain_e: ret = new PuzzleSkillBadMinoRain(info, 6, engine);  break;
				case SkillData.SkillType.Meteor_e: ret = new PuzzleSkillMeteor(info, attribute, engine);  break;
				case SkillData.SkillType.ZigZag_e: ret = new PuzzleSkillZigZag(info, attribute, engine); break;
				case SkillData.SkillType.MinoTower_e: ret = new PuzzleSkillMinoTower(info, attribute, engine); break;
				case SkillData.SkillType.Split_e: ret = new PuzzleSkillSplit(info, attribute, engine); break;
				case SkillData.SkillType.HoldBan_e: ret = new PuzzleSkillBlockHold(info, attribute, engine); break;
				case SkillData.SkillType.ShieldAura_e: break; // do nothing.
				case SkillData.SkillType.Berserker_e: break; // do nothing.
				case SkillData.SkillType.Aggressive_e: break; // do nothing.
				case SkillData.SkillType.DangerClose_e: break; // do nothing.
				case SkillData.SkillType.ObnerixBonus_e: break; // do nothing.
				case SkillData.SkillType.LateHero_e: break; // do nothing.
				case SkillData.SkillType.Miracle_e: break; // do nothing.
				case SkillData.SkillType.AddDamage_e: break; // do nothing.
				case SkillData.SkillType.Dummy57_e: break; // do nothing.
				case SkillData.SkillType.Dummy58_e: break; // do nothing.
				case SkillData.SkillType.Dummy64_e: break; // do nothing.
				case SkillData.SkillType.PowerAttack_e: break; // do nothing.
				case SkillData.SkillType.Sacrifice_e: break; // do nothing.
			}
			
			// Null for each no-op or unlisted type.
			return ret;
		}
	}
}
