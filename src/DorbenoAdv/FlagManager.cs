/*
 * Keeps the script's numeric variables and bit flags in two scopes. Local ones belong to one
 * playthrough and are written into each slot file. Global ones are shared across all saves. Global
 * writes and newly read messages ask SaveDataManager for a deferred rewrite of the system file,
 * and SaveGlobal and LoadGlobal define this class's section of that file. Read history is kept per
 * script name as a list of message ids.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class FlagManager : MonoBehaviour
{
	static FlagManager instance;

	/// <summary>
	/// The work areas hold plain ints indexed directly. An index outside 0..255 for local work or
	/// 0..63 for global work throws.
	/// </summary>
	int[] localWork = new int[128 * 2];
	int[] globalWork = new int[32 * 2];
	/// <summary>
	/// Each int packs 32 flags, so 64 ints hold flags 0 to 2047.
	/// </summary>
	int[] localFlag = new int[64];
	int[] globalFlag = new int[64];

	Dictionary<string, List<int>> alreadyReadList = new Dictionary<string, List<int>>();


	public static FlagManager Instance
	{
		get
		{
			if (!instance)
			{
				GameObject obj = new GameObject("FlagManager");
				instance = obj.AddComponent<FlagManager>();
				DontDestroyOnLoad(obj);
			}

			return instance;
		}
	}


	void Awake()
	{
		instance = this;
	}


	public void InitializeLocalData()
	{
		for (int i = 0; i < localWork.Length; i++)
		{
			localWork[i] = 0;
		}

		for (int i = 0; i < localFlag.Length; i++)
		{
			localFlag[i] = 0;
		}
	}

	public void StoreValueToLocalWork(int work, int value)
	{
		localWork[work] = value;
	}

	public int LoadValueFromLocalWork(int work)
	{
		return localWork[work];
	}

	public void StoreValueToGlobalWork(int work, int value)
	{
		globalWork[work] = value;
		SaveDataManager.Instance.RequestSaveGlobalData();
	}

	public int LoadValueFromGlobalWork(int work)
	{
		return globalWork[work];
	}

	public void SetLocalFlag(int flag, bool state)
	{
		if (state)
		{
			// Flag 37 lands in element 37 / 32 = 1 at bit 37 % 32 = 5. OR sets that bit, and AND
			// with the inverted mask clears it, leaving the other bits unchanged.
			localFlag[flag / 32] |= (1 << (flag % 32));
		}
		else
		{
			localFlag[flag / 32] &= ~(1 << (flag % 32));
		}
	}

	public bool GetLocalFlag(int flag)
	{
		return ((localFlag[flag / 32] & (1 << (flag % 32))) != 0);
	}

	public void SetGlobalFlag(int flag, bool state)
	{
		if (state)
		{
			globalFlag[flag / 32] |= (1 << (flag % 32));
		}
		else
		{
			globalFlag[flag / 32] &= ~(1 << (flag % 32));
		}
		// Global flags persist across saves, so the system file is scheduled for a rewrite.
		SaveDataManager.Instance.RequestSaveGlobalData();
	}

	public bool GetGlobalFlag(int flag)
	{
		return ((globalFlag[flag / 32] & (1 << (flag % 32))) != 0);
	}

	public void SaveGlobal(BinaryWriter bw)
	{
		// Each length is written before its array so the reader knows how many values follow.
		bw.Write(globalWork.Length);
		for (int i = 0; i < globalWork.Length; i++)
		{
			bw.Write(globalWork[i]);
		}

		bw.Write(globalFlag.Length);
		for (int i = 0; i < globalFlag.Length; i++)
		{
			bw.Write(globalFlag[i]);
		}

		bw.Write(alreadyReadList.Count);
		foreach (var data in alreadyReadList)
		{
			bw.Write(data.Key);
			bw.Write(data.Value.Count);
			foreach (var value in data.Value)
			{
				bw.Write(value);
			}
		}
	}

	public void LoadGlobal(BinaryReader br)
	{
		// The stored count drives the loop. A file holding fewer entries leaves the remaining
		// elements as they were, and a count larger than the array makes the index throw.
		int globalWorkCount = br.ReadInt32();
		for (int i = 0; i < globalWorkCount; i++)
		{
			globalWork[i] = br.ReadInt32();
		}

		int globalFlagCount = br.ReadInt32();
		for (int i = 0; i < globalFlagCount; i++)
		{
			globalFlag[i] = br.ReadInt32();
		}

		// Cleared first so the loaded history replaces what was in memory instead of merging with
		// it.
		alreadyReadList.Clear();
		int alreadyReadCount = br.ReadInt32();
		for (int i = 0; i < alreadyReadCount; i++)
		{
			string key = br.ReadString();
			int valueCount = br.ReadInt32();
			List<int> value = new List<int>();
			for (int j = 0; j < valueCount; j++)
			{
				int scriptid = br.ReadInt32();
				value.Add(scriptid);
			}
			alreadyReadList.Add(key, value);
		}
	}

	/// <summary>
	/// No lengths are written here: the fixed sizes, 256 work values then 64 flag ints, are the
	/// layout, and LoadLocal must read them in the same order.
	/// </summary>
	public void SaveLocal(BinaryWriter bw)
	{
		for (int i = 0; i < localWork.Length; i++)
		{
			bw.Write(localWork[i]);
		}

		for (int i = 0; i < localFlag.Length; i++)
		{
			bw.Write(localFlag[i]);
		}
	}

	public void LoadLocal(BinaryReader br)
	{
		for (int i = 0; i < localWork.Length; i++)
		{
			localWork[i] = br.ReadInt32();
		}

		for (int i = 0; i < localFlag.Length; i++)
		{
			localFlag[i] = br.ReadInt32();
		}
	}

	/// <summary>
	/// An unknown script gets a new empty list that is stored at once. Even a lookup through
	/// IsAlreadyRead therefore adds a key that SaveGlobal will later write.
	/// </summary>
	List<int> GetAlreadyReadListPerScript(string scriptName)
	{
		List<int> readList;
		if (!alreadyReadList.TryGetValue(scriptName, out readList))
		{
			readList = new List<int>();
			alreadyReadList.Add(scriptName, readList);
		}
		return readList;
	}

	public bool IsAlreadyRead(string scriptName, int messageId)
	{
		var list = GetAlreadyReadListPerScript(scriptName);
		return list.Contains(messageId);
	}

	public void AddAlreadyRead(string scriptName, int messageId)
	{
		var list = GetAlreadyReadListPerScript(scriptName);
		// Each id is kept once per script, and only a newly added id triggers a save request.
		if (!list.Contains(messageId))
		{
			list.Add(messageId);

			// 未読が既読になったので再生用グローバルテーブルを上書き保存する
			SaveDataManager.Instance.RequestSaveGlobalData();
		}
	}
}
