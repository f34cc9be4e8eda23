/// <summary>
/// Returns the fixed key that a scrambled value is combined with. The key stays in code, not in
/// the stored value.
/// </summary>
public delegate uint GetMagicValueCallback();
