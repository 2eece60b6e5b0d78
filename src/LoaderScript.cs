/*
 * Start runs as a coroutine. It picks KefaSlotScene, or UserManager.SlotSceneName when
 * ShowRealScene is set. It sets the ad interstitial flag before starting the load, then yields on
 * an async load of that scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class LoaderScript : MonoBehaviour
{
    public GameObject RootObject;   
    public bool ErrorLoaded = true;
    public Text MessageText;
    public Text LoadingProcText;
    public Image BackLoadingIndicatorImage;
    public Image LoadingIndicatorImage;

    private string AssetBundleStore;
    private bool StopUpdate;

    private IEnumerator Start()
    {
        string sceneName = "KefaSlotScene";
        if (UserManager.Instance.ShowRealScene)
        {
            sceneName = UserManager.Instance.SlotSceneName;
        }       
        

        ZalsaNia.Ads.Instance.NeedShowInterstition = true;
        AsyncOperation async = Application.LoadLevelAsync(sceneName);
        yield return async;
       
    }
}
