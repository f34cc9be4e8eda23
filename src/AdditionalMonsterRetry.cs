/// <summary>
/// Uses AdditionalMonsterSell's monster grid unchanged and adds no members of its own.
/// </summary>
public class AdditionalMonsterRetry : AdditionalMonsterSell
{
	
}
