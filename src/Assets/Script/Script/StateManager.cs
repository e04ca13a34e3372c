/*
 * Keeps the launch settings (mode, load slot, start and replay script names) in one singleton. The
 * singleton is created on first access if none exists and is kept across scene loads.
 */
using UnityEngine;

public class StateManager : MonoBehaviour
{
	static StateManager instance;
	public static StateManager Instance {
		get {
			if (!instance) {
				GameObject singleton = new GameObject ("StateManager");
				instance = singleton.AddComponent<StateManager> ();
				GameObject.DontDestroyOnLoad (singleton);
			}
			return instance;
		}
	}

	public enum MODE
	{
		DEFAULT,
		LOAD,
		REPLAY
	}

	public MODE mode = MODE.DEFAULT;
	public int loadSlotId;
	public string startScript = "main";
	public string replayScript;

	void Awake ()
	{
		instance = this;
	}
}
