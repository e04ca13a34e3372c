/*
 * Runs the title screen: it fades in the title image, starts the title music and handles the
 * buttons. Starting, resuming and loading all set StateManager's mode and load slot and then load
 * the GameMain scene, so those fields must be written before LoadScene is called. The load and
 * config windows reset their position and then fade their CanvasGroup in over 0.2 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class TitleController : MonoBehaviour
{
    public Image titleImage;
    public GameObject[] noClearedHideObjects;

    public SaveWindow loadWindow;
    public CanvasGroup loadWinddowCanvas;
        
    public ConfigWindow configWindow;
    public CanvasGroup configWindowCanvas;

    public HowToPlayWindow howToPlayWindow;

    void Start()
    {
        // Alpha is set to zero on the canvas renderer first, so the two-second CrossFadeAlpha
        // starts from invisible.
        titleImage.canvasRenderer.SetAlpha(0f);
        titleImage.CrossFadeAlpha(1f, 2f, false);

        // Every object in this list is deactivated on each start, with no condition checked.
        foreach(var obj in noClearedHideObjects)
        {
            obj.SetActive(false);
        }

        SoundManager.Instance.PlayBGM(0, "title");
    }

    public void OnPressStart()
    {
        var data = SaveDataManager.Instance.GetSaveData(SaveDataManager.AUTOSAVE);
        // A save in the autosave slot means an earlier session was left unfinished; the yes branch
        // resumes it in MODE.LOAD and the no branch starts a new game in MODE.DEFAULT.
        if(data != null)
        {
            Dialog.Current.ShowYN("中断データがあります。\nロードしますか？", () =>
            {
                StateManager.Instance.mode = StateManager.MODE.LOAD;
                StateManager.Instance.loadSlotId = SaveDataManager.AUTOSAVE;
                SceneManager.LoadScene("GameMain");
            }, () =>
            {
                StateManager.Instance.mode = StateManager.MODE.DEFAULT;
                SceneManager.LoadScene("GameMain");
            });
        }
        else
        {
            StateManager.Instance.mode = StateManager.MODE.DEFAULT;
            SceneManager.LoadScene("GameMain");
        }
    }

    public void OnPressLoad()
    {
        loadWindow.ResetPosition();
        StartCoroutine(Utility.Show(loadWinddowCanvas, 0.2f, false));
    }

    public void CloseLoadWindow()
    {
        StartCoroutine(Utility.Hide(loadWinddowCanvas, 0.2f, false));
    }

    public void OnPressLoadItem(int slotId)
    {
        var data = SaveDataManager.Instance.GetSaveData(slotId);
        // An empty slot is ignored, so tapping it does nothing.
        if (data != null)
        {
            StateManager.Instance.mode = StateManager.MODE.LOAD;
            StateManager.Instance.loadSlotId = slotId;
            SceneManager.LoadScene("GameMain", true);
        }
    }

    public void OnLongPressLoadItem(int slotId)
    {
        var data = SaveDataManager.Instance.GetSaveData(slotId);
        if (data != null)
        {
            Dialog.Current.ShowYN("データを削除します。\nよろしいですか？", () =>
            {
                SaveDataManager.Instance.DeleteLocalData(slotId);
                // The window is refreshed after the delete so the removed slot no longer shows its
                // data.
                loadWindow.ForceUpdate();
            }, null);
        }
    }


    public void OnPressConfig()
    {
        configWindow.ResetPosition();
        StartCoroutine(Utility.Show(configWindowCanvas, 0.2f, false));
    }

    public void CloseConfigWindow()
    {
        StartCoroutine(Utility.Hide(configWindowCanvas, 0.2f, false));
    }


    public void OnPressGallery()
    {
    }

    public void OnPressReplay()
    {
    }

    public void OnPressHowToPlay()
    {
        howToPlayWindow.Show();
    }

    public void OnPressOfficialSite()
    {
        Application.OpenURL("https://studio-site.example/13h/");
    }
}
