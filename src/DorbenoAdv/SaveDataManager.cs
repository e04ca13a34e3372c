/*
 * Owns the save folder and its files: one system file for settings, global flags and read history,
 * plus one file per slot for a playthrough. Every file starts with a version int. Files are opened
 * through SaveStart or LoadStart and closed through SaveEnd or LoadEnd, which share one stream
 * field, so only one file may be open at a time. A slot file begins with a SaveData header
 * followed by sound, local flag and controller state. At start every header is read into the slot
 * table, and global save requests wait until LateUpdate.
 */
using System.IO;
using System.Linq;
using UnityEngine;

public class SaveDataManager : MonoBehaviour
{
	public const int VERSION = 1;
	public const int SAVE_MAX = 100;
	/// <summary>
	/// Set in Awake, so every file helper depends on Awake having run.
	/// </summary>
	static string SAVEFOLDER_PATH;

	SaveData[] saveDatas = new SaveData[SAVE_MAX];

	/// <summary>
	/// The negative ids select the two special slots, while 0..99 are the normal slots.
	/// </summary>
	public const int AUTOSAVE = -1;
	public const int QUICKSAVE = -2;
	SaveData autoSaveData;
	SaveData quickSaveData;


	static SaveDataManager instance;
	FileStream fileStream;
	BinaryReader reader;
	BinaryWriter writer;


	public static SaveDataManager Instance
	{
		get
		{
			if (!instance)
			{
				GameObject obj = new GameObject("SaveDataManager");
				instance = obj.AddComponent<SaveDataManager>();
				DontDestroyOnLoad(obj);
			}

			return instance;
		}
	}


	void Awake()
	{
		instance = this;

		SAVEFOLDER_PATH = Path.Combine(Application.persistentDataPath, "Save");
	}

	void Start ()
	{
		// Without a system file, the config keeps the defaults set in its own Start.
		if (Exists("system"))
		{
			LoadGlobalData();
		}

		LoadLocalDataList();
	}

	/// <summary>
	/// Any number of requests made in one frame collapse into a single write at the end of that
	/// frame.
	/// </summary>
	bool globalSaveFlag = false;
	void LateUpdate()
	{
		if (globalSaveFlag)
		{
			SaveGlobalData();
			globalSaveFlag = false;
		}
	}


	public BinaryWriter SaveStart(string filename)
	{
		if (!Directory.Exists(SAVEFOLDER_PATH))
		{
			Directory.CreateDirectory(SAVEFOLDER_PATH);
		}

		var filepath = Path.Combine(SAVEFOLDER_PATH, filename);
		// FileMode.Create truncates an existing file, so the old save is replaced in full.
		fileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write);
		writer = new BinaryWriter(fileStream);

		writer.Write(VERSION);

		return writer;
	}

	public void SaveEnd()
	{
		writer.Flush();
		writer.Close();
		fileStream = null;
		writer = null;
	}


	public BinaryReader LoadStart(string filename)
	{
		var filepath = Path.Combine(SAVEFOLDER_PATH, filename);
		fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read);
		reader = new BinaryReader(fileStream);

		// Reading the version moves the stream past the int that SaveStart wrote, so the caller's
		// reads begin at the data.
		var version = reader.ReadInt32();

		return reader;
	}

	public void LoadEnd()
	{
		reader.Close();
		fileStream = null;
		reader = null;
	}


	static string GetFilePath(string filename)
	{
		return Path.Combine(SAVEFOLDER_PATH, filename);
	}

	public static bool Exists(string filename)
	{
		return File.Exists(GetFilePath(filename));
	}


	public void SaveGlobalData()
	{
		var bw = SaveStart("system");
		ConfigManager.Instance.Save(bw);
		FlagManager.Instance.SaveGlobal(bw);
		SaveEnd();
	}

	public void LoadGlobalData()
	{
		var br = LoadStart("system");
		ConfigManager.Instance.Load(br);
		FlagManager.Instance.LoadGlobal(br);
		LoadEnd();
	}

	public void RequestSaveGlobalData()
	{
		globalSaveFlag = true;
	}


	public void SaveLocalData(int slotId, GameMainContoller controller)
	{
		var bw = SaveStart(GetLocalDataFilename(slotId));
		// The header is written first because LoadLocalDataHeader reads only the header when it
		// lists slots.
		SaveData data = controller.CreateSaveData(slotId >= 0);	// オートセーブ/クイックセーブはスクショを撮らない
		data.slotId = slotId;
		data.Save(bw);

		// The cached header is replaced so slot listings show the new save without rereading the
		// file.
		if (slotId == AUTOSAVE)
		{
			autoSaveData = data;
		}
		else if (slotId == QUICKSAVE)
		{
			quickSaveData = data;
		}
		else if (0 <= slotId && slotId < saveDatas.Length)
		{
			saveDatas[slotId] = data;
		}

		// This order must match LoadLocalData: sound, then local flags, then the controller.
		SoundManager.Instance.Save(bw);
		FlagManager.Instance.SaveLocal(bw);
		controller.Save(bw);

		SaveEnd();
	}

	public void LoadLocalData(int slotId, GameMainContoller controller)
	{
		var br = LoadStart(GetLocalDataFilename(slotId));
		SaveData data = new SaveData();
		data.slotId = slotId;
		data.Load(br);

		if (slotId == AUTOSAVE)
		{
			autoSaveData = data;
		}
		else if (slotId == QUICKSAVE)
		{
			quickSaveData = data;
		}
		else if (0 <= slotId && slotId < saveDatas.Length)
		{
			saveDatas[slotId] = data;
		}

		SoundManager.Instance.Load(br);
		FlagManager.Instance.LoadLocal(br);
		controller.Load(br);

		LoadEnd();
	}

	public void DeleteLocalData(int slotId)
	{
		var filename = GetLocalDataFilename(slotId);
		// A missing file is skipped, but the cached header is still cleared.
		if (Exists(filename))
		{
			File.Delete(GetFilePath(filename));
		}

		if (slotId == AUTOSAVE)
		{
			autoSaveData = null;
		}
		else if (slotId == QUICKSAVE)
		{
			quickSaveData = null;
		}
		else if (0 <= slotId && slotId < saveDatas.Length)
		{
			saveDatas[slotId] = null;
		}
	}

	void LoadLocalDataList()
	{
		for (int i = 0; i < saveDatas.Length; i++)
		{
			// Every slot's header is read at start, and empty slots stay null.
			saveDatas[i] = LoadLocalDataHeader(i);
		}
		autoSaveData = LoadLocalDataHeader(AUTOSAVE);
		quickSaveData = LoadLocalDataHeader(QUICKSAVE);
	}

	SaveData LoadLocalDataHeader(int slotId)
	{
		var filename = GetLocalDataFilename(slotId);
		if (Exists(filename))
		{
			var br = LoadStart(filename);
			SaveData data = new SaveData();
			data.slotId = slotId;
			data.Load(br);
			// The file is closed right after the header, and the rest of it is never read here.
			LoadEnd();

			return data;
		}

		return null;
	}

	public SaveData GetSaveData(int slotId)
	{
		if (slotId == AUTOSAVE)
		{
			return autoSaveData;
		}
		else if (slotId == QUICKSAVE)
		{
			return quickSaveData;
		}
		else if (slotId >= 0 && slotId < saveDatas.Length)
		{
			return saveDatas[slotId];
		}

		return null;
	}

	public int GetLastSaveID()
	{
		// Only normal slots are considered, and the header with the latest date wins. When no slot
		// is filled, the method falls back to slot 0.
		var data = saveDatas.Where((d) => d != null).OrderByDescending((d) => d.date).FirstOrDefault();
		if (data != null)
		{
			return data.slotId;
		}

		return 0;
	}


	string GetLocalDataFilename(int slotId)
	{
		if (slotId == AUTOSAVE)
		{
			return "autosave";
		}
		else if (slotId == QUICKSAVE)
		{
			return "quicksave";
		}
		else
		{
			// Slot ids are shown one-based and zero-padded: slot 0 becomes save001 and slot 99
			// becomes save100.
			return string.Format("save{0:D3}", slotId + 1);
		}
	}
}
