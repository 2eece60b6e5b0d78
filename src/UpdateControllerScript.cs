using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;

public class UpdateControllerScript : MonoBehaviour
{
	[HideInInspector]
	public MenuControllerScript MenuController;

	public Text MessageText;
	public RawImage MessageRawImage;
	public Button PlayAppButton;

	public GameObject ContentParent;


	public void InitUpdateController(MenuControllerScript Delegate)
	{
		MenuController = Delegate;
	}

	public void CheckVersion()
	{
        if (UserManager.Instance.UpdateMessageShowed)
            return;

		float CurrentVesion = 0.0f;
		float RecommendedMinVersion = 0.0f;
		float RequiredMinVersion = 0.0f;

		if (!float.TryParse(Application.version, out CurrentVesion))
			CurrentVesion = 0.0f;

		if (!float.TryParse(UserManager.Instance.RecommendedMinVersion, out RecommendedMinVersion))
			RecommendedMinVersion = 0.0f;

		if (!float.TryParse(UserManager.Instance.RequiredMinVersion, out RequiredMinVersion))
			RequiredMinVersion = 0.0f;

        Debug.Log("CurrentVesion=" + CurrentVesion.ToString() + " RecommendedMinVersion=" + RecommendedMinVersion.ToString() + " RequiredMinVersion=" + RequiredMinVersion.ToString());

		ContentParent.gameObject.SetActive(false);
		MessageRawImage.gameObject.SetActive(false);

        if (CurrentVesion != 0.0f && RequiredMinVersion != 0.0f && CurrentVesion < RequiredMinVersion)
		{
			StartCoroutine(ShowRequiredUpdateDialog());
		}
        else if (CurrentVesion != 0.0f && RecommendedMinVersion != 0.0f && CurrentVesion < RecommendedMinVersion)
		{
			StartCoroutine(ShowRecommendedUpdateDialog());
		}
	}

	IEnumerator ShowRequiredUpdateDialog()
	{
		UserManager.Instance.UpdateMessageShowed = true;

		if (UserManager.Instance.ImageUpdateRequiredUrl != string.Empty)
			yield return StartCoroutine(LoadOneImageFromWEB(UserManager.Instance.ImageUpdateRequiredUrl, Application.persistentDataPath + "/update.pc"));
		
		MenuController.SlotsButton.gameObject.SetActive(false);
		MenuController.LeaderboardButton.gameObject.SetActive(false);
		MenuController.TournamentsHistoryButton.gameObject.SetActive(false);
		PlayAppButton.gameObject.SetActive(false);

		ContentParent.gameObject.SetActive(true);

		MessageText.text = UserManager.Instance.UpdateRequiredText;
	}

	IEnumerator ShowRecommendedUpdateDialog()
	{
		UserManager.Instance.UpdateMessageShowed = true;

		if (UserManager.Instance.ImageUpdateRecommendedUrl != string.Empty)
			yield return StartCoroutine(LoadOneImageFromWEB(UserManager.Instance.ImageUpdateRecommendedUrl, Application.persistentDataPath + "/update.pc"));
		
		MenuController.SlotsButton.gameObject.SetActive(false);
		MenuController.LeaderboardButton.gameObject.SetActive(false);
		MenuController.TournamentsHistoryButton.gameObject.SetActive(false);
		
		PlayAppButton.gameObject.SetActive(true);
		ContentParent.gameObject.SetActive(true);
		
		MessageText.text = UserManager.Instance.UpdateRecommendedText;
	}

    IEnumerator LoadOneImageFromWEB(string SourceUrl, string DestFileName)
    {
		string storeFileName = DestFileName;

		//create a texture to load the texture to.
		Texture2D texture = new Texture2D(2, 2);
		
		//Create a new WWW Object Using the URL provided... This will start the Download.
		WWW tw = new WWW(SourceUrl);
		
		//wait for the download to finish.
        yield return tw;
		
		
		//Load into texture
        tw.LoadImageIntoTexture(texture);

		bool hasError = !(tw.error == null);
		
		tw.Dispose();
		tw = null;
		
		if (!hasError)
		{
			
			byte[] bytes = texture.EncodeToPNG();
			File.WriteAllBytes(storeFileName, bytes);

			LoadImageFromFile(DestFileName);
		}
		else
		{
			Debug.Log("ERROR LOAD FILE " + SourceUrl);
		}

		//clean up
		Object.Destroy(texture);
    }

    void LoadImageFromFile(string FileName)
    {
		if(System.IO.File.Exists(FileName))
		{
			byte[] ImageBytes = System.IO.File.ReadAllBytes(FileName);
			Texture2D NewTexture = new Texture2D(2, 2);
			NewTexture.LoadImage(ImageBytes);

			MessageRawImage.texture = NewTexture;
			MessageRawImage.texture.wrapMode = TextureWrapMode.Clamp;
			MessageRawImage.SetNativeSize();

			MessageRawImage.gameObject.SetActive(true);
		}
	}

	public void UpdateAppButtonPressed()
	{
		Debug.Log("UpdateAppButtonPressed");
		
		Application.OpenURL(UserManager.Instance.SlotUpdateUrl);
		Application.Quit();
	}

	public void PlayAppButtonPressed()
	{
		Debug.Log("PlayAppButtonPressed");

		ContentParent.gameObject.SetActive(false);
		
		MenuController.SlotsButton.gameObject.SetActive(true);
		MenuController.LeaderboardButton.gameObject.SetActive(true);
		MenuController.TournamentsHistoryButton.gameObject.SetActive(true);
	}
}
