/*
 * Extension methods that write an object array as a count followed by each element through TNet's
 * Serialization, and read such arrays back, optionally with a given object placed first. Reads and
 * CombineArrays return buffers from a static per-count cache, so a later call with the same count
 * reuses and overwrites the same array; callers that keep the contents must copy them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using TNet;

/**
 * 拡張メソッド用クラス
 */
public static class BinaryExtensions
{
	// Temporary buffers of objects, kept per element count and reused.
	static Dictionary<byte, object[]> mTemp = new Dictionary<byte, object[]>();
	/**
	 * 要素数から一時配列を取得する
	 */
	static object[] GetTempBuffer (int count)
	{
		object[] list;
		// The count is cast to byte for the key, so buffers are looked up by count modulo 256.
		if (!mTemp.TryGetValue((byte)count, out list))
		{
			list = new object[count];
			mTemp[(byte)count] = list;
		}
		return list;
	}
	/**
	 * 配列の書き込みを行う
	 */
	public static void WriteArray(this BinaryWriter bw, params object[] objs)
	{
		Serialization.WriteInt(bw, objs.Length);

		if (objs.Length == 0) return;
		
		for(int i=0, im=objs.Length; i<im; i++)
		{
			Serialization.WriteObject(bw, objs[i]);
		}
	}
	/**
	 * 配列の読み込みを行う
	 */
	public static object[] ReadArray(this BinaryReader reader)
	{
		int len = Serialization.ReadInt(reader);
		// A zero count returns null rather than an empty array.
		if (len == 0) return null;
		object[] objs = GetTempBuffer(len);
		for (int i = 0; i < len; ++i) {
			objs[i] = Serialization.ReadObject(reader);
		}
		return objs;
	}
	/**
	 * オブジェクトを先頭に加えた状態で配列を読み込む
	 */
	public static object[] ReadArray(this BinaryReader reader, object obj)
	{

		// One extra slot holds obj; e.g. a stored count of 2 gives a 3-element buffer with obj at
		// 0 and the read objects at 1 and 2.
		int len = Serialization.ReadInt(reader) + 1;
		object[] objs = GetTempBuffer(len);

		objs[0] = obj;
		for (int i=1;i<len;++i)
		{ 
			objs[i] = Serialization.ReadObject(reader);
		}
		return objs;
	}
	/**
	 * オブジェクトを先頭に加えた状態で配列の結合を行う
	 */
	public static object[] CombineArrays(object obj, params object[] objs)
	{
		int len = objs.Length;
		// obj goes first and objs follow, shifted by one index.
		object[] newObjs = GetTempBuffer(len +1);
		
		newObjs[0] = obj;
		
		for (int i = 0; i<len;++i)
		{
			newObjs[i+1] = objs[i];
		}

		return newObjs;
	}
}
