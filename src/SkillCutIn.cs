/*
 * Shows a skill cut-in. Awake caches the skill labels, the two rank digit sprites and the leader
 * and friend icons, and creates a monster frame under the icon node. Play activates the object,
 * fills those parts and starts its animation. Hide deactivates it again.
 */
using UnityEngine;

public class SkillCutIn : MonoBehaviour
{
	Animation	anim;
	UILabel	nameLabel;
	UILabel	detailLabel;
	MonsterFrame	monster;
	UISprite	number1;
	UISprite	number2;
	UISprite	leader;
	UISprite	friend;

	// 1桁の時と2桁の時の表示位置が違い、タイルスプライトにできないので直値でとりあえず調整。
	public Vector3	singlePos = Vector3.zero;
	/// <summary>
	/// Set in the inspector: twinPos1 and twinPos2 place the tens and ones digits, and singlePos
	/// places a lone digit.
	/// </summary>
	public Vector3	twinPos1 = Vector3.zero;
	public Vector3	twinPos2 = Vector3.zero;

	void Awake()
	{
		anim = GetComponent<Animation>();
		nameLabel = transform.Find("skill/skill_name").GetComponent<UILabel>();
		detailLabel = transform.Find("skill/skill_detail").GetComponent<UILabel>();
		monster = Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>(transform.Find("icon/monster"));
		monster.ActiveButton = false;
		number1 = transform.Find("skill/rank_number1").GetComponent<UISprite>();
		number2 = transform.Find("skill/rank_number2").GetComponent<UISprite>();
		leader = transform.Find("icon/leader").GetComponent<UISprite>();
		friend = transform.Find("icon/friend").GetComponent<UISprite>();
	}

	public void Play( string skillName, string skillDetail, int rank, uint monsterId, MonsterModel.PartyPost post )
	{
		VersionUtility.SetActive(gameObject, true);
		this.nameLabel.text = skillName;
		this.detailLabel.text = skillDetail;
		// The monster frame's info is looked up from monsterId on each Play.
		monster.MonsterInfo = MonsterData.GetMonster(monsterId);
		this.SetRank(rank);
		this.SetPost(post);
		this.anim.Play();
	}

	public void Hide()
	{
		VersionUtility.SetActive(gameObject, false);
	}

	void SetRank( int rank)
	{
		// Ranks of 10 or more use two sprites, e.g. 12 gives rank_number_1 then rank_number_2;
		// smaller ranks show one digit at singlePos and hide the second sprite.
		if(10 <= rank) {
			VersionUtility.SetActive(number1.gameObject, true);
			VersionUtility.SetActive(number2.gameObject, true);
			number1.spriteName = "rank_number_" + (rank / 10).ToString();
			number2.spriteName = "rank_number_" + (rank % 10).ToString();
			number1.transform.localPosition = twinPos1;
			number2.transform.localPosition = twinPos2;
		}else {
			VersionUtility.SetActive(number1.gameObject, true);
			VersionUtility.SetActive(number2.gameObject, false);
			number1.spriteName = "rank_number_" + rank.ToString();
			number2.spriteName = "rank_number_0";
			number1.transform.localPosition = singlePos;
		}
	}

	void SetPost( MonsterModel.PartyPost post )
	{
		// Only a leader or friend post shows an icon; every other post hides both.
		switch(post) {
		case MonsterModel.PartyPost.Leader_e:
			VersionUtility.SetActive(leader.gameObject, true);
			VersionUtility.SetActive(friend.gameObject, false);
			break;
		case MonsterModel.PartyPost.Friend_e:
			VersionUtility.SetActive(leader.gameObject, false);
			VersionUtility.SetActive(friend.gameObject, true);
			break;
		default:
			VersionUtility.SetActive(leader.gameObject, false);
			VersionUtility.SetActive(friend.gameObject, false);
			break;
		}
	}
}
