/*
 * Recycles block GameObjects in stacks keyed by the block table entry's key. CreateBlock pops the
 * most recently released block for that key and reactivates it, instantiating the prefab only when
 * the stack is empty. ReleaseBlock deactivates a block, resets its local transform and pushes it
 * back. PreloadBlock fills a stack ahead of time, and Release destroys everything pooled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class BlockObjectPool : MonoBehaviour
{
	private GameSlot m_gameSlot;

	// CSV Key , Block List
	private Dictionary<int, List<Block>> m_pool = new Dictionary<int, List<Block>>();


	public void Init(GameSlot gameSlot)
	{
		m_gameSlot = gameSlot;
	}

	public GameObject CreateBlock(CSVBlockInfo csv, GameObject parent)
	{
		if (csv == null)
		{
			Debug.LogError("[BlockObjectPool] CreateBlock Invalid csv!!");
			return null;
		}


		List<Block> blocks;
		// A reused block keeps its current parent; the parent argument is only used when a new
		// object is created.
		if (m_pool.TryGetValue(csv.key, out blocks) && blocks.Count > 0)
		{
			Block block = blocks[blocks.Count - 1];
			blocks.RemoveAt(blocks.Count - 1);
			block.gameObject.SetActive(true);
			return block.gameObject;
		}


		if (csv.prefab == null)
		{
			Debug.LogError("[BlockObjectPool] CreateBlock Invalid csv Prefab : "+csv.key);
			return null;
		}
		
		return NGUITools.AddChild(parent, csv.prefab);
	}

	public void ReleaseBlock(Block block)
	{
		if (block == null)
		{
			Debug.LogError("[BlockObjectPool] ReleaseBlock Invalid Block!!");
			return;
		}

		block.gameObject.SetActive(false);
		block.gameObject.transform.localPosition = Vector3.zero;
		block.gameObject.transform.localScale = Vector3.one;
		block.gameObject.transform.localRotation = Quaternion.identity;


		// A block without table info is deactivated but not pooled.
		if (block.csvBlockInfo == null)
		{
			Debug.LogError("[BlockObjectPool] ReleaseBlock Invalid Block csvBlockInfo!!");
			return;
		}


		List<Block> blocks;
		if (m_pool.TryGetValue(block.csvBlockInfo.key, out blocks))
		{
			blocks.Add(block);
			return;
		}

		blocks = new List<Block>();
		blocks.Add(block);
		m_pool.Add(block.csvBlockInfo.key, blocks);
		
	}






	/// <summary>
	/// Only pooled blocks are destroyed. Blocks handed out by CreateBlock and not yet released are
	/// not tracked here.
	/// </summary>
	public void Release()
	{
		foreach (KeyValuePair<int,List<Block>> element in m_pool)
		{
			List<Block> blocks = element.Value;
			for (int i = 0; i < blocks.Count; ++i)
			{
				if (blocks[i] != null)
					NGUITools.DestroyImmediate(blocks[i].gameObject);
			}
		}

		m_pool.Clear();
	}

	public void PreloadBlock(CSVBlockInfo csv, GameObject parent, int count)
	{
		StartCoroutine(UpdatePreloadBlock(csv, parent, count));
	}

	private IEnumerator UpdatePreloadBlock(CSVBlockInfo csv, GameObject parent, int count)
	{
		List<Block> list;
		if (!m_pool.TryGetValue(csv.key, out list))
		{
			list = new List<Block>();
			m_pool.Add(csv.key, list);
		}

		// Tops the stack up to count. For example, count 10 with 4 pooled creates 6, and a count
		// at or below the current size creates none.
		int createCount = count - list.Count;
		for (int i = 0; i < createCount; ++i)
		{
			GameObject go = NGUITools.AddChild(parent, csv.prefab);
			go.SetActive(false);
			list.Add(go.GetComponent<Block>());

			// Creates one block per 0.1 s of real time, unaffected by timeScale. Blocks already
			// added can be handed out before preloading ends.
			yield return new WaitForSecondsRealtime(0.1f);
		}
	}
}
