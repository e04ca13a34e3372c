/*
 * Runs a scripted visual-novel scene and is the bridge between the script interpreter, the display
 * objects, the input handlers and save data. Start caches every scene component that reports a
 * force or skippable wait, builds the decal map, loads the script or save chosen by StateManager's
 * mode, and then starts ScriptUpdate. Each ScriptUpdate cycle waits out those waits, autosaves,
 * handles skip and auto mode, and then asks scriptController to process commands, which call back
 * into the public drawing, message and sound methods here. Objects drawn during a cycle are marked
 * as reserved so that a scene change in that cycle releases only the others. Save and Load must
 * write and read the fields in the same order.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameMainContoller : MonoBehaviour {
	public ScriptController scriptController;
	public WaitController waitController;
	public CanvasGroup uiCanvasGroup;
	/// <summary>
	/// Holds the running UI fade so that Show/HideUICanvas can stop it before starting another,
	/// which keeps two fades from driving the same alpha at once.
	/// </summary>
	private Coroutine uiCanvasCoroutine;
	public CanvasGroup messageCanvasGroup;
	private Coroutine messageCanvasCoroutine;
	/// <summary>
	/// Set by a long press and cleared by EndPause. While it is set, the next OnPressNext only
	/// resumes the game.
	/// </summary>
	private bool isPause;
	public Toggle autoToggle;
	public GameObject autoAnime;
	public Toggle skipToggle;
	public GameObject skipAnime;
	public Button quickSaveButton;
	public QuickSaveBalloon quickSavePopupBalloon;
	public QuickSaveBalloon quickSaveDescriptionBalloon;
	public Text quickSaveDescriptionText;
	public MessageWindow messageWindow;
	public GameObject messageWaitIcon;
	public CanvasGroup menuCanvas;
	public FixedLoopScrollRect scrollMenu;
	/// <summary>
	/// Set only when a drag starts while waitController.IsEnableProcess is true. OnDrag and
	/// OnEndDrag ignore drags that did not set it.
	/// </summary>
	private bool isDragging;
	public RectTransform mainWindowTransform;
	public LogWindow logWindow;
	public SaveWindow saveWindow;
	public SaveWindow loadWindow;
	public ConfigWindow configWindow;
	public SpriteCanvas spriteCanvas;
	public Background background;
	/// <summary>
	/// True once a DrawBG variant runs in the current script cycle. It is reset at the top of every
	/// ScriptUpdate iteration, and ReleaseObjects keeps the background when it is set.
	/// </summary>
	private bool reservedBackground;
	public SpriteObject[] spriteObjects;
	public AnimationObject[] animationObjects;
	public SelectWindow selectWindow;
	public Film film;
	/// <summary>
	/// Filled once in Start from the components present then. Any IForceWait created later is not
	/// polled.
	/// </summary>
	private IForceWait[] forceWaitObjects;
	/// <summary>
	/// True from the start of each cycle until every force-wait object reports done. OnPressNext
	/// ignores presses while it is true.
	/// </summary>
	private bool isForceWait;
	private ISkippableWait[] skippableWaitObjects;
	/// <summary>
	/// True until the skippable-wait phase of the current cycle ends. OnChangeAuto advances at once
	/// only when it is false.
	/// </summary>
	private bool isSkippableWait;
	/// <summary>
	/// Fade duration passed to Utility.Show and Utility.Hide for the UI, message and menu canvases.
	/// </summary>
	public float windowFadeTime = 0.5f;
	/// <summary>
	/// Real-time pause per cycle while skipping, so skipped cycles are spread over frames instead
	/// of running back to back.
	/// </summary>
	public float skipWait = 0.02f;
	/// <summary>
	/// Starts true, so the first SetMessage or AddMessage fades the message canvas in. It is also
	/// saved and loaded so the canvas state can be restored.
	/// </summary>
	private bool isMessageHide = true;
	/// <summary>
	/// Maps a script sprite id to the pooled SpriteObject that is drawing it.
	/// </summary>
	private Dictionary<int, SpriteObject> spriteObjectDictionary = new Dictionary<int, SpriteObject>();
	/// <summary>
	/// Pool objects drawn in the current cycle. ReleaseObjects keeps these objects and releases the
	/// rest.
	/// </summary>
	private List<SpriteObject> reservedSpriteObjects = new List<SpriteObject>();
	/// <summary>
	/// Maps a decal sprite name to its base sprite name. It starts as a copy of the resource map,
	/// is extended or overridden by SetDecalSprite, and is written into save data.
	/// </summary>
	private Dictionary<string, string> decalSpriteDictionary = new Dictionary<string, string>();
	/// <summary>
	/// Built once in Start from resource settings and not changed afterwards. Load rebuilds the
	/// live map from it.
	/// </summary>
	private Dictionary<string, string> resourcedDecalSpriteDictionary = new Dictionary<string, string>();
	/// <summary>
	/// Maps a script animation id to its pooled AnimationObject.
	/// </summary>
	private Dictionary<int, AnimationObject> animationObjectDictionary = new Dictionary<int, AnimationObject>();
	/// <summary>
	/// Animation counterpart of reservedSpriteObjects.
	/// </summary>
	private List<AnimationObject> reservedAnimationObjects = new List<AnimationObject>();

	void Awake() {
	}

	private IEnumerator Start() {
		SoundManager.Instance.StopAllBGM();

		// FindObjectsOfType returns only active components. The as-casts then pick out those that
		// implement each wait interface.
		Component[] components = FindObjectsOfType<Component>();
		forceWaitObjects = components.Select(c => c as IForceWait).Where(i => i != null).ToArray();
		skippableWaitObjects = components.Select(c => c as ISkippableWait).Where(i => i != null).ToArray();
		// Lets the scroll menu report page changes so the game can resume when it returns to page
		// 0.
		scrollMenu.SetItemChangedAction(OnScrollMenuChange);
		ApplyConfigData();
		messageWaitIcon.SetActive(false);
		ShowUICanvas();
		autoAnime.SetActive(false);
		skipAnime.SetActive(false);

		// デカール用のTextureをすべて取得しておく
		{
			// リソースから使用できるTextureをキャッシュに置いておく
			DecalSpriteSetting[] decalSettings = ResourceManager.GetAllDecalSpriteSettings();
			foreach (DecalSpriteSetting setting in decalSettings) {
				foreach (string decalSprite in setting.decalSpriteNames) {
					// Dictionary.Add throws if the same decal name appears in two settings.
					resourcedDecalSpriteDictionary.Add(decalSprite, setting.baseSpriteName);
				}
			}
			// A separate copy, so script changes to the live map leave the resource map intact for
			// Load.
			decalSpriteDictionary = new Dictionary<string, string>(resourcedDecalSpriteDictionary);

			// Yields one frame before the script or save data is loaded.
			yield return null;
		}

		// DEFAULT resets local flags and starts startScript. LOAD hands this object to
		// SaveDataManager, which restores state through Load. REPLAY starts replayScript without
		// resetting flags. Any other mode loads nothing but still starts the loop.
		if (StateManager.Instance.mode == StateManager.MODE.DEFAULT) {
			FlagManager.Instance.InitializeLocalData();
			scriptController.LoadScriptData(StateManager.Instance.startScript, false);
		} else if (StateManager.Instance.mode == StateManager.MODE.LOAD) {
			SaveDataManager.Instance.LoadLocalData(StateManager.Instance.loadSlotId, this);
		} else if (StateManager.Instance.mode == StateManager.MODE.REPLAY) {
			scriptController.LoadScriptData(StateManager.Instance.replayScript, false);
		}
		// Started after loading, so the first cycle sees the loaded state.
		StartCoroutine(ScriptUpdate());
	}

	public void ApplyConfigData() {
		messageWindow.ApplyConfigData();
	}

	private void Update() {
	}

	private IEnumerator ScriptUpdate() {
		// The loop ends only when Process returns 2. Any other value runs another cycle.
		int ret = 0;
		do {
			// リセットすべきデータ
			reservedBackground = false;
			reservedSpriteObjects.Clear();
			reservedAnimationObjects.Clear();
			// Both flags stay true until their wait phase below finishes, so input handlers can
			// tell which phase is active.
			isForceWait = true;
			isSkippableWait = true;
			messageWaitIcon.SetActive(false);
			quickSaveButton.interactable = false;

			// 強制ウエイト。別のスクリプトを読んだ時にここで合流する
			yield return new WaitWhile(() => { return forceWaitObjects.Any(o => o.IsForceWait()); });
			isForceWait = false;
			quickSaveButton.interactable = true;
			// Autosaves once per cycle, right after the force wait and before any input is
			// awaited.
			SaveDataManager.Instance.SaveLocalData(SaveDataManager.AUTOSAVE, this);

			// スキップ可能ウエイト
			yield return new WaitWhile(() => { return !skipToggle.isOn && skippableWaitObjects.Any(o => o.IsSkippableWait()); });
			if (skipToggle.isOn) {
				// Skipping acts like a press on every skippable object, clears the input wait and
				// hides the wait icon, then pauses for skipWait in unscaled time.
				foreach (ISkippableWait o in skippableWaitObjects) {
					o.OnPressNext();
				}
				waitController.isInputWait = false;
				messageWaitIcon.SetActive(false);
				yield return new WaitForSecondsRealtime(skipWait);
			}
			isSkippableWait = false;

			// オートモード時の諸処理
			if (autoToggle.isOn && !skipToggle.isOn) {
				float time = Time.time;
				// The delay before auto-advance. For example, a speed of 0.5 gives (1 - 0.5) * 2 +
				// 0.5 = 1.5 seconds, 1 gives 0.5 seconds and 0 gives 2.5 seconds.
				float waitTime = (1f - ConfigManager.Instance.autoModeTextForwardingSpeed) * 2f + 0.5f;
				// Time.time is scaled time, so while timeScale is 0 (pause, menu, drag) the
				// countdown stops. The wait also ends early if auto is turned off or
				// IsEnableProcess turns false.
				yield return new WaitWhile(() => { return autoToggle.isOn && waitController.IsEnableProcess && (time + waitTime) > Time.time; });
				// Advances only if auto is still on after the wait, because the user may have
				// turned it off during the wait.
				if (autoToggle.isOn) {
					OnPressNext();
				}
			}
			// Command processing waits until waitController stops reporting IsEnableProcess.
			yield return new WaitWhile(() => { return waitController.IsEnableProcess; });

			// Runs script commands, which call back into the public methods of this class.
			ret = scriptController.Process(false);
		} while (ret != 2);

		// NOTE: 終了時&強制終了時は音を全消去
		SoundManager.Instance.StopAllBGM();
		// Sets the mode back to DEFAULT so the next GameMain scene starts a fresh script instead
		// of reloading.
		StateManager.Instance.mode = StateManager.MODE.DEFAULT;
		SceneManager.LoadScene("Title", true);
	}

	// ユーザの操作系
	public void OnPressNext() {
		// While paused, a press only ends the pause and does not advance.
		if (isPause) {
			EndPause();
			return;
		}

		if (isForceWait) {
			return;
		}

		bool ret = true;
		foreach (ISkippableWait o in skippableWaitObjects) {
			// Using &= instead of && calls every object even after one returns false. The input
			// wait is cleared only when all of them return true.
			ret &= o.OnPressNext();
		}
		if (ret) {
			waitController.isInputWait = false;
			messageWaitIcon.SetActive(false);
		}
	}
	/// <summary>
	/// Shows the wait icon once the message window has finished displaying text.
	/// </summary>
	public void OnCompleteDisplayText() {
		messageWaitIcon.SetActive(true);
	}
	public void OnBeginPress() {
		// Any new press turns off auto and skip.
		CancelToggles();
	}
	private void CancelToggles() {
		autoToggle.isOn = false;
		skipToggle.isOn = false;
	}
	public void OnLongPress() {
		// Freezing timeScale stops scaled-time animations and the auto countdown. OnPressNext or
		// returning to menu page 0 undoes this through EndPause.
		Time.timeScale = 0;
		isPause = true;
		HideUICanvas();
	}
	public void EndPause() {
		Time.timeScale = 1;
		isPause = false;
		ShowUICanvas();
	}
	public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData) {
		// Dragging the menu is allowed only while IsEnableProcess is true, and it freezes time
		// while the menu moves.
		if (!waitController.IsEnableProcess) {
			return;
		}

		isDragging = true;
		Time.timeScale = 0;
		scrollMenu.OnBeginDrag(eventData);
	}
	public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData) {
		if (!isDragging) {
			return;
		}
		scrollMenu.OnDrag(eventData);
	}
	public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData) {
		if (!isDragging) {
			return;
		}
		isDragging = false;
		scrollMenu.OnEndDrag(eventData);
		// Time resumes only if the drag ends back on the main window. Otherwise it stays frozen
		// until OnScrollMenuChange reports page 0.
		if (scrollMenu.IsCurrentItem(mainWindowTransform)) {
			Time.timeScale = 1;
		}
	}
	public void OnScrollMenuChange(int id) {
		// Menuからもとに戻ってきたら再開
		if(id == 0) {
			if (isPause) {
				EndPause();
			} else {
				Time.timeScale = 1;
			}
			ApplyConfigData();
		}

		// 別のコンテンツに行ったら画面がずれていたら戻す
		if (!scrollMenu.IsCurrentItem(logWindow.rectTransform)) {
			logWindow.ResetPosition();
		}
		if (!scrollMenu.IsCurrentItem(saveWindow.rectTransform)) {
			saveWindow.ResetPosition();
		}
		if (!scrollMenu.IsCurrentItem(loadWindow.rectTransform)) {
			loadWindow.ResetPosition();
		}
		if (!scrollMenu.IsCurrentItem(configWindow.rectTransform)) {
			configWindow.ResetPosition();
		}
	}
	public void OnPressMenu() {
		Time.timeScale = 0;
		StartCoroutine(Utility.Show(menuCanvas, windowFadeTime, true, null));
	}
	public void CloseMenu() {
		Time.timeScale = 1;
		StartCoroutine(Utility.Hide(menuCanvas, windowFadeTime, true, null));
	}
	public void OnPressMenuItem(RectTransform item) {
		// The menu closes only when SetCurrentItem reports success.
		if (scrollMenu.SetCurrentItem(item)) {
			StartCoroutine(Utility.Hide(menuCanvas, windowFadeTime, true, null));
		}
	}
	public void OnPressSaveItem(int slotId) {
		// Saving is ignored unless IsEnableProcess is true.
		if (!waitController.IsEnableProcess) {
			return;
		}
		// Only a non-negative slot that already holds data asks for confirmation. Empty slots and
		// negative ids are written at once. After a save, the save window is refreshed and the
		// load window position is reset.
		if (slotId >= 0 && SaveDataManager.Instance.GetSaveData(slotId) != null) {
			Dialog.Current.ShowYN("データを上書きします。\nよろしいですか？", () => {
				SaveDataManager.Instance.SaveLocalData(slotId, this);
				saveWindow.ForceUpdate();
				loadWindow.ResetPosition();
			},() => {
				// On cancel, only the pressed state of the save window is reset.
				saveWindow.ResetPress();
			});
		} else {
			SaveDataManager.Instance.SaveLocalData(slotId, this);
			saveWindow.ForceUpdate();
			loadWindow.ResetPosition();
		}
	}
	public void OnPressQuickSave() {
		CancelToggles();
		OnPressSaveItem(SaveDataManager.QUICKSAVE);
		// The popup uses the same IsEnableProcess check as OnPressSaveItem, so it appears only
		// when the save was actually attempted.
		if (waitController.IsEnableProcess) {
			quickSavePopupBalloon.Pop();
		}
	}
	public void OnLongPressQuickSave() {
		SaveData data = SaveDataManager.Instance.GetSaveData(SaveDataManager.QUICKSAVE);
		// Does nothing if there is no quick save.
		if (data == null) {
			return;
		}
		quickSaveDescriptionText.text = string.Format("{0}\n{1}", data.date.ToString("yyyy/M/d H:mm"), data.message);
		quickSaveDescriptionBalloon.Show();
	}
	public void OnEndLongPressQuickSave() {
		quickSaveDescriptionBalloon.Hide();
	}
	public void OnPressLoadItem(int slotId) {
		// Loading requires data in the slot. A non-negative slot asks for confirmation and a
		// negative id loads at once. A load reloads GameMain in LOAD mode, so Start restores the
		// slot.
		if (SaveDataManager.Instance.GetSaveData(slotId) != null) {
			if (slotId >= 0) {
				Dialog.Current.ShowYN("データをロードします。\nよろしいですか？", () => {
					StateManager.Instance.mode = StateManager.MODE.LOAD;
					StateManager.Instance.loadSlotId = slotId;
					SceneManager.LoadScene("GameMain", true);
				}, () => {
					loadWindow.ForceUpdate();
				});
			} else {
				// クイックロード時はメッセージ出さない
				StateManager.Instance.mode = StateManager.MODE.LOAD;
				StateManager.Instance.loadSlotId = slotId;
				SceneManager.LoadScene("GameMain", true);
			}
		} else {
			// An empty slot only resets the pressed state of the load window.
			loadWindow.ResetPress();
		}
	}
	public void OnPressQuickLoad() {
		CancelToggles();
		OnPressLoadItem(SaveDataManager.QUICKSAVE);
	}
	public void OnLongPressSaveItem(int slotId) {
		// Deletes after confirmation and refreshes both windows, because they show the same slots.
		if (SaveDataManager.Instance.GetSaveData(slotId) != null) {
			Dialog.Current.ShowYN("データを削除します。\nよろしいですか？", () => {
				SaveDataManager.Instance.DeleteLocalData(slotId);
				saveWindow.ForceUpdate();
				loadWindow.ForceUpdate();
			}, () => {
				saveWindow.ResetPress();
				loadWindow.ResetPress();
			});
		} else {
			saveWindow.ResetPress();
			loadWindow.ResetPress();
		}
	}
	public void OnChangeAuto(bool isOn) {
		messageWindow.isAuto = isOn;
		// Turning auto on outside the skippable-wait phase advances at once, instead of waiting
		// for the next cycle's countdown.
		if (isOn && !isSkippableWait) {
			OnPressNext();
		}

		autoAnime.SetActive(isOn);
	}
	public void OnChangeSkip(bool isOn) {
		// Turning skip on sends one press at once. Later cycles skip through the check in
		// ScriptUpdate.
		if (isOn) {
			OnPressNext();
		}
		skipAnime.SetActive(isOn);
	}
	public void OnPressTitle() {
		// Choosing no closes the dialog and does nothing else.
		Dialog.Current.ShowYN("タイトル画面に戻ります。\nよろしいですか？", () => {
			SceneManager.LoadScene("Title");
		}, null);
	}

	// Message
	public void ShowUICanvas() {
		// Stops an unfinished fade so the new one starts from the current alpha.
		if (uiCanvasCoroutine != null) {
			StopCoroutine(uiCanvasCoroutine);
		}
		uiCanvasCoroutine = StartCoroutine(Utility.Show(uiCanvasGroup, windowFadeTime, true, null));
	}
	public void HideUICanvas() {
		if (uiCanvasCoroutine != null) {
			StopCoroutine(uiCanvasCoroutine);
		}
		uiCanvasCoroutine = StartCoroutine(Utility.Hide(uiCanvasGroup, windowFadeTime, true, null));
	}
	public void ShowMessageCanvas() {
		isMessageHide = false;
		if (messageCanvasCoroutine != null) {
			StopCoroutine(messageCanvasCoroutine);
		}
		messageCanvasCoroutine = StartCoroutine(Utility.Show(messageCanvasGroup, windowFadeTime, true, null));
	}
	public void HideMessageCanvas(bool clearMessage = false) {
		isMessageHide = true;
		if (messageCanvasCoroutine != null) {
			StopCoroutine(messageCanvasCoroutine);
		}
		// With clearMessage set, the text is cleared only in the callback after the fade finishes,
		// so the text stays visible while the window fades.
		messageCanvasCoroutine = StartCoroutine(Utility.Hide(messageCanvasGroup, windowFadeTime, true, () => {
			if (clearMessage) {
				ClearMessage();
			}
		}));
	}
	public void SetMessage(string name, string message, string scriptName, int messageId) {
		// A hidden message canvas is faded in before the message is shown.
		if (isMessageHide) {
			ShowMessageCanvas();
		}

		// 未読データなら記憶する
		bool alreadyRead = FlagManager.Instance.IsAlreadyRead(scriptName, messageId);
		// The first time a message is read it is recorded as read, and skip is turned off unless
		// auto is also on, so skipping stops at unread text.
		if (!alreadyRead) {
			FlagManager.Instance.AddAlreadyRead(scriptName, messageId);
			// 未読なのでスキップOFF
			if (skipToggle.isOn && !autoToggle.isOn) {
				skipToggle.isOn = false;
			}
		}

		MessageData data = new MessageData();
		data.name = name;
		// Utility.ApplyRules is applied once, and the same result goes to both the window and the
		// log.
		data.message = Utility.ApplyRules(message);
		data.alreadyRead = alreadyRead;

		messageWindow.SetMessage(data);
		// The log gets its own MessageData instance instead of sharing the one held by the message
		// window.
		logWindow.AddLog(new MessageData { name = data.name, message = data.message, alreadyRead = data.alreadyRead });
		// Every message sets the input wait, which OnPressNext or skip later clears.
		WaitForInput();
	}
	/// <summary>
	/// Uses the same canvas and read-tracking rules as SetMessage, but passes the text on to the
	/// current window message and the log through their Add methods.
	/// </summary>
	public void AddMessage(string message, string scriptName, int messageId) {
		if (isMessageHide) {
			ShowMessageCanvas();
		}

		// 未読データなら記憶する
		bool alreadyRead = FlagManager.Instance.IsAlreadyRead(scriptName, messageId);
		if (!alreadyRead) {
			FlagManager.Instance.AddAlreadyRead(scriptName, messageId);
			// 未読なのでスキップOFF
			if (skipToggle.isOn && !autoToggle.isOn) {
				skipToggle.isOn = false;
			}
		}

		message = Utility.ApplyRules(message);
		messageWindow.AddMessage(message);
		logWindow.AddLogMessage(message);
		WaitForInput();
	}
	public void ClearMessage() {
		messageWindow.ClearMessage();
	}
	public void StartShakingOfWindow(int speed, int level, int attenuation, int vector, int repetition) {
		ShakeObject shakeObject = messageWindow.shakeObject;
		// The shake is skipped when the message window has no ShakeObject. The same check is used
		// for the sprite, background and scene shakes below.
		if (shakeObject != null) {
			shakeObject.StartShake(speed, level, attenuation, vector, repetition);
		}
	}
	public void TerminateShakingOfWindow(int count) {
		ShakeObject shakeObject = messageWindow.shakeObject;
		if (shakeObject != null) {
			shakeObject.TerminateShake(count);
		}
	}
	public void SpringText(int magnification, int count) {
		messageWindow.SpringText(magnification, count);
	}

	// Sprite
	public void DrawSprite(int id, string sprite, int positionX, int positionY, int positionZ, int originPositionX, int originPositionY, int angle, int transparency, int priority, int count) {
		// 上から被せる形で上書き
		// 必要に応じてそのままだと下に隠れる背景が差し替わるので、reservedBackgroundを見てObject側で_downPriorityCountを渡してやる
		if (spriteObjectDictionary.TryGetValue(id, out SpriteObject object_)) {
			// Drawing onto an id that is already in use fades out its old object and unbinds it
			// before a pool object is chosen for the new sprite.
			object_.FadeSprite(count);
			spriteObjectDictionary.Remove(id);
		}

		// Takes the first pool object that is not enabled. If every object is enabled, nothing is
		// drawn and the id stays unbound.
		object_ = spriteObjects.FirstOrDefault(d => !d.IsEnable);
		if (object_ != null) {
			object_.SetSprite(decalSpriteDictionary, sprite, positionX, positionY, positionZ, originPositionX, originPositionY, angle, transparency, priority, count);
			spriteObjectDictionary.Add(id, object_);
			// Reserving the object keeps a scene change later in the same cycle from releasing it.
			reservedSpriteObjects.Add(object_);
		}
	}
	public void MoveSprite(int id, int positionX, int positionY, int positionZ, int angle, int transparency, int styleOfMovements, int styleOfRotating, int count) {
		if (spriteObjectDictionary.TryGetValue(id, out SpriteObject object_)) {
			object_.MoveSprite(positionX, positionY, positionZ, angle, transparency, styleOfMovements, styleOfRotating, count);
		}
	}
	/// <summary>
	/// Unknown ids are ignored.
	/// </summary>
	public void FadeSprite(int id, int count) {
		if (spriteObjectDictionary.TryGetValue(id, out SpriteObject object_)) {
			object_.FadeSprite(count);
			spriteObjectDictionary.Remove(id);
		}
	}
	public void FadeSpriteRange(int startId, int endId, int count) {
		// The range includes both ends, so ids 2 to 4 fade 2, 3 and 4. If startId is greater than
		// endId, nothing happens.
		for (int i = startId; i <= endId; ++i) {
			FadeSprite(i, count);
		}
	}
	public void StartShakingOfSprite(int id, int speed, int level, int attenuation, int vector, int repetition) {
		if (spriteObjectDictionary.TryGetValue(id, out SpriteObject object_)) {
			ShakeObject shakeObject = object_.shakeObject;
			if (shakeObject != null) {
				shakeObject.StartShake(speed, level, attenuation, vector, repetition);
			}
		}
	}
	public void TerminateShakingOfSprite(int id, int count) {
		if (spriteObjectDictionary.TryGetValue(id, out SpriteObject object_)) {
			ShakeObject shakeObject = object_.shakeObject;
			if (shakeObject != null) {
				shakeObject.TerminateShake(count);
			}
		}
	}

	// Decal
	public void SetDecalSprite(string decalSprite, string baseSprite) {
		// Remove followed by Add makes this an overwrite, so the latest call wins for a decal
		// name.
		decalSpriteDictionary.Remove(decalSprite);
		decalSpriteDictionary.Add(decalSprite, baseSprite);
	}

	// Background
	public void DrawBG(string bg, int count) {
		background.DrawBG(bg, count);
		// Marks the background as drawn in this cycle so that ReleaseObjects keeps it. The other
		// DrawBG variants do the same, and the fade methods do not.
		reservedBackground = true;
	}
	public void DrawBGWithMask(string bg, string mask, int styleOfMasking, int count) {
		background.DrawBGWithMask(bg, mask, styleOfMasking, count);
		reservedBackground = true;
	}
	public void DrawBGWithLoop(string bg, int speedX, int speedY, int count) {
		background.DrawBGWithLoop(bg, speedX, speedY, count);
		reservedBackground = true;
	}
	public void DrawBGWithScroll(string bg, int initialX, int initialY, int targetX, int targetY, int fadeCount, int scrollCount) {
		background.DrawBGWithScroll(bg, initialX, initialY, targetX, targetY, fadeCount, scrollCount);
		reservedBackground = true;
	}
	public void FadeBG(int count) {
		background.FadeBG(count);
	}
	public void FadeBGWithMask(string mask, int styleOfMasking, int count) {
		background.FadeBGWithMask(mask, styleOfMasking, count);
	}
	public void StartShakingOfBG(int speed, int level, int attenuation, int vector, int repetition) {
		ShakeObject shakeObject = background.shakeObject;
		if (shakeObject != null) {
			shakeObject.StartShake(speed, level, attenuation, vector, repetition);
		}
	}
	public void TerminateShakingOfBG(int count) {
		ShakeObject shakeObject = background.shakeObject;
		if (shakeObject != null) {
			shakeObject.TerminateShake(count);
		}
	}

	// Scene
	public void DrawScene(string bg, int count) {
		// ChangeScene runs before DrawBG, so reservedBackground reflects only what earlier
		// commands in this cycle drew. The new background, sprite-canvas transition and message
		// fade follow, and the text is cleared after the fade.
		ChangeScene(count);
		DrawBG(bg, 0);
		spriteCanvas.ChangeSpriteCanvas(count);
		HideMessageCanvas(true);
	}
	public void DrawSceneWithMask(string bg, string mask, int styleOfMasking, int styleOfProgress, int count) {
		ChangeScene(count);
		DrawBG(bg, 0);
		spriteCanvas.ChangeSpriteCanvasWithMask(mask, styleOfMasking, count);
		HideMessageCanvas(true);
	}
	public void FadeScene(int count) {
		// The same as DrawScene without a new background. The same order applies to the mask
		// variants.
		ChangeScene(count);
		spriteCanvas.ChangeSpriteCanvas(count);
		HideMessageCanvas(true);
	}
	public void FadeSceneWithMask(string mask, int styleOfMasking, int styleOfProgress, int count) {
		ChangeScene(count);
		spriteCanvas.ChangeSpriteCanvasWithMask(mask, styleOfMasking, count);
		HideMessageCanvas(true);
	}
	public void StartShakingOfScene(int speed, int level, int attenuation, int vector, int repetition) {
		ShakeObject shakeObject = spriteCanvas.shakeObject;
		if (shakeObject != null) {
			shakeObject.StartShake(speed, level, attenuation, vector, repetition);
		}
	}
	public void TerminateShakingOfScene(int count) {
		ShakeObject shakeObject = spriteCanvas.shakeObject;
		if (shakeObject != null) {
			shakeObject.TerminateShake(count);
		}
	}

	// Others
	private void ChangeScene(int count) {
		// ここで古いデータを削除する
		ReleaseObjects();
	}
	/// <summary>
	/// An id that is already bound reuses its object and reinitialises it. Otherwise the first free
	/// pool object is taken, and if none is free the call does nothing.
	/// </summary>
	public void DrawAnimation(int id, string animationName, int positionX, int positionY, int positionZ, int angle, bool invert, int count) {
		// 現在アニメーション中ならそっちは無視して破棄する
		if (!animationObjectDictionary.TryGetValue(id, out AnimationObject object_)) {
			object_ = animationObjects.FirstOrDefault(d => !d.IsEnable);
			if (object_ != null) {
				animationObjectDictionary.Add(id, object_);
			}
		}
		if (object_ != null) {
			object_.Initialize(animationName, positionX, positionY, positionZ, angle, invert, count);
			reservedAnimationObjects.Add(object_);
		}
	}
	public void DeleteAnimation(int id) {
		if (animationObjectDictionary.TryGetValue(id, out AnimationObject object_)) {
			// The object is cleared but stays mapped to its id, so a later DrawAnimation with that
			// id reuses it.
			object_.ClearObject();
		}
	}
	public void DrawFilm(int red, int green, int blue, int alpha, int count) {
		// Counts are in milliseconds, so 500 becomes 0.5 seconds. Each colour value is cast to
		// byte and wraps outside 0 to 255, so 256 becomes 0.
		film.DrawFilm(new Color32((byte)red, (byte)green, (byte)blue, (byte)alpha), count / 1000f);
	}
	public void FadeFilm(int count) {
		film.FadeFilm(count / 1000f);
	}
	public void Blackout(int count) {
		film.Blackout(count / 1000f);
	}
	public void Whiteout(int count) {
		film.Whiteout(count / 1000f);
	}
	public void EnlargeScreen(int x, int y, int magnification, int count) {
		spriteCanvas.EnlargeScreen(x, y, magnification, count);
	}
	public void ResetScreen(int count) {
		spriteCanvas.ResetScreen(count);
	}
	public void PlayBGM(int channel, string bgm, int volume, int count) {
		SoundManager.Instance.PlayBGM(channel, bgm, volume, count);
	}
	public void StopBGM(int channel) {
		SoundManager.Instance.StopBGM(channel);
	}
	public void StopAllBGM() {
		SoundManager.Instance.StopAllBGM();
	}
	public void FadeOutBGM(int channel, int count) {
		SoundManager.Instance.FadeOutBGM(channel, count);
	}
	public void ChangeVolumeOfBGM(int channel, int volume, int count) {
		SoundManager.Instance.ChangeVolumeOfBGM(channel, volume, count);
	}
	public void PlayMovie(string movie, bool skippable) {
		// Adds ".mp4" to the name. Skippable movies are cancelled on input, and the others play
		// with controls hidden.
		Handheld.PlayFullScreenMovie(movie + ".mp4", Color.black, skippable ? FullScreenMovieControlMode.CancelOnInput : FullScreenMovieControlMode.Hidden);
	}
	public void SetWait(int count, bool skippable = true) {
		// Converts milliseconds to seconds and calls the float overload, so 1500 becomes 1.5
		// seconds.
		SetWait(count / 1000f, skippable);
	}
	public void SetWait(float count, bool skippable) {
		if (skippable) {
			waitController.SetSkippableWait(count);
		} else {
			waitController.SetForceWait(count);
		}
	}
	public void WaitForInput() {
		waitController.isInputWait = true;
	}
	public void WaitToFinishSEPlaying(int channel) {
		waitController.SetSePlayingWait(channel);
	}
	public void ShowSelect() {
		// Holds the script with isSelectWait until an item is picked. The callback clears the
		// items, passes the chosen id to the script and releases the wait. An autosave follows
		// right after the select is shown.
		waitController.isSelectWait = true;
		selectWindow.ShowSelect((id) => {
			ClearSelectItem();
			scriptController.OnPressSelectItem(id);
			waitController.isSelectWait = false;
		});
		SaveDataManager.Instance.SaveLocalData(SaveDataManager.AUTOSAVE, this);
	}
	public int SetSelectItem(string message) {
		return selectWindow.SetSelectItem(message);
	}
	public void ClearSelectItem() {
		selectWindow.ClearSelect();
	}

	// Save/Load
	private void ReleaseObjects() {
		// 参照する値がなくなったので背景ファイルをRelease(Unloadは拡大縮小用に参照するテクスチャが残っているので、破棄する)
		if (!reservedBackground) {
			background.Release();
		}

		// 参照する値がなくなったファイルを解放する
		foreach (SpriteObject spriteObject in spriteObjects.Where(s => !reservedSpriteObjects.Contains(s))) {
			spriteObject.Release();
		}
		// ToDictionary builds a new map that holds only the entries for reserved objects.
		spriteObjectDictionary = spriteObjectDictionary.Where(p => reservedSpriteObjects.Contains(p.Value)).ToDictionary(p => p.Key, p => p.Value);
		foreach (AnimationObject animationObject in animationObjects.Where(s => !reservedAnimationObjects.Contains(s))) {
			animationObject.ClearObject();
		}
		animationObjectDictionary = animationObjectDictionary.Where(p => reservedAnimationObjects.Contains(p.Value)).ToDictionary(p => p.Key, p => p.Value);
		// Asks Unity to unload assets that are no longer referenced after the releases above.
		Resources.UnloadUnusedAssets();
	}

	public SaveData CreateSaveData(bool useSS) {
		SaveData saveData = new SaveData();
		// Records the current time, scene name and current message, plus a screenshot only when
		// useSS is true.
		saveData.Initialize(System.DateTime.Now, scriptController.GetCurrentSceneName(), messageWindow.CurrentMessageData.name, messageWindow.CurrentMessageData.message, useSS ? spriteCanvas.GetScreenShot() : null);
		return saveData;
	}

	/// <summary>
	/// The write order here must match the read order in Load exactly, because the stream has no
	/// field markers.
	/// </summary>
	public void Save(BinaryWriter bw) {
		scriptController.Save(bw);
		waitController.Save(bw);
		bw.Write(isMessageHide);
		messageWindow.Save(bw);
		logWindow.Save(bw);

		// decal
		bw.Write(decalSpriteDictionary.Count);
		foreach (KeyValuePair<string, string> pair in decalSpriteDictionary) {
			bw.Write(pair.Key);
			bw.Write(pair.Value);
		}

		// Background
		background.Save(bw);

		// Sprite
		bw.Write(spriteObjectDictionary.Count);
		foreach (KeyValuePair<int, SpriteObject> pair in spriteObjectDictionary) {
			bw.Write(pair.Key);
			pair.Value.Save(bw);
		}
		selectWindow.Save(bw);
		film.Save(bw);
		spriteCanvas.Save(bw);
	}
	public void Load(BinaryReader br) {
		scriptController.Load(br);
		waitController.Load(br);
		// The message canvas is shown only after the message window has loaded, so the window
		// already has its text when it fades in.
		isMessageHide = br.ReadBoolean();
		messageWindow.Load(br);

		if (!isMessageHide) {
			ShowMessageCanvas();
		}
		logWindow.Load(br);

		// decal
		decalSpriteDictionary.Clear();
		// リソースにある分は残しておく
		decalSpriteDictionary = new Dictionary<string, string>(resourcedDecalSpriteDictionary);

		// The live decal map was rebuilt from the resource map, so each saved pair is added on top
		// of it and overrides any resource entry with the same name.
		int decalDictionaryCount = br.ReadInt32();
		for (int i = 0; i < decalDictionaryCount; ++i) {
			string decalSprite = br.ReadString();
			string baseSprite = br.ReadString();
			SetDecalSprite(decalSprite, baseSprite);
		}

		// Background
		background.Load(br);

		// Sprite
		foreach (SpriteObject spriteObject in spriteObjects) {
			spriteObject.Release();
		}
		spriteObjectDictionary.Clear();
		int dictionaryCount = br.ReadInt32();
		for (int i = 0; i < dictionaryCount; ++i) {
			int key = br.ReadInt32();
			// When no pool object is free, the last object is reused for the entry.
			SpriteObject spriteObject = spriteObjects.FirstOrDefault(d => !d.IsEnable);
			if (spriteObject == null) {
				spriteObject = spriteObjects.Last();
			}
			spriteObject.Load(br, decalSpriteDictionary);
			spriteObjectDictionary.Add(key, spriteObject);
		}

		selectWindow.Load(br);
		film.Load(br);
		spriteCanvas.Load(br);
		// A select that was open when the game was saved is shown again, which also restores its
		// callback and wait flag and autosaves.
		if (selectWindow.IsSelectWait) {
			ShowSelect();
		}
	}
}
