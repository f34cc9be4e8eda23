/*
 * Loads two word lists on first use, then reports whether a text contains any listed word or
 * returns the text with those words removed; names use one list and longer messages the other.
 * Text and words both go through normalize, so matching ignores letter case and full-width ASCII
 * forms, and the only comparison is an ordinal IndexOf.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 入力文字列のNGワード(使えない言葉)の検査と削除.
/// 名前用のリスト(Resources "Text/NGWord")と、メールなどの文章用のリスト(Resources "Text/NGWordPositive")を
/// 一行一語のテキストで持ちます. 大文字小文字と全角半角の英数字は区別しません.
/// </summary>
public static class NGWordCheck
{
	private const string NGWordResource = "Text/NGWord";
	private const string NGWordPositiveResource = "Text/NGWordPositive";

	private static List<string> _ngWords = null;
	private static List<string> _ngWordsPositive = null;

	/// <summary> 名前にNGワードが含まれていなければtrue </summary>
	public static bool CheckNGWord(string text)
	{
		return null == findWord(text, getWords(ref _ngWords, NGWordResource));
	}

	/// <summary> 名前からNGワードを取り除きます </summary>
	public static string DeleteNGWord(string text)
	{
		return deleteWords(text, getWords(ref _ngWords, NGWordResource));
	}

	/// <summary> 文章にNGワードが含まれていなければtrue </summary>
	public static bool CheckNGWordPositive(string text)
	{
		return null == findWord(text, getWords(ref _ngWordsPositive, NGWordPositiveResource));
	}

	/// <summary> 文章からNGワードを取り除きます </summary>
	public static string DeleteNGWordPositive(string text)
	{
		return deleteWords(text, getWords(ref _ngWordsPositive, NGWordPositiveResource));
	}

	private static List<string> getWords(ref List<string> words, string resource)
	{
		if (null != words)
		{
			return words;
		}
		// The list is stored in the ref field before loading, so a missing or empty resource
		// leaves an empty list that is never reloaded, and every text then passes.
		words = new List<string>();
		TextAsset asset = Resources.Load(resource, typeof(TextAsset)) as TextAsset;
		if (null != asset && !string.IsNullOrEmpty(asset.text))
		{
			foreach (string line in asset.text.Split('\n'))
			{
				string word = normalize(line.Trim());
				if (0 < word.Length && !words.Contains(word))
				{
					words.Add(word);
				}
			}
		}
		return words;
	}

	/// <summary>
	/// 比較用に揃えます: 全角英数字を半角に、英字を小文字に.
	/// 文字数は変わらないので、位置は元の文字列とそのまま対応します.
	/// </summary>
	private static string normalize(string text)
	{
		char[] chars = text.ToCharArray();
		for (int i = 0; i < chars.Length; ++i)
		{
			char c = chars[i];
			if ('\uFF01' <= c && c <= '\uFF5E')
			{
				// Example: U+FF21 minus 0xFEE0 is U+0041, which ToLowerInvariant then turns into
				// 'a'.
				c = (char)(c - 0xFEE0);
			}
			chars[i] = char.ToLowerInvariant(c);
		}
		return new string(chars);
	}

	private static string findWord(string text, List<string> words)
	{
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		string target = normalize(text);
		foreach (string word in words)
		{
			if (0 <= target.IndexOf(word, StringComparison.Ordinal))
			{
				return word;
			}
		}
		return null;
	}

	private static string deleteWords(string text, List<string> words)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		string result = text;
		bool found = true;
		// Scanning restarts from the first word after every removal, so a word that forms only
		// after another is cut out is removed too: the word "ab" in "aabb" is removed at index 1,
		// leaving "ab", which is then removed. Each pass shortens the text, which ends the loop.
		while (found)
		{
			found = false;
			string target = normalize(result);
			foreach (string word in words)
			{
				int index = target.IndexOf(word, StringComparison.Ordinal);
				if (0 <= index)
				{
					// The index comes from the normalized copy but is cut from the original text;
					// this works because normalize maps each char to exactly one char.
					result = result.Remove(index, word.Length);
					found = true;
					break;
				}
			}
		}
		return result;
	}
}
