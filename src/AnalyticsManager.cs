/*
 * Keeps a dictionary of named values and offers typed operations on them: set, get, count up or
 * down, add, and keep a running maximum or minimum. Each operation asks the overridable
 * IsSecureKey whether a key is secure. Secure values are wrapped in SecureValueMove<T> by
 * SetSecureValue and unwrapped by GetSecureValue, which picks the wrapper type from the
 * overridable GetTypeCode; other values are stored as plain boxed objects. Values reach the
 * dictionary only through EntryValue, which refuses to replace a stored value with one of another
 * runtime type. Awake must run before any other member because it creates the dictionary, and
 * Update calls UpdateSecurity on each secure entry every frame.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Analytics管理クラス.
/// キー名は上書きして使用する
/// セキュア可能な情報はセキュア処理を行った上で格納する
/// 値をEntryするときはIsSecureKeyで扱いを分け、GetTypeCodeは型に合わせたInt型作成すること
/// </summary>
public class AnalyticsManager<T> : Singleton<T> , SingletonInterface
where T : SingletonInterface ,new()
{
	/// <summary>
	/// バッグ登録　初期化時に呼ばれます
	/// </summary>
	protected virtual void initialize() {}
	
	/// <summary>
	/// セキュアキーワードか
	/// </summary>
	protected virtual bool IsSecureKey( string key ) { return false;}

	/// <summary>
	/// データの型を取得
	/// </summary>
	protected virtual TypeCode GetTypeCode( string key ) { return TypeCode.Int32; }


	/// <summary>
	/// validuserdataのデータフォーマットに格納する
	/// </summary>
	protected virtual string EncodeData( object targetData )
	{
		// Serialises targetData to JSON with LitJson and prefixes it with PluginInterface.CalcMD5
		// of the JSON's UTF-8 bytes and a colon, giving "<md5>:<json>"; a null argument yields an
		// empty string instead.
		string ret = string.Empty;
		if ( targetData != null )
		{
			ret = LitJson.JsonMapper.ToJson( targetData );
			ret = PluginInterface.CalcMD5( Encoding.UTF8.GetBytes( ret ) ) + ":" + ret;
		}
		return ret;
	}

	public AnalyticsManager()
		: base()
	{
	}

    /// <summary>
    /// The dictionary is created on the first call and emptied on any later call, so a repeated
    /// Awake discards every stored value; initialize runs last, against an empty dictionary.
    /// </summary>
    public override void Awake()
    {
        if ( null == paramList )
        {
            paramList = new Dictionary<string, object>();
        }
        paramList.Clear();
        initialize();

    }

	/// <summary>
	/// For each key that IsSecureKey marks secure, the stored value is cast to the SecureValueMove
	/// type that GetTypeCode names for that key, so GetTypeCode must agree with the runtime type
	/// SetSecureValue wrapped. Plain entries, null values and type codes outside the seven handled
	/// cases are skipped.
	/// </summary>
	public override void Update()
	{
		foreach ( KeyValuePair<string, object> pair in paramList )
		{
			if ( IsSecureKey( pair.Key ) && pair.Value != null)
			{
				TypeCode tCode = GetTypeCode( pair.Key );
				switch (tCode)
				{
				case TypeCode.Int32:
					SecureValueMove<int> int_val = (SecureValueMove<int>)pair.Value;
					int_val.UpdateSecurity();
					break;
				case TypeCode.UInt32:
					SecureValueMove<uint> uint_val = (SecureValueMove<uint>)pair.Value;
					uint_val.UpdateSecurity();
					break;

				case TypeCode.Int64:
					SecureValueMove<long> long_val = (SecureValueMove<long>)pair.Value;
					long_val.UpdateSecurity();
					break;
				case TypeCode.UInt64:
					SecureValueMove<ulong> ulong_val = (SecureValueMove<ulong>)pair.Value;
					ulong_val.UpdateSecurity();
					break;

				case TypeCode.Single:
					SecureValueMove<float> float_val = (SecureValueMove<float>)pair.Value;
					float_val.UpdateSecurity();
					break;
				case TypeCode.Double:
					SecureValueMove<double> double_val = (SecureValueMove<double>)pair.Value;
					double_val.UpdateSecurity();
					break;

				case TypeCode.String:
					SecureValueMove<string> string_val = (SecureValueMove<string>)pair.Value;
					string_val.UpdateSecurity();
					break;
				default:
					break;
				}
			}
		}

	}

	public override void Destruct()
	{

	}

	/// <summary>
	/// データをセットする
	/// </summary>
	public void SetValue( string key , object value )
	{
		// Null values and null or empty keys are dropped silently, so this cannot be used to clear
		// an entry.
		if (value == null || string.IsNullOrEmpty( key ))
		{
			return;
		}

		// Secure keys are wrapped in a fresh SecureValueMove before storage; other keys are stored
		// as given, and EntryValue then applies the same-type rule in both cases.
		if (IsSecureKey(key))
		{//セキュア版のセット
			SetSecureValue(key, value);
		}else{
			EntryValue(key, value);
		}
	}

	/// <summary>
	/// 値を取得。見つからなかったらnull
	/// </summary>
	public object GetValue( string key )
	{
		// Null means the key is absent; for a secure key it can also mean that GetTypeCode named a
		// type outside the set GetSecureValue handles.
		if ( string.IsNullOrEmpty( key ) || ! paramList.ContainsKey( key ) )
		{
			return null;
		}

		if ( IsSecureKey ( key ) )
		{
			return GetSecureValue ( key );
		}
		return paramList [ key ];
	}

	/// <summary>
	/// +1
	/// </summary>
	public void CountUp( string key )
	{
		if ( string.IsNullOrEmpty( key ) )
		{
			return;
		}

		// A missing key starts at int 1; an existing int or uint is read, incremented and written
		// back, and any other stored type is left as it is. The secure branch reads through
		// GetSecureValue and writes through SetSecureValue, which builds a new wrapper each time.
		if ( IsSecureKey ( key ) )
		{
			if ( ! paramList.ContainsKey ( key ) ){
				SetSecureValue ( key, 1 );
			}else if ( GetSecureValue ( key ) is int ){
				SetSecureValue ( key, (int)GetSecureValue ( key ) + 1 );
			}else if ( GetSecureValue ( key ) is uint ){
				SetSecureValue ( key, (uint)GetSecureValue ( key ) + 1u );
			}
		}else{
			// Example: a plain key holding int 4 becomes 5, and EntryValue accepts it because the
			// runtime type still matches.
			if ( ! paramList.ContainsKey ( key ) ){
				SetValue ( key, 1 );
			}else if ( paramList [ key ] is int ){
				SetValue ( key, (int)paramList[ key ] + 1 );
			}else if ( paramList [ key ] is uint ){
				SetValue ( key, (uint)paramList[ key ] + 1u );
			}
		}
	}
	
	/// <summary>
	/// -1
	/// </summary>
	public void CountDown( string key )
	{
		if ( string.IsNullOrEmpty( key ) )
		{
			return;
		}

		// Mirrors CountUp, but a missing key starts at 0 rather than -1, so the first call only
		// creates the entry; a plain int 3 becomes 2.
		if ( IsSecureKey ( key ) )
		{
			if ( ! paramList.ContainsKey ( key ) ){
				SetSecureValue ( key, 0 );
			}else if ( GetSecureValue ( key ) is int ){
				SetSecureValue ( key, (int)GetSecureValue ( key ) - 1 );
			}else if ( GetSecureValue ( key ) is uint ){
				SetSecureValue ( key, (uint)GetSecureValue ( key ) - 1u );
			}
		}else{
			if ( ! paramList.ContainsKey ( key ) ){
				SetValue ( key, 0 );
			}else if ( paramList [ key ] is int ){
				SetValue ( key, (int)paramList[ key ] - 1 );
			}else if ( paramList [ key ] is uint ){
				SetValue ( key, (uint)paramList[ key ] - 1u );
			}
		}
	}

	/// <summary>
	/// 加算
	/// </summary>
	public void SumValue( string key , int value )
	{
		if ( string.IsNullOrEmpty( key ) )
		{
			return;
		}

		// A missing key is created with the given value. An existing entry is added to only when
		// it holds an int, so a key already holding uint or float ignores this overload. Example:
		// int 10 plus 5 gives 15. An integer literal argument selects this overload.
		if ( IsSecureKey ( key ) )
		{
			if ( ! paramList.ContainsKey ( key ) ){
				SetSecureValue ( key, value );
			}else if ( GetSecureValue ( key ) is int ){
				SetSecureValue ( key, (int)GetSecureValue ( key ) + value );
			}
		}else{
			if ( ! paramList.ContainsKey ( key ) ){
				SetValue ( key, value );
			}else if ( paramList [ key ] is int ){
				SetValue ( key, (int)paramList[ key ] + value );
			}
		}
	}
	
	public void SumValue( string key , uint value )
	{
		if ( string.IsNullOrEmpty( key ) )
		{
			return;
		}
		
		if ( IsSecureKey ( key ) )
		{
			// As the int overload, but the sum is applied only to a stored uint; when the key is
			// absent it is created as uint, which fixes its type for later writes.
			if ( ! paramList.ContainsKey ( key ) ){
				SetSecureValue ( key, value );
			}else if ( GetSecureValue ( key ) is uint ){
				SetSecureValue ( key, (uint)GetSecureValue ( key ) + value );
			}
		}else{
			if ( ! paramList.ContainsKey ( key ) ){
				SetValue ( key, value );
			}else if ( paramList [ key ] is uint ){
				SetValue ( key, (uint)paramList[ key ] + value );
			}
		}
	}
	
	public void SumValue( string key , float value )
	{
		if ( string.IsNullOrEmpty( key ) )
		{
			return;
		}
		
		if ( IsSecureKey ( key ) )
		{
			// As the int overload, but only a stored float takes part in the sum; a stored int is
			// not converted and stays unchanged.
			if ( ! paramList.ContainsKey ( key ) ){
				SetSecureValue ( key, value );
			}else if ( GetSecureValue ( key ) is float ){
				SetSecureValue ( key, (float)GetSecureValue ( key ) + value );
			}
		}else{
			if ( ! paramList.ContainsKey ( key ) ){
				SetValue ( key, value );
			}else if ( paramList [ key ] is float ){
				SetValue ( key, (float)paramList[ key ] + value );
			}
		}
	}


	/// <summary>
	/// 最大であれば上書き保存
	/// </summary>
	public void UpdateMaxValue( string key , int value )
	{
		if ( string.IsNullOrEmpty( key ) )
		{
			return;
		}

		// Writes when the key is absent or when the stored int is smaller. A stored value of
		// another type is never replaced, and an equal value writes nothing. Example: stored 7
		// with value 9 becomes 9, while value 5 leaves 7.
		if ( IsSecureKey ( key ) )
		{
			if ( paramList.ContainsKey ( key ) ){
				if ( GetSecureValue ( key ) is int && (int)GetSecureValue ( key ) < value ){
					SetSecureValue ( key, value );
				}
			}else{
				SetSecureValue ( key, value );
			}
		}else{
			if ( paramList.ContainsKey ( key ) ){
				if ( paramList [ key ] is int && (int)paramList [ key ] < value ){
					SetValue ( key, value );
				}
			}else{
				SetValue ( key, value );
			}
		}
	}
	
	public void UpdateMaxValue( string key , uint value )
	{
		if ( string.IsNullOrEmpty( key ) )
		{
			return;
		}
		
		if ( IsSecureKey ( key ) )
		{
			// Same rule as the int overload, applied only to a stored uint.
			if ( paramList.ContainsKey ( key ) ){
				if ( GetSecureValue ( key ) is uint && (uint)GetSecureValue ( key ) < value ){
					SetSecureValue ( key, value );
				}
			}else{
				SetSecureValue ( key, value );
			}
		}else{
			if ( paramList.ContainsKey ( key ) ){
				if ( paramList [ key ] is uint && (uint)paramList [ key ] < value ){
					SetValue ( key, value );
				}
			}else{
				SetValue ( key, value );
			}
		}
	}
	
	public void UpdateMaxValue( string key , float value )
	{
		if ( string.IsNullOrEmpty( key ) )
		{
			return;
		}
		
		if ( IsSecureKey ( key ) )
		{
			// Same rule for floats; since any comparison with NaN is false, a NaN argument never
			// replaces an existing value, though it is stored when the key is absent.
			if ( paramList.ContainsKey ( key ) ){
				if ( GetSecureValue ( key ) is float && (float)GetSecureValue ( key ) < value ){
					SetSecureValue ( key, value );
				}
			}else{
				SetSecureValue ( key, value );
			}
		}else{
			if ( paramList.ContainsKey ( key ) ){
				if ( paramList [ key ] is float && (float)paramList [ key ] < value ){
					SetValue ( key, value );
				}
			}else{
				SetValue ( key, value );
			}
		}
	}


	/// <summary>
	/// 最小であれば上書き保存
	/// </summary>
	public void UpdateMinValue( string key , int value )
	{
		if ( string.IsNullOrEmpty( key ) )
		{
			return;
		}
		
		// Writes when the key is absent or when the stored int is larger. Values of other types
		// are left alone, and an equal value writes nothing. Example: stored 7 with value 5
		// becomes 5, while value 9 leaves 7.
		if ( IsSecureKey ( key ) )
		{
			if ( paramList.ContainsKey ( key ) ){
				if ( GetSecureValue ( key ) is int && (int)GetSecureValue ( key ) > value ){
					SetSecureValue ( key, value );
				}
			}else{
				SetSecureValue ( key, value );
			}
		}else{
			if ( paramList.ContainsKey ( key ) ){
				if ( paramList [ key ] is int && (int)paramList [ key ] > value ){
					SetValue ( key, value );
				}
			}else{
				SetValue ( key, value );
			}
		}
	}
	
	public void UpdateMinValue( string key , uint value )
	{
		if ( string.IsNullOrEmpty( key ) )
		{
			return;
		}
		
		if ( IsSecureKey ( key ) )
		{
			// Same rule as the int overload, applied only to a stored uint.
			if ( paramList.ContainsKey ( key ) ){
				if ( GetSecureValue ( key ) is uint && (uint)GetSecureValue ( key ) > value ){
					SetSecureValue ( key, value );
				}
			}else{
				SetSecureValue ( key, value );
			}
		}else{
			if ( paramList.ContainsKey ( key ) ){
				if ( paramList [ key ] is uint && (uint)paramList [ key ] > value ){
					SetValue ( key, value );
				}
			}else{
				SetValue ( key, value );
			}
		}
	}
	
	public void UpdateMinValue( string key , float value )
	{
		if ( string.IsNullOrEmpty( key ) )
		{
			return;
		}
		
		if ( IsSecureKey ( key ) )
		{
			// Same rule for floats; a NaN argument never replaces an existing value.
			if ( paramList.ContainsKey ( key ) ){
				if ( GetSecureValue ( key ) is float && (float)GetSecureValue ( key ) > value ){
					SetSecureValue ( key, value );
				}
			}else{
				SetSecureValue ( key, value );
			}
		}else{
			if ( paramList.ContainsKey ( key ) ){
				if ( paramList [ key ] is float && (float)paramList [ key ] > value ){
					SetValue ( key, value );
				}
			}else{
				SetValue ( key, value );
			}
		}
	}


	public void ClearData()
	{
		// Removes every entry, plain and secure, so the next write to each key fixes its type
		// anew.
		paramList.Clear ();
	}


	private  void EntryValue( string key , object value )
	{
		// This guard matters for the secure path, because SetSecureValue calls in without checking
		// the key.
		if ( value == null || string.IsNullOrEmpty( key ) )
		{
			return;
		}

		// The first value stored under a key fixes its runtime type. A later value of another type
		// is logged as a warning and the old value kept; for example, a key holding int 3 given
		// uint 4 keeps 3. Secure entries compare wrapper types, so SecureValueMove<int> and
		// SecureValueMove<uint> also clash.
		if (!paramList.ContainsKey(key))
		{
			paramList.Add(key, value);
			return;
		}

		// DICT側で作られている型と同じものでないといけない
		if ( paramList[key].GetType() == value.GetType() )
		{
			paramList[key] = value;
		}
		else
		{
			Debug.LogWarning("AnalyticsManager 型が異なるためセットできませんでした [" + value.GetType() + "] -> [" + paramList[key].GetType() + "]");
		}
	}

	
	private void SetSecureValue( string key , object value )
	{
		if (value == null)
			return;

		// The wrapper type comes from the value's own runtime type, not from GetTypeCode. Each
		// call builds a new SecureValueMove with the delegate and the zero or empty initial value
		// shown, then assigns Value. Types outside the seven cases, such as bool, return without
		// storing anything.
		TypeCode tCode = Type.GetTypeCode(value.GetType());
		switch (tCode)
		{
		case TypeCode.Int32:
			SecureValueMove<int> int_val = new SecureValueMove<int>( () => { return 3195055016; }, 0 );
			int_val.Value = (int)value;
			EntryValue( key, int_val );
			break;
		case TypeCode.UInt32:
			SecureValueMove<uint> uint_val = new SecureValueMove<uint>( () => { return 3195055016; }, 0 );
			uint_val.Value = (uint)value;
			EntryValue( key, uint_val );
			break;
			
		case TypeCode.Int64:
			SecureValueMove<long> long_val = new SecureValueMove<long>( () => { return 3195055016; }, 0 );
			long_val.Value = (long)value;
			EntryValue( key, long_val );
			break;
		case TypeCode.UInt64:
			SecureValueMove<ulong> ulong_val = new SecureValueMove<ulong>( () => { return 3195055016; }, 0 );
			ulong_val.Value = (ulong)value;
			EntryValue( key, ulong_val );
			break;
			
		case TypeCode.Single:
			SecureValueMove<float> float_val = new SecureValueMove<float>( () => { return 3195055016; }, 0 );
			float_val.Value = (float)value;
			EntryValue( key, float_val );
			break;
		case TypeCode.Double:
			SecureValueMove<double> double_val = new SecureValueMove<double>( () => { return 3195055016; }, 0 );
			double_val.Value = (double)value;
			EntryValue( key, double_val );
			break;
			
		case TypeCode.String:
			SecureValueMove<string> string_val = new SecureValueMove<string>( () => { return 3195055016; }, string.Empty );
			string_val.Value = (string)value;
			EntryValue( key, string_val );
			break;
		default:
			break;
		}
	}

	
	
	private object GetSecureValue( string key )
	{
		if ( string.IsNullOrEmpty( key ) )
			return null;

		if ( ! paramList.ContainsKey ( key ) )
			return null;

		// The wrapper type comes from GetTypeCode for the key, not from what is stored. When
		// IsValidValue reports false, a boxed int 0 is returned in place of the value, whatever
		// the wrapper type. A type code outside the handled cases returns null.
		TypeCode tCode = GetTypeCode( key );
		switch (tCode)
		{
		case TypeCode.Int32:
			SecureValueMove<int> int_val = (SecureValueMove<int>)paramList[key];
			if ( ! int_val.IsValidValue () ){
				return 0;
			}
			return int_val.Value;

		case TypeCode.UInt32:
			SecureValueMove<uint> uint_val = (SecureValueMove<uint>)paramList[key];
			if ( ! uint_val.IsValidValue () ){
				return 0;
			}
			return uint_val.Value;
			
		case TypeCode.Int64:
			SecureValueMove<long> long_val = (SecureValueMove<long>)paramList[key];
			if ( ! long_val.IsValidValue () ){
				return 0;
			}
			return long_val.Value;

		case TypeCode.UInt64:
			SecureValueMove<ulong> ulong_val = (SecureValueMove<ulong>)paramList[key];
			if ( ! ulong_val.IsValidValue () ){
				return 0;
			}
			return ulong_val.Value;
			
		case TypeCode.Single:
			SecureValueMove<float> float_val = (SecureValueMove<float>)paramList[key];
			if ( ! float_val.IsValidValue () ){
				return 0;
			}
			return float_val.Value;

		case TypeCode.Double:
			SecureValueMove<double> double_val = (SecureValueMove<double>)paramList[key];
			if ( ! double_val.IsValidValue () ){
				return 0;
			}
			return double_val.Value;
			
		case TypeCode.String:
			SecureValueMove<string> string_val = (SecureValueMove<string>)paramList[key];
			if ( ! string_val.IsValidValue () ){
				return 0;
			}
			return string_val.Value;
			
		default:
			break;
		}
		return null;
	}

	// --------------- variable --------------

	private Dictionary<string, object> paramList;
}
