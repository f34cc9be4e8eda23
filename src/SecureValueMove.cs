using System;
using System.Text;

/// <summary>
/// A value kept masked in memory. Each store writes a new buffer with a new random salt, so the
/// plain value and its address change all the time; a checksum taken with the key shows whether
/// the buffer was changed from outside.
/// </summary>
public class SecureValueMove<T> : ISecureBase
{
	private static readonly TypeCode _typeCode = Type.GetTypeCode(typeof(T));
	private static readonly Random _random = new Random();

	private readonly GetMagicValueCallback _getMagicValueCallback;
	private byte[] _data;		// マスク済みの値
	private uint _salt;
	private uint _check;		// 平文のチェックサム(マスク済み)

	public SecureValueMove(GetMagicValueCallback getMagicValueCallback, T val)
	{
		switch (_typeCode)
		{
		case TypeCode.Int32:
		case TypeCode.UInt32:
		case TypeCode.Int64:
		case TypeCode.UInt64:
		case TypeCode.Single:
		case TypeCode.Double:
		case TypeCode.String:
			break;
		default:
			throw new NotSupportedException("SecureValueMove: " + typeof(T).Name);
		}
		_getMagicValueCallback = getMagicValueCallback;
		store(val);
	}

	public T Value
	{
		get { return fromBytes(unmask()); }
		set { store(value); }
	}

	/// <summary>
	/// 値が書き換えられていないか
	/// </summary>
	public bool IsValidValue()
	{
		return _check == makeCheck(unmask());
	}

	/// <summary>
	/// Moves the value to a new buffer with a new salt. Returns false when the value had already
	/// been altered; it is moved as it is either way.
	/// </summary>
	public bool UpdateSecurity()
	{
		byte[] plain = unmask();
		bool valid = _check == makeCheck(plain);
		storeBytes(plain, valid);
		return valid;
	}

	private void store(T val)
	{
		storeBytes(toBytes(val), true);
	}

	private void storeBytes(byte[] plain, bool valid)
	{
		lock (_random)
		{
			_salt = (uint)_random.Next() ^ ((uint)_random.Next() << 16);
		}
		// 不正値は新しいソルトでも不正のままにする
		_check = makeCheck(plain) ^ (valid ? 0u : 1u);
		byte[] data = (byte[])plain.Clone();
		PackUtility.cryptXOR(data, 0, data.Length, _getMagicValueCallback() ^ _salt);
		_data = data;
	}

	private byte[] unmask()
	{
		byte[] plain = (byte[])_data.Clone();
		PackUtility.cryptXOR(plain, 0, plain.Length, _getMagicValueCallback() ^ _salt);
		return plain;
	}

	private uint makeCheck(byte[] plain)
	{
		// FNV-1a over the plain bytes, masked with the key and the salt.
		uint h = 2166136261u;
		foreach (byte b in plain)
		{
			h = (h ^ b) * 16777619u;
		}
		return h ^ _getMagicValueCallback() ^ _salt;
	}

	private static byte[] toBytes(T val)
	{
		object o = val;
		switch (_typeCode)
		{
		case TypeCode.Int32:	return BitConverter.GetBytes((int)o);
		case TypeCode.UInt32:	return BitConverter.GetBytes((uint)o);
		case TypeCode.Int64:	return BitConverter.GetBytes((long)o);
		case TypeCode.UInt64:	return BitConverter.GetBytes((ulong)o);
		case TypeCode.Single:	return BitConverter.GetBytes((float)o);
		case TypeCode.Double:	return BitConverter.GetBytes((double)o);
		default:				return o == null ? new byte[0] : Encoding.UTF8.GetBytes((string)o);
		}
	}

	private static T fromBytes(byte[] data)
	{
		object o;
		switch (_typeCode)
		{
		case TypeCode.Int32:	o = BitConverter.ToInt32(data, 0); break;
		case TypeCode.UInt32:	o = BitConverter.ToUInt32(data, 0); break;
		case TypeCode.Int64:	o = BitConverter.ToInt64(data, 0); break;
		case TypeCode.UInt64:	o = BitConverter.ToUInt64(data, 0); break;
		case TypeCode.Single:	o = BitConverter.ToSingle(data, 0); break;
		case TypeCode.Double:	o = BitConverter.ToDouble(data, 0); break;
		default:				o = Encoding.UTF8.GetString(data); break;
		}
		return (T)o;
	}
}
