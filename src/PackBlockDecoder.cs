using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Reads the index of a pack file and the blocks it lists. All numbers are little-endian:
///   "OPAK" | int version (1) | int entry count | int index size in bytes
///   index: per entry ushort id length | id (UTF-8) | int position | int size | uint CRC-32
///   blocks: the stored files, at the positions the index gives.
/// A block is stored as it is; its CRC-32 is checked when it has been read.
/// </summary>
public class PackBlockDecoder
{
	private static readonly byte[] MAGIC = { (byte)'O', (byte)'P', (byte)'A', (byte)'K' };
	private const int VERSION = 1;
	private const int HEADER_SIZE = 16;

	/// <summary>
	/// How a block is taken from the loader.
	/// </summary>
	public enum DecodeDataType
	{
		COPY,		// 複製したバイト列を受け取る
		REF,		// ローダーのバッファを参照する
	}

	/// <summary>
	/// Where one block lies in the pack file. The default value has no data.
	/// </summary>
	public class PackDataInfo
	{
		public string _fileId = null;
		public int _pos = 0;
		public int _size = 0;
		public uint _crc = 0;

		public bool isData()
		{
			return !string.IsNullOrEmpty(_fileId) && 0 < _size;
		}
	}

	private string _packName = string.Empty;
	private List<string> _fileIdList = new List<string>();
	private Dictionary<string, PackDataInfo> _index = new Dictionary<string, PackDataInfo>();

	/// <summary>
	/// ヘッダとインデックスの読み込み
	/// </summary>
	public bool decodeHeader(IPackLoader loader, string filename)
	{
		_packName = filename;
		_fileIdList.Clear();
		_index.Clear();
		if (loader == null || !loader.begin())
		{
			return false;
		}
		try
		{
			byte[] header = loader.loadCopyByte(0, HEADER_SIZE);
			if (header == null || header.Length < HEADER_SIZE)
			{
				return fail("header");
			}
			for (int i = 0; i < MAGIC.Length; i++)
			{
				if (header[i] != MAGIC[i])
				{
					return fail("magic");
				}
			}
			if (VERSION != BitConverter.ToInt32(header, 4))
			{
				return fail("version " + BitConverter.ToInt32(header, 4));
			}
			int count = BitConverter.ToInt32(header, 8);
			int indexSize = BitConverter.ToInt32(header, 12);
			if (count < 0 || indexSize < 0)
			{
				return fail("index size");
			}

			byte[] index = (0 < indexSize) ? loader.loadCopyByte(HEADER_SIZE, indexSize) : new byte[0];
			if (index == null || index.Length < indexSize)
			{
				return fail("index");
			}
			int p = 0;
			for (int i = 0; i < count; i++)
			{
				if (indexSize < p + 2)
				{
					return fail("index entry " + i);
				}
				int idLength = BitConverter.ToUInt16(index, p);
				p += 2;
				if (indexSize < p + idLength + 12)
				{
					return fail("index entry " + i);
				}
				PackDataInfo info = new PackDataInfo();
				info._fileId = Encoding.UTF8.GetString(index, p, idLength);
				p += idLength;
				info._pos = BitConverter.ToInt32(index, p);
				info._size = BitConverter.ToInt32(index, p + 4);
				info._crc = BitConverter.ToUInt32(index, p + 8);
				p += 12;
				if (info._pos < HEADER_SIZE + indexSize || info._size < 0)
				{
					return fail("block of " + info._fileId);
				}
				// 同じIDは後のものを使う
				if (!_index.ContainsKey(info._fileId))
				{
					_fileIdList.Add(info._fileId);
				}
				_index[info._fileId] = info;
			}
			return true;
		}
		finally
		{
			loader.end();
		}
	}

	public List<string> getFileIdList()
	{
		return new List<string>(_fileIdList);
	}

	/// <summary>
	/// Reads one block at once. Returns null for an unknown id, a read error or a CRC mismatch.
	/// </summary>
	public byte[] decodeDataFromFileId(IPackLoader loader, DecodeDataType type, string fileId)
	{
		PackDataInfo info = findInfo(fileId);
		if (info == null || loader == null || !loader.begin())
		{
			return null;
		}
		try
		{
			byte[] data = (DecodeDataType.REF == type) ? loader.loadRefByte(info._pos, info._size) : loader.loadCopyByte(info._pos, info._size);
			if (data == null || !checkBlock(data, info))
			{
				return null;
			}
			return data;
		}
		finally
		{
			loader.end();
		}
	}

	/// <summary>
	/// Opens the loader for a read in parts. The caller reads info._size bytes from info._pos,
	/// then calls EndDecodeDataFromIndexIn, or CancelDecodeDataFromIndexIn to stop.
	/// </summary>
	public PackDataInfo BeginDecodeDataFromFileId(IPackLoader loader, string fileId)
	{
		PackDataInfo info = findInfo(fileId);
		if (info == null || loader == null || !loader.begin())
		{
			return new PackDataInfo();
		}
		return info;
	}

	public void CancelDecodeDataFromIndexIn(IPackLoader loader)
	{
		if (loader != null)
		{
			loader.end();
		}
	}

	/// <summary>
	/// Closes the loader and checks the block that was read. A damaged block is cleared to zero,
	/// so no half-valid data is used.
	/// </summary>
	public void EndDecodeDataFromIndexIn(byte[] data, IPackLoader loader, PackDataInfo info)
	{
		if (loader != null)
		{
			loader.end();
		}
		if (data != null && info != null && !checkBlock(data, info))
		{
			Array.Clear(data, 0, data.Length);
		}
	}

	private PackDataInfo findInfo(string fileId)
	{
		PackDataInfo info;
		if (string.IsNullOrEmpty(fileId) || !_index.TryGetValue(fileId, out info))
		{
			return null;
		}
		return info;
	}

	private bool checkBlock(byte[] data, PackDataInfo info)
	{
		if (data.Length != info._size || crc32(data) != info._crc)
		{
			UnityEngine.Debug.LogError(string.Format("PackBlockDecoder: {0} in {1} is damaged", info._fileId, _packName));
			return false;
		}
		return true;
	}

	private bool fail(string what)
	{
		UnityEngine.Debug.LogError(string.Format("PackBlockDecoder: bad {0} in {1}", what, _packName));
		_fileIdList.Clear();
		_index.Clear();
		return false;
	}

	private static uint[] _crcTable = null;

	// CRC-32 (IEEE 802.3)
	private static uint crc32(byte[] data)
	{
		if (_crcTable == null)
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (0 != (c & 1)) ? (0xEDB88320u ^ (c >> 1)) : (c >> 1);
				}
				table[n] = c;
			}
			_crcTable = table;
		}
		uint crc = 0xFFFFFFFFu;
		foreach (byte b in data)
		{
			crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
		}
		return crc ^ 0xFFFFFFFFu;
	}
}
