using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class StartupController : MonoBehaviour
{
    public CanvasGroup[] fadeLogos;

    IEnumerator Start()
    {
        yield return null;

#if !UNITY_EDITOR
        if (!Debug.isDebugBuild)
        {

            var path = GooglePlayDownloader.GetExpansionFilePath();
            if(path == null)
            {
                AndroidDialog.ShowDialog(false, null, "エラーが発生しました。\nアプリケーションを終了します。",
                    "OK", AndroidDialog.SetQuitFlag, null, null);
                yield break;
            }
            var mainPath = GooglePlayDownloader.GetMainOBBPath(path);
            if (mainPath == null)
            {
                GooglePlayDownloader.FetchOBB();
            }
            
        }            
#endif
        // load manager
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Manager", LoadSceneMode.Additive);

        foreach (var fadeLogo in fadeLogos)
        {
            yield return Utility.Show(fadeLogo, 2f, true);
            yield return new WaitForSeconds(1f);
            yield return Utility.Hide(fadeLogo, 2f, true);
            yield return new WaitForSeconds(1f);
        }

        // wait manager
        yield return new WaitUntil(() => ResourceManager.IsInitialized);

        // to title
        SceneManager.LoadScene("Title");
        UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("Startup");
    }
}
