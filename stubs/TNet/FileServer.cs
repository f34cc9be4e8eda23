// Stand-in for TNet's FileServer: the base of the servers, keeping named files (saved data) in memory.
using System.Collections.Generic;

namespace TNet
{
public class FileServer
{
	readonly Dictionary<string, byte[]> mSavedFiles = new Dictionary<string, byte[]>();

	public void SaveFile (string fileName, byte[] data)
	{
		lock (mSavedFiles) mSavedFiles[fileName] = data;
	}

	public byte[] LoadFile (string fileName)
	{
		byte[] data;
		lock (mSavedFiles) mSavedFiles.TryGetValue(fileName, out data);
		return data;
	}

	public bool DeleteFile (string fileName)
	{
		lock (mSavedFiles) return mSavedFiles.Remove(fileName);
	}
}
}
