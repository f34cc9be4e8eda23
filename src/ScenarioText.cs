using System.Xml;
using System.Xml.Schema;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// XMLパース
/// </summary>
public class ScenarioText
{
	/// <summary>
	/// 情報格納のリスト
	/// </summary>
	private List<BaseData> dataList;

	/// <summary>
	/// パスのファイルからシナリオ情報を作る
	/// </summary>
	/// <param name="filePath"></param>
	public void SetupPath(string filePath)
	{
		XmlDocument document = CommonUtility.newXmlDocument();
		// Unlike SetupText, load errors here are not caught and reach the caller.
		document.Load(filePath);
		this.Setup(document);
	}

	/// <summary>
	/// テキストからシナリオ情報を作る
	/// </summary>
	/// <param name="xmlText"></param>
	public bool SetupText(string xmlText)
	{
		XmlDocument document = CommonUtility.newXmlDocument();
				
		try
		{
			document.LoadXml(xmlText);
		}
		catch (XmlException xmlEx)
		{
			// Malformed XML is logged and reported as false; dataList keeps its earlier contents.
			Debug.LogError(xmlEx.ToString());
			return false;
		}

		return this.Setup(document);
	}

	/// <summary>
	/// xmlDocument準備
	/// </summary>
	/// <param name="document"></param>
	private bool Setup(XmlDocument document)
	{
		if (document == null)
		{
			return false;
		}

		// Each parse replaces the list, so Execute plays only the latest script.
		this.dataList = new List<BaseData>();
		XmlElement rootNode = document.DocumentElement;
		// A root of any other name leaves the list empty, so Setup returns false.
		if (rootNode.Name == "root")
		{
			// Steps are played in list order: StartData first, EndData last, child steps in
			// document order between them.
			this.dataList.Add(new StartData());

			if (rootNode.HasChildNodes)
			{
				for (int i = 0; i < rootNode.ChildNodes.Count; i++)
				{
					var childNode = rootNode.ChildNodes[i];

					// Child elements with unknown names are skipped without error.
					if (childNode.Name == "next")
					{
						this.dataList.Add(new NextData());
					}
					else if(childNode.Name == "text")
					{
						this.dataList.Add(new TextData(TextConvert.Convert(childNode.InnerText)));
					}
					else if (childNode.Name == "avatar")
					{
						// Each recognised attribute adds its own step, in attribute order, so the
						// renderer sees id, name, type, color and kind as separate calls.
						for (int j = 0; j < childNode.Attributes.Count; j++)
						{
							var attribute = childNode.Attributes[j];

							if (attribute.Name == "id")
							{
								AvatarIconData setAvatarIconData = new AvatarIconData();
								int convertInt = 0;
								bool results = int.TryParse(
									TextConvert.Convert(attribute.Value),
									out convertInt);
								
								if (results == true)
								{
									setAvatarIconData.AvatarId = convertInt;
								}
								else
								{
									// An unparsable id falls back to 0.
									setAvatarIconData.AvatarId = 0;
								}

								this.dataList.Add(setAvatarIconData);

							}
							else if (attribute.Name == "name")
							{
								NameData setNameData = new NameData();
								setNameData.Name = TextConvert.Convert(attribute.Value);
								this.dataList.Add(setNameData);

							}
							else if (attribute.Name == "type")
							{
								TypeData setTypeData = new TypeData();
								int convertInt = 1;
								bool results = int.TryParse(
									TextConvert.Convert(attribute.Value),
									out convertInt);

								if (results == true)
								{
									// Zero or negative values become Left_e (1), so 0 and -3 both
									// give 1; larger numbers are kept without a range check.
									if (convertInt <= 0)
									{
										convertInt = (int)WindowType.Left_e;
									}
									setTypeData.Type = convertInt;
								}
								else
								{
									// Unparsable text falls back to 1, the same value as Left_e.
									setTypeData.Type = 1;
								}

								this.dataList.Add(setTypeData);

							}
							else if (attribute.Name == "color")
							{
								ColorData setColorData = new ColorData();
								int convertInt = 1;
								bool results = int.TryParse(
									TextConvert.Convert(attribute.Value),
									out convertInt);

								if (results == true)
								{
									// Zero or negative values become Blue_e (1); unparsable text
									// at 405 also gives 1.
									if (convertInt <= 0)
									{
										convertInt = (int)WindowColor.Blue_e;
									}
									setColorData.Color = convertInt;
								}
								else
								{
									setColorData.Color = 1;
								}

								this.dataList.Add(setColorData);

							}
							else if (attribute.Name == "kind")
							{
								KindData setKindData = new KindData();
								int convertInt = 1;
								bool results = int.TryParse(
									TextConvert.Convert(attribute.Value),
									out convertInt);

								if (results == true)
								{
									// Zero or negative values and unparsable text both give None_e
									// (0).
									if (convertInt <= 0)
									{
										convertInt = (int)IconKind.None_e;
									}
									setKindData.Kind = convertInt;
								}
								else
								{
									setKindData.Kind = (int)IconKind.None_e;
								}

								this.dataList.Add(setKindData);

							}
						}

						if (childNode.HasChildNodes)
						{
							// One shared object takes the male text at index 0 and the female at
							// index 1; index 2 is never set here.
							ScenarioTextData setScenarioTextData = new ScenarioTextData();
							for (int j = 0; j < childNode.ChildNodes.Count; j++)
							{
								var scenario = childNode.ChildNodes[j];
								if (scenario.Name == "male")
								{
									// Reads the first child node's value, so an empty male element
									// throws; an element child instead gives a null value.
									setScenarioTextData.TextData[0] = TextConvert.Convert(scenario.ChildNodes[0].Value);
									// Added once for each male or female element, so a block with
									// both puts the same object in the list twice.
									this.dataList.Add(setScenarioTextData);
								}
								else if (scenario.Name == "female")
								{
									setScenarioTextData.TextData[1] = TextConvert.Convert(scenario.ChildNodes[0].Value);
									this.dataList.Add(setScenarioTextData);
								}
							}
						}
						// Every avatar element ends with an EnterData step, even if it has no
						// attributes or children.
						this.dataList.Add(new EnterData());

					}
				}
			}
			this.dataList.Add(new EndData());

		}

		// After a root element named "root" the list always holds at least StartData and EndData,
		// so this is true whenever that branch ran.
		if (this.dataList.Count > 0)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// 実行
	/// </summary>
	/// <param name="drawExecXmlText"></param>
	public void Execute(IExecXmlText drawExecXmlText)
	{
		// Setup must have returned true first; otherwise dataList may be null or left from an
		// earlier script.
		foreach (var data in this.dataList)
		{
			data.Exec(drawExecXmlText);
		}

		return;
	}

	/// <summary>
	/// 基底クラス
	/// </summary>
	public class BaseData
	{
		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public virtual void Exec(IExecXmlText drawExecXmlText)
		{
			// 各クラスのメソッドへ
		}
	}

	/// <summary>
	/// アイコンの種類。
	/// </summary>
	public enum IconKind
	{
		/// <summary>
		/// 無し
		/// </summary>
		None_e = 0,
		/// <summary>
		/// アバター
		/// </summary>
		Avatar_e = 1,
		/// <summary>
		/// モンスター
		/// </summary>
		Monster_e = 2,
	}

	/// <summary>
	/// アバターデータ
	/// </summary>
	public class AvatarIconData : BaseData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AvatarIconData()
		{
			// Stays 0 unless an id attribute parses.
			this.AvatarId = 0;
		}

		/// <summary>
		/// アバターID添に記載されたIDを格納する。
		/// </summary>
		public int AvatarId
		{
			get;
			set;
		}

		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public override void Exec(IExecXmlText drawExecXmlText)
		{
			drawExecXmlText.ExecuteAvatar(this);
		}
	}

	/// <summary>
	/// 名前
	/// </summary>
	public class NameData : BaseData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NameData()
		{
			this.Name = string.Empty;
		}

		/// <summary>
		/// 名前
		/// </summary>
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public override void Exec(IExecXmlText drawExecXmlText)
		{
			drawExecXmlText.ExecuteName(this);
		}
	}

	/// <summary>
	/// 吹き出しの種類
	/// </summary>
	public enum Type
	{
		/// <summary>
		/// 戦闘前？
		/// </summary>
		BattleBefore_e = 0,

		/// <summary>
		/// 戦闘後？
		/// </summary>
		BattleAfter_e = 1,

		/// <summary>
		/// イントロダクション？
		/// </summary>
		Introduction_e = 2,
	}

	/// <summary>
	/// 吹き出しタイプ。
	/// </summary>
	public class TypeData : BaseData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TypeData()
		{
			// Stays 0 unless set; the parser always writes 1 or more.
			this.Type = 0;
		}

		/// <summary>
		/// タイプ（左右の吹き出し）
		/// </summary>
		public int Type
		{
			get;
			set;
		}

		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public override void Exec(IExecXmlText drawExecXmlText)
		{
			drawExecXmlText.ExecuteType(this);
		}
	}

	/// <summary>
	/// ウインドウタイプ。
	/// </summary>
	public enum WindowType
	{
		/// <summary>
		/// 無し。
		/// </summary>
		None_e = 0,

		/// <summary>
		/// 左。
		/// </summary>
		Left_e = 1,

		/// <summary>
		/// 右。
		/// </summary>
		Right_e = 2
	}

	/// <summary>
	/// ウインドウカラー。
	/// </summary>
	public enum WindowColor
	{
		/// <summary>
		/// 無し。
		/// </summary>
		None_e = 0,

		/// <summary>
		/// 青。
		/// </summary>
		Blue_e = 1,

		/// <summary>
		/// 赤。
		/// </summary>
		Red_e = 2
	}

	/// <summary>
	/// カラー情報。
	/// </summary>
	public class ColorData : BaseData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ColorData()
		{
			this.Color = 0;
		}

		/// <summary>
		/// カラー。
		/// </summary>
		public int Color
		{
			get;
			set;
		}

		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public override void Exec(IExecXmlText drawExecXmlText)
		{
			drawExecXmlText.ExecuteColor(this);
		}
	}

	/// <summary>
	/// アイコン種類情報
	/// </summary>
	public class KindData : BaseData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public KindData()
		{
			this.Kind = 0;
		}

		/// <summary>
		/// 種類
		/// </summary>
		public int Kind
		{
			get;
			set;
		}

		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public override void Exec(IExecXmlText drawExecXmlText)
		{
			drawExecXmlText.ExecuteKind(this);
		}
	}

	/// <summary>
	/// 単一タグ
	/// </summary>
	public class ScenarioTextData : BaseData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ScenarioTextData()
		{
			// Has three slots; only indexes 0 and 1 are filled, and unset slots stay null.
			this.TextData = new string[3];
		}

		/// <summary>
		/// 文字
		/// </summary>
		public string[] TextData
		{
			get;
			set;
		}

		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public override void Exec(IExecXmlText drawExecXmlText)
		{
			drawExecXmlText.ExecuteScenarioText(this);
		}
	}

	/// <summary>
	/// 改行
	/// </summary>
	public class EnterData : BaseData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public EnterData()
		{
			// do nothing
		}

		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public override void Exec(IExecXmlText drawExecXmlText)
		{
			drawExecXmlText.ExecuteEnter(this);
		}
	}

	/// <summary>
	/// 改ページ
	/// </summary>
	public class NextData : BaseData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NextData()
		{
			// do nothing
		}

		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public override void Exec(IExecXmlText drawExecXmlText)
		{
			drawExecXmlText.ExecuteNext(this);
		}
	}

	/// <summary>
	/// 開始
	/// </summary>
	public class StartData : BaseData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public StartData()
		{
			// do nothing
		}

		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public override void Exec(IExecXmlText drawExecXmlText)
		{
			drawExecXmlText.ExecuteStart(this);
		}
	}

	/// <summary>
	/// 終了
	/// </summary>
	public class EndData : BaseData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public EndData()
		{
			// do nothing
		}

		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public override void Exec(IExecXmlText drawExecXmlText)
		{
			drawExecXmlText.ExecuteEnd(this);
		}
	}

	/// <summary>
	/// 攻略情報テキスト
	/// </summary>
	public class TextData : BaseData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="data"></param>
		public TextData(string data)
		{
			this.Text = data;
		}

		/// <summary>
		/// 攻略情報テキスト
		/// </summary>
		public string Text
		{
			get;
			set;
		}

		/// <summary>
		/// 実行
		/// </summary>
		/// <param name="drawExecXmlText"></param>
		public override void Exec(IExecXmlText drawExecXmlText)
		{
			drawExecXmlText.ExecuteText(this);
		}
	}

	/// <summary>
	/// インターフェース
	/// </summary>
	public interface IExecXmlText
	{
		/// <summary>
		/// アバター
		/// </summary>
		/// <param name="data"></param>
		void ExecuteAvatar(AvatarIconData data);

		/// <summary>
		/// 名前
		/// </summary>
		/// <param name="data"></param>
		void ExecuteName(NameData data);

		/// <summary>
		/// タイプ
		/// </summary>
		/// <param name="data"></param>
		void ExecuteType(TypeData data);

		/// <summary>
		/// カラー
		/// </summary>
		/// <param name="data"></param>
		void ExecuteColor(ColorData data);

		/// <summary>
		/// アイコン種類
		/// </summary>
		/// <param name="data"></param>
		void ExecuteKind(KindData data);

		/// <summary>
		/// シナリオテキスト
		/// </summary>
		/// <param name="data"></param>
		void ExecuteScenarioText(ScenarioTextData data);

		/// <summary>
		/// 改行
		/// </summary>
		/// <param name="data"></param>
		void ExecuteEnter(EnterData data);

		/// <summary>
		/// 改ページ
		/// </summary>
		/// <param name="data"></param>
		void ExecuteNext(NextData data);

		/// <summary>
		/// 開始
		/// </summary>
		/// <param name="data"></param>
		void ExecuteStart(StartData data);

		/// <summary>
		/// 終了
		/// </summary>
		/// <param name="data"></param>
		void ExecuteEnd(EndData data);

		/// <summary>
		/// テキストデータ
		/// </summary>
		/// <param name="data"></param>
		void ExecuteText(TextData data);
	}
}
