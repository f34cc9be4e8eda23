/// <summary>Available levels for Debug.Log output. Use as parameter for the constructor.</summary>
public enum PhotonLogLevel
{
    /// <summary>Shows only errors.</summary>
    ErrorsOnly,

    /// <summary>Shows (most) operations and errors</summary>
    Informational,

    /// <summary>Shows packages, operations and errors. Lot's of output.</summary>
    Full
}
