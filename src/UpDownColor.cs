/*
 * Holds two colors set in the inspector, white and red by default.
 */
using UnityEngine;

public class UpDownColor : MonoBehaviour
{
	// 通常時の色
	public Color UpColor = Color.white;
	
	// 重ね押し判定時の色
	public Color DownColor = Color.red;
}
