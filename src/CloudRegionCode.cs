/// <summary>
/// Region codes in which au is 5 and none is 4, so declaration order differs from numeric order.
/// </summary>
public enum CloudRegionCode { eu, us, asia, jp, au = 5, none = 4 }
