using System;

/// <summary>A [Flags] like enum to define multiple Cloud Regions at once. Should match CloudRegionCode.</summary>
[Flags]
public enum CloudRegionFlag { eu = 1, us = 2, asia = 4, jp = 8, au = 16 }
