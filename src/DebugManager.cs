/*
 * In debug builds only, turns a command string from Configure into debug helper objects and
 * development settings. Words are separated by spaces: a word starting with "@" adds a child
 * GameObject carrying the component of that name, and other words are commands with arguments
 * separated by colons. OnGUI shows the same string in a text field and parses it again whenever an
 * edit leaves it ending in ";".
 */
using System;
using System.Security.Cryptography;
using System.Diagnostics;
using UnityEngine;
using System.Collections.Generic;

public class DebugManager : SingletonGO<DebugManager>
{
	private Configure	_config	= null;
	private List<GameObject>	_gameObjectList	= new List<GameObject>();
	private Rect inputArea = new Rect();
	
	void Start()
	{
		if(!UnityEngine.Debug.isDebugBuild){ return; }
		/// コンフィギュアを引っ張る
		_config	= AccessInstance<Configure>.access();

		/// 起動時の文字列を解析して実行
		parseDebugString(_config.debugManagerString);

		// The field sits at x 150, y 2, 200 wide and 40 high in GUI units; containsDebugInput
		// tests touch positions against this same rectangle.
		inputArea.x      = 150f;
		inputArea.y      = 2;
		inputArea.width  = 200;
		inputArea.height = 40;
	}

	void Update()
	{
	}

	/// <summary>
	/// デバッグの文字列からデバッグオブジェクトを追加する
	/// </summary>
	/// <param name="name">生成するコンポーネント名</param>
	void addObject(string name)
	{
		GameObject	obj	= new GameObject();
		if(null == obj){ return; }
		
		obj.name	= name;
		obj.transform.parent = gameObject.transform;
		
		obj.AddComponent(name);
		
		_gameObjectList.Add(obj);
	}

	/// <summary>
	/// 外部データを解析しデバッグクラスを追加する
	/// </summary>
	/// <param name="debugString"></param>
	void parseDebugString(string debugString)
	{
		int	len	= debugString.Length;
		if(0>=len){ return; }

		// 終端の;を切り落とす
		if(debugString[len-1] == ';'){
			// Example: "@DebugBattleInfo skill:12;" becomes two words, which add a DebugBattleInfo
			// object and set devSkillId to 12.
			debugString	= debugString.Substring(0, len-1);
		}
		
		string[] words = debugString.Split(' ');
		
		foreach(string word in words){
			if(word.Length == 0){ continue; }
			
			// 先頭にあるかで処理を判定
			if(word.StartsWith("@")){
				addObject(word.Substring(1));
				continue;
			}
			
			// デバッグ用の文字列を処理
			execDebugString(word);
		}
	}
	
	void execDebugString(string str)
	{
		// アプリケーションでの起動でなければ無視する
		if(!UnityEngine.Debug.isDebugBuild){ return; }
		
		char[]		sep = {':'};
		string[]    ss  = str.Split(sep);
		
		// Only the command name is lower-cased; arguments after ':' stay as typed.
		switch(ss[0].ToLower()){
		case "reset":
			foreach(GameObject go in _gameObjectList){
				GameObject.Destroy(go);
			}
			_gameObjectList.Clear();
			break;
			
		case "exit":
		{
			_config.EnableDebugManager	= false;
			_config.debugManagerString	  = string.Empty;
			// Clearing the config string keeps these commands from running again at the next
			// Start.
			GameObject.Destroy(gameObject);
			break;
		}
			
		case "bi":
			// バトル用の情報
			addObject("DebugBattleInfo");
			break;
			
		case "qmp":
			addObject("DebugQuestMapPage");
			break;

		case "sti":
			addObject("DebugSameTimeInput");
			break;

		case "skill":
		{
			// A missing or non-integer argument leaves the setting unchanged.
			if(2 > ss.Length){ break; }
			int index = 0;
			if(!int.TryParse(ss[1], out index)){ break; }
			
			_config.devSkillId		= index;
			break;
		}

		case "pskill":
		{
			if(2 > ss.Length){ break; }
			int index = 0;
			if(!int.TryParse(ss[1], out index)){ break; }
			
			_config.devPassiveSkillId		= index;
			break;
		}

		case "sfon":
			_config.isSkillFree	= true;
			break;

		case "sfoff":
			_config.isSkillFree	= false;
			break;

		case "qmmo":
			addObject("DebugQuestMapMonsterOutline");
			break;
		}
		
	}

	/// <summary>
	/// デバッグ入力エリアが押されたかを判定する
	/// </summary>
	/// <param name="pos">タッチ座標</param>
	/// <returns></returns>
	public bool containsDebugInput(Vector3 pos)
	{
		return inputArea.Contains(pos);
	}

	void OnGUI() {
		if(!UnityEngine.Debug.isDebugBuild){ return; }

		string retstr = _config.debugManagerString;
		retstr	= GUI.TextField(inputArea,  retstr);
		
		// Each change that ends in ';' reruns every word in the string, so each "@" entry adds
		// another object.
		if(retstr != _config.debugManagerString){
			_config.debugManagerString	= retstr;
	
			int	len	= retstr.Length;
			if(0 < len && retstr[len-1] == ';'){
				parseDebugString(retstr);				
			}
		}
	}
}
