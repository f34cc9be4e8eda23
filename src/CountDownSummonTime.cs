/// <summary>
/// Countdown to a summon's limit date (a limited summon, or the next step of a step summon) on the
/// UILabel of its object. It counts and formats like the raid countdown, with the summon texts
/// passed to Init.
/// </summary>
public class CountDownSummonTime : CountDownRaidTime
{
}
