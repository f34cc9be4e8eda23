/// <summary>
/// Authentication kinds stored as bytes, with None at the byte maximum 255.
/// </summary>
public enum CustomAuthenticationType : byte
{
    Custom = 0,
    Steam = 1,
    Facebook = 2,
    None = 255,
}
