/*
 * Static helpers shared by list rows and screens: measuring and squeezing label widths, formatting
 * and rounding numbers, converting ints to enums, parsing "KEY=VALUE|..." strings, looking up
 * animation clips, and weighted drawing without repeats. None of them keeps state. Null labels and
 * arrays give 0, empty or no-op results.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ObneRix
{
	/// <summary>
	/// 汎用処理(ラベルの幅合わせ、数値の表示、パラメータ文字列、抽選).
	/// </summary>
	public static class Utility
	{
		#region ラベル
		/// <summary>
		/// ラベルの文字列の表示幅(ローカル座標). ラベルの拡大率を含みます.
		/// </summary>
		public static float GetTextWidth(UILabel label)
		{
			if (null == label)
			{
				return 0.0f;
			}
			return label.relativeSize.x * label.transform.localScale.x;
		}

		/// <summary>
		/// ラベルの文字列の表示幅と、最後の行の幅.
		/// </summary>
		public static float GetTextWidthIn(UILabel label, out float lastLength)
		{
			lastLength = 0.0f;
			if (null == label)
			{
				return 0.0f;
			}
			float width = GetTextWidth(label);
			string text = label.processedText;
			if (null != label.font && !string.IsNullOrEmpty(text))
			{
				int index = text.LastIndexOf('\n');
				// Only the text after the last newline is measured, with the label's x scale, so
				// callers can place something after the final line; without a font or text the
				// whole width is used instead.
				string lastLine = (0 <= index) ? text.Substring(index + 1) : text;
				Vector2 size = label.font.CalculatePrintedSize(lastLine, label.supportEncoding, label.symbolStyle);
				lastLength = size.x * label.transform.localScale.x;
			}
			else
			{
				lastLength = width;
			}
			return width;
		}

		/// <summary>
		/// 文字列がwidthより広ければ、横方向の拡大率を縮めて収めます(高さはそのまま).
		/// </summary>
		public static void AdjustTextWidth(UILabel label, float width)
		{
			if (null == label || width <= 0.0f)
			{
				return;
			}
			Transform trs = label.transform;
			Vector3 scale = trs.localScale;
			// 縦の拡大率を基準の文字の大きさとして幅を計る
			float textWidth = label.relativeSize.x * scale.y;
			scale.x = (textWidth > width && 0.0f < textWidth) ? scale.y * (width / textWidth) : scale.y;
			trs.localScale = scale;
		}

		/// <summary>
		/// 数値を3桁区切りの文字列にします(例: 1234567 → "1,234,567").
		/// </summary>
		public static string MakeCommaSeparatedNumString<T>(T num)
		{
			// InvariantCulture keeps ',' as the separator on any device locale; "#,0" prints 0 as
			// "0" and -1234 as "-1,234".
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,0}", num);
		}

		/// <summary>
		/// ラベルに3桁区切りの数値(と後ろに付ける文字列)を設定し、widthが正なら幅に収めます.
		/// </summary>
		public static void SetLabelCommaSeparatedNumString<T>(UILabel label, T num, float width = 0.0f, string addString = null)
		{
			if (null == label)
			{
				return;
			}
			string text = MakeCommaSeparatedNumString(num);
			if (!string.IsNullOrEmpty(addString))
			{
				text += addString;
			}
			label.text = text;
			if (0.0f < width)
			{
				AdjustTextWidth(label, width);
			}
		}
		#endregion

		#region 数値
		/// <summary>
		/// 切り上げ. 計算誤差で整数をわずかに超えた値(例: 3.0000002)は切り上げません.
		/// </summary>
		public static int CustomCeil(float value)
		{
			double rounded = Math.Round((double)value);
			// Example: 3.00002 is within 0.0001 of 3 and returns 3, while 3.2 returns 4.
			if (Math.Abs((double)value - rounded) < 0.0001)
			{
				return (int)rounded;
			}
			return (int)Math.Ceiling((double)value);
		}

		/// <summary>
		/// 小数点以下digits桁より下を切り捨てます(例: 1.2345, 2 → 1.23).
		/// </summary>
		public static double ToRoundDown(double value, int digits)
		{
			double scale = Math.Pow(10.0, digits);
			// The 0.0000001 added before Floor keeps a value such as 1.23, whose double is
			// slightly below it, from turning into 1.22 at 2 digits.
			return Math.Floor(value * scale + 0.0000001) / scale;
		}

		/// <summary>
		/// 数値を列挙型の値にします. 定義のない値は列挙型の最初の値.
		/// </summary>
		public static object ToEnum(int value, Type enumType)
		{
			if (Enum.IsDefined(enumType, value))
			{
				return Enum.ToObject(enumType, value);
			}
			Array values = Enum.GetValues(enumType);
			// Falls back to the first value Enum.GetValues lists; an enum with no members gives
			// the raw 0.
			return (0 < values.Length) ? values.GetValue(0) : Enum.ToObject(enumType, 0);
		}
		#endregion

		#region 文字列
		/// <summary>
		/// "KEY=VALUE|KEY=VALUE" 形式のパラメータを順に取り出します. "="のない項目は値が空文字.
		/// </summary>
		public static KeyValuePair<string, string>[] DecodeStringParam(string param)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			if (string.IsNullOrEmpty(param))
			{
				return list.ToArray();
			}
			foreach (string item in param.Split('|'))
			{
				// Empty items from "||" or a trailing '|' are skipped.
				if (string.IsNullOrEmpty(item))
				{
					continue;
				}
				int index = item.IndexOf('=');
				if (index < 0)
				{
					list.Add(new KeyValuePair<string, string>(item, string.Empty));
				}
				else
				{
					// Each item is split only at its first '=': "a=1|b|c=x=y" gives (a, "1"), (b,
					// ""), (c, "x=y"). Repeated keys are all kept, in order.
					list.Add(new KeyValuePair<string, string>(item.Substring(0, index), item.Substring(index + 1)));
				}
			}
			return list.ToArray();
		}
		#endregion

		#region アニメーション
		/// <summary>
		/// アニメーションに指定の名前のクリップがあるか.
		/// </summary>
		public static bool ExistsAnim(Animation anim, string name)
		{
			return null != anim && !string.IsNullOrEmpty(name) && null != anim.GetClip(name);
		}
		#endregion

		#region 抽選
		/// <summary>
		/// 重み付きでidsから重複なしにcount個を抽選します. seedが負ならUnityEngine.Randomを使います.
		/// 重みの合計が0なら残りは抽選しません(結果は短くなります).
		/// </summary>
		public static int[] GetLotteryIds(int[] ids, int[] weights, int count, int seed = -1)
		{
			List<int> result = new List<int>();
			if (null == ids || null == weights)
			{
				return result.ToArray();
			}
			// Extra entries in the longer array are ignored; used marks indices already drawn so
			// that none repeats.
			int length = Math.Min(ids.Length, weights.Length);
			bool[] used = new bool[length];
			System.Random random = (0 <= seed) ? new System.Random(seed) : null;

			for (int n = 0; n < count; ++n)
			{
				long total = 0;
				for (int i = 0; i < length; ++i)
				{
					if (!used[i] && 0 < weights[i])
					{
						total += weights[i];
					}
				}
				// Stops early once every positive weight is used, so a count above the number of
				// positive weights gives a shorter array.
				if (total <= 0)
				{
					break;
				}
				long pick = (null != random) ? (long)(random.NextDouble() * total) : (long)UnityEngine.Random.Range(0.0f, (float)total);
				// UnityEngine.Random.Range with floats can return its maximum, so pick is clamped
				// into 0 to total - 1.
				if (pick >= total)
				{
					pick = total - 1;
				}
				for (int i = 0; i < length; ++i)
				{
					if (used[i] || weights[i] <= 0)
					{
						continue;
					}
					// Walks the remaining weights, subtracting each one. Example: weights {3, 0,
					// 5} with pick 4 pass index 0 (4 >= 3, so pick becomes 1), skip the zero
					// weight and take index 2.
					if (pick < weights[i])
					{
						used[i] = true;
						result.Add(ids[i]);
						break;
					}
					pick -= weights[i];
				}
			}
			return result.ToArray();
		}
		#endregion
	}
}
