using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectShard : ObjectBase 
{

	/// <summary>
	/// Shared by all shards; holds at most 20, and the oldest is removed when a new one arrives.
	/// </summary>
	public static Queue<ObjectShard> shardQueue;

	[HideInInspector]
	public Rigidbody shardRb;

	private int queueCapacity = 20;
	//the queue will destroy old shard as new ones are created

	protected override void Awake()
	{
		base.Awake();
	}

	public virtual void OnBreak()
	{
		if (shardQueue == null)
		{
			shardQueue = new Queue<ObjectShard>(queueCapacity);
		}
		
		shardRb = GetComponent<Rigidbody>();
		if (shardQueue.Count == queueCapacity)
		{
			// Dequeue the oldest shard and remove its whole GameObject, if it is still there.
			ObjectShard oldest = shardQueue.Dequeue();
			if (oldest != null)
				Destroy(oldest.gameObject);
		}
		shardQueue.Enqueue(this);
	}


}
