/// <summary>
/// Runs the base continue-battle scene setup, then sets apiName to "PvPContinueBattle".
/// </summary>
public class PvPContinueBattle : ContinueBattle
{
	protected override void AwakeScene()
	{
		base.AwakeScene();
		this.apiName = "PvPContinueBattle";
	}
}
