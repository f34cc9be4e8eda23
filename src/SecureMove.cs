using System;

/// <summary>
/// Holds an object that the game changes in place (user status, a monster's battle status).
/// UpdateSecurity replaces it with a copy, so the object does not stay at one address for long.
/// </summary>
public class SecureMove<T> : ISecureBase
	where T : class, ICloneable
{
	private T _value;

	public SecureMove(T val)
	{
		_value = val;
	}

	public T Value
	{
		get { return _value; }
		set { _value = value; }
	}

	/// <summary>
	/// 複製に差し替える. Returns false when there is no object to move.
	/// </summary>
	public bool UpdateSecurity()
	{
		if (_value == null)
		{
			return false;
		}
		_value = (T)_value.Clone();
		return true;
	}
}
