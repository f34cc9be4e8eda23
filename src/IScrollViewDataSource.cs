/// <summary>
/// Indexed data source for scroll views: an item count plus item lookup by index.
/// </summary>
public interface IScrollViewDataSource<T>
{
	int			GetDataCount();

	T			GetData( int index );
}
