/// <summary>
/// A bool kept in memory as two random-looking numbers, _magic and _code, tied together by the
/// key from _getMagicValueCallback. Subclasses decide which relation means true; Scramble
/// re-rolls both numbers without changing the value.
/// </summary>
public abstract class BaseScrambleBool
{
	private static readonly System.Random _random = new System.Random();

	protected GetMagicValueCallback _getMagicValueCallback;
	protected uint _magic;
	protected uint _code;

	public abstract bool IsData();
	public abstract void SetData(bool val);
	public abstract void Scramble();

	/// <summary>
	/// 0 ～ 0xFFFFFFFF の乱数
	/// </summary>
	protected static uint GenRandInt32()
	{
		byte[] buf = new byte[4];
		lock (_random)
		{
			_random.NextBytes(buf);
		}
		return System.BitConverter.ToUInt32(buf, 0);
	}

	/// <summary>
	/// 0 ～ 0x7FFFFFFF の乱数. Adding it plus one to a value never wraps back to that value.
	/// </summary>
	protected static uint GenRandInt31()
	{
		return GenRandInt32() & 0x7FFFFFFFu;
	}
}
