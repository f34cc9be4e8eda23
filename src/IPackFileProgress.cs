/// <summary>
/// Progress callback that receives current and total counts.
/// </summary>
public interface IPackFileProgress
{
	void	progressUpdate( int current, int total );
}
