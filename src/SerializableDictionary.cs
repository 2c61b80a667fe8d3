using System.Collections.Generic;
using System.Runtime.Serialization;

/// <summary>
/// Dictionary kept in the save data. Written with BinaryFormatter, which rebuilds it through the
/// serialization constructor.
/// </summary>
[System.Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
	public SerializableDictionary()
	{
	}

#pragma warning disable SYSLIB0051
	protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
#pragma warning restore SYSLIB0051
}
