/*
 * Expands placeholder commands inside a string: $ARG{key} from a caller dictionary, $SYSTEM{key}
 * from user data, and $LOCALIZE{key} into a marker text. Convert runs the three passes in that
 * fixed order, so text inserted from an argument value is itself scanned by the later passes. All
 * three passes share one scan loop. It copies text up to the command, reads the key between braces
 * that must follow the command directly, appends the replacement, and continues after the closing
 * brace.
 */
using System.Collections.Generic;

/// <summary>
/// テキスト形式の変換を行うクラス
/// </summary>
public class TextConvert
{
	/// <summary>
	/// テキストの変換を行う
	/// </summary>
	/// <param name="originalData">変換したいテキストデータ</param>
	/// <param name="arg">置換で使用する引数</param>
	/// <returns></returns>
	public static string Convert( string originalData, Dictionary<string,string> arg = null )
	{
		string sentence = string.Empty;

		if (string.IsNullOrEmpty (originalData))
		{
			return string.Empty;
		}
		else
		{
			// Strings without any dollar sign skip every pass and come back unchanged.
			if (originalData.IndexOf ("$") < 0)
			{
				return originalData;
			}
		}

		// A doubled dollar is hidden behind the BEL control character so it cannot start a
		// command, and is turned back into a single "$" at the end; "$$ARG{a}" therefore comes out
		// as the literal "$ARG{a}".
		sentence = originalData.Replace("$$", "\u0007");
		
		if(null != arg)
		{
			sentence = ArgConvert(sentence, arg);
		}

		sentence = SystemConvert(sentence);
		sentence = LocalizeConvert(sentence);
		sentence = sentence.Replace("\u0007", "$");

		return sentence;
	}

	/// <summary>
	/// 独自コマンドの置き換え（$ARG）
	/// </summary>
	/// <param name="originalData">変換したいテキストデータ</param>
	/// <param name="arg">置換するデータ（key - value）</param>
	/// <returns></returns>
	private static string ArgConvert(string originalData, Dictionary<string,string> arg)
	{
		int start = 0;
		int index = 0;
		string converted = string.Empty;
		
		while(true)
		{
			index = originalData.IndexOf(ARG ,start);
			if(0 <= index)
			{
				converted += originalData.Substring(start, index - start);
				
				//	同一行に'{'が存在する場合、置き換えを行う
				int startKey = originalData.IndexOf(KEY_START ,index + ARG.Length);
				int endKey = originalData.IndexOf(KEY_END ,index + ARG.Length);
				// The brace must follow the command immediately and the key must be non-empty;
				// otherwise everything from this command to the end is copied unchanged and the
				// scan stops, so later commands in the same string stay unexpanded.
				if(startKey == (index + ARG.Length) && endKey > startKey
				   && (endKey - startKey) > 1)
				{
					string argKey = originalData.Substring(startKey + 1, endKey - startKey - 1);
					
					// A key missing from the dictionary drops the command with nothing in its
					// place; with arg {name: Bob}, "Hi $ARG{name}!" gives "Hi Bob!" and "$ARG{x}"
					// gives an empty string.
					if(arg.ContainsKey(argKey))
					{
						converted += arg[argKey];
					}
					
					// When the closing brace is the last character nothing is left to copy.
					if((endKey + 1) >= originalData.Length)
					{
						break;
					}
					start = endKey + 1;
				}
				else
				{
					converted += originalData.Substring(index);
					break;
				}
			}
			else
			{
				converted += originalData.Substring(start);
				break;
			}
		}

		return converted;
	}
	
	/// <summary>
	/// システム情報で使用する置き換え（$SYSTEM）
	/// </summary>
	/// <param name="originalData">変換したいテキストデータ</param>
	/// <returns></returns>
	private static string SystemConvert(string originalData)
	{
		int start = 0;
		int index = 0;
		string converted = string.Empty;
		
		while(true)
		{
			index = originalData.IndexOf(SYSTEM ,start);
			if(0 <= index)
			{
				converted += originalData.Substring(start, index - start);
				
				//	同一行に'{'が存在する場合、置き換えを行う
				int startKey = originalData.IndexOf(KEY_START ,index + SYSTEM.Length);
				int endKey = originalData.IndexOf(KEY_END ,index + SYSTEM.Length);
				if(startKey == (index + SYSTEM.Length) && endKey > startKey
				   && (endKey - startKey) > 1)
				{
					string argKey = originalData.Substring(startKey + 1, endKey - startKey - 1);
					if(argKey == SYSTEM_NICKNAME )
					{
						converted += UserData.NickName;
					}
					else if(argKey == SYSTEM_AVATAR_ID)
					{
						converted += UserData.AvatarId;
					}
					else
					{
						// Keys other than the two known names are replaced by this marker text.
						converted += "[System未対応]";
					}
					
					if((endKey + 1) >= originalData.Length)
					{
						break;
					}
					start = endKey + 1;
				}
				else
				{
					converted += originalData.Substring(index);
					break;
				}
			}
			else
			{
				converted += originalData.Substring(start);
				break;
			}
		}
		
		return converted;
	}

	/// <summary>
	/// ローカライズ（$LOCALIZE）
	/// </summary>
	/// <param name="originalData">変換したいテキストデータ</param>
	/// <returns></returns>
	private static string LocalizeConvert(string originalData)
	{
		int start = 0;
		int index = 0;
		string converted = string.Empty;

		while(true)
		{
			index = originalData.IndexOf(LOCALIZE ,start);
			if(0 <= index)
			{
				converted += originalData.Substring(start, index - start);

				//	同一行に'{'が存在する場合、置き換えを行う
				int startKey = originalData.IndexOf(KEY_START ,index + LOCALIZE.Length);
				int endKey = originalData.IndexOf(KEY_END ,index + LOCALIZE.Length);
				if(startKey == (index + LOCALIZE.Length) && endKey > startKey
				   && (endKey - startKey) > 1)
				{
					string argKey = originalData.Substring(startKey + 1, endKey - startKey - 1);
					// The earlier length check already makes the key non-empty, so every
					// well-formed command becomes this marker.
					if(argKey != string.Empty)
					{
						converted += "[Localize未対応]";
					}
					
					if((endKey + 1) >= originalData.Length)
					{
						break;
					}
					start = endKey + 1;
				}
				else
				{
					converted += originalData.Substring(index);
					break;
				}
			}
			else
			{
				converted += originalData.Substring(start);
				break;
			}
		}
		
		return converted;
	}

	//	書式：$ARG{arg1}
	private static string ARG = "$ARG";
	private static string SYSTEM = "$SYSTEM";
	private static string LOCALIZE = "$LOCALIZE";
	private static string KEY_START = "{";
	private static string KEY_END = "}";
	private const string SYSTEM_NICKNAME = "NICKNAME";
	private const string SYSTEM_AVATAR_ID = "AVATAR_ID";
}
