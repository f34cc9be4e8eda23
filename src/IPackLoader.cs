/// <summary>
/// Pack loader: begin and end a session, and read byte ranges by position and size as copies or as
/// references.
/// </summary>
public interface IPackLoader
{
	bool		begin();
	void		end();
	byte[]		loadCopyByte( int pos, int size );
	byte[]		loadRefByte( int pos, int size );
}
