// Stand-in for Photon PUN's PhotonStream: the ordered values one IPunObservable writes and the others read back.
using System.Collections.Generic;
using UnityEngine;

public class PhotonStream
{
	bool write = false;
	internal List<object> data;
	byte currentItem = 0;

	public PhotonStream(bool write, object[] incomingData)
	{
		this.write = write;
		if (incomingData == null)
		{
			this.data = new List<object>();
		}
		else
		{
			this.data = new List<object>(incomingData);
		}
	}

	public bool isWriting
	{
		get { return this.write; }
	}

	public bool isReading
	{
		get { return !this.write; }
	}

	public int Count
	{
		get { return data.Count; }
	}

	public object ReceiveNext()
	{
		if (this.write)
		{
			Debug.LogError("Error: you cannot read this stream that you are writing!");
			return null;
		}
		// Reading past the end gives null here, while PUN indexes the list anyway and throws.
		if (currentItem >= data.Count)
		{
			return null;
		}
		object obj = this.data[(int)this.currentItem];
		this.currentItem++;
		return obj;
	}

	public object PeekNext()
	{
		if (this.write || currentItem >= data.Count)
		{
			return null;
		}
		return this.data[(int)this.currentItem];
	}

	public void SendNext(object obj)
	{
		if (!this.write)
		{
			Debug.LogError("Error: you cannot write/send to this stream that you are reading!");
			return;
		}
		this.data.Add(obj);
	}

	public object[] ToArray()
	{
		return this.data.ToArray();
	}

	public void Serialize(ref bool myBool) { Pass(ref myBool); }

	public void Serialize(ref int myInt) { Pass(ref myInt); }

	public void Serialize(ref string value) { Pass(ref value); }

	public void Serialize(ref char value) { Pass(ref value); }

	public void Serialize(ref short value) { Pass(ref value); }

	public void Serialize(ref float obj) { Pass(ref obj); }

	public void Serialize(ref PhotonPlayer obj) { Pass(ref obj); }

	public void Serialize(ref Vector3 obj) { Pass(ref obj); }

	public void Serialize(ref Vector2 obj) { Pass(ref obj); }

	public void Serialize(ref Quaternion obj) { Pass(ref obj); }

	void Pass<T>(ref T value)
	{
		if (this.write)
		{
			this.data.Add(value);
		}
		else if (this.data.Count > currentItem)
		{
			object o = this.data[currentItem];
			// A stored value of another type is skipped here, leaving the variable unchanged,
			// where PUN's cast would throw.
			if (o is T)
			{
				value = (T)o;
			}
			currentItem++;
		}
	}
}
