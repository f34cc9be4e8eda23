/*
 * Sets its UISprite to "BlockGray" at Start; ChangeSprite ignores its argument and always sets
 * that same name.
 */
using System.Collections;
using UnityEngine;
public class SpriteChanger : MonoBehaviour
{
	private UISprite sprite;
	private void Start()
	{
		this.sprite = base.gameObject.GetComponent<UISprite>();
		this.ChangeSprite(7);
	}
	private void Update()
	{
	}
	private IEnumerator ChangeSpriteCoroutine()
	{
		this.ChangeSprite(7);
		yield return new WaitForSeconds(0.1f);
		yield break;
	}
	private void ChangeSprite(int rand = 7)
	{
		this.sprite.spriteName = "BlockGray";
	}
}
