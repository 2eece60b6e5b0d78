/*
 * Compares the app version with the required and recommended minimums held in UserManager and
 * shows an update dialog. Once UserManager's UpdateMessageShowed flag is set, no dialog is shown
 * again. Below the required minimum, the menu buttons and the play button are hidden, leaving only
 * the update action. Below the recommended minimum, the play button stays, and
 * PlayAppButtonPressed closes the dialog and restores the menu. Before either dialog appears, an
 * optional image is downloaded, saved as a PNG and loaded back into MessageRawImage.
 */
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
        // The flag is set when a dialog starts, so later calls do nothing.
        if (UserManager.Instance.UpdateMessageShowed)
            return;

		System.Version CurrentVersion = ParseVersion(Application.version);
		System.Version RecommendedMinVersion = ParseVersion(UserManager.Instance.RecommendedMinVersion);
		System.Version RequiredMinVersion = ParseVersion(UserManager.Instance.RequiredMinVersion);

        Debug.Log("CurrentVersion=" + CurrentVersion + " RecommendedMinVersion=" + RecommendedMinVersion + " RequiredMinVersion=" + RequiredMinVersion);

		ContentParent.gameObject.SetActive(false);
		MessageRawImage.gameObject.SetActive(false);

        // The required check wins over the recommended one, and a version that cannot be parsed on
        // either side skips that check.
        if (CurrentVersion != null && RequiredMinVersion != null && CurrentVersion < RequiredMinVersion)
		{
			StartCoroutine(ShowRequiredUpdateDialog());
		}
        else if (CurrentVersion != null && RecommendedMinVersion != null && CurrentVersion < RecommendedMinVersion)
		{
			StartCoroutine(ShowRecommendedUpdateDialog());
		}
	}

	/// <summary>
	/// Reads a version part by part, so 1.10 is newer than 1.9 and 1.9 equals 1.9.0. A string that
	/// is no version gives null, which skips the check.
	/// </summary>
	static System.Version ParseVersion(string _Version)
	{
		System.Version Result;
		// System.Version needs at least two parts, so a lone number such as 3 is read as 3.0.
		if (_Version == null || !System.Version.TryParse(_Version.Contains(".") ? _Version : _Version + ".0", out Result))
			return null;
		// Build and revision parts that are missing come back as -1 and are set to 0 here.
		return new System.Version(Result.Major, Result.Minor, System.Math.Max(Result.Build, 0), System.Math.Max(Result.Revision, 0));
	}

	IEnumerator ShowRequiredUpdateDialog()
	{
		UserManager.Instance.UpdateMessageShowed = true;

		// When an image URL is set, the dialog waits for the download to finish, successful or
		// not, before it appears.
		if (UserManager.Instance.ImageUpdateRequiredUrl != string.Empty)
			yield return StartCoroutine(LoadOneImageFromWEB(UserManager.Instance.ImageUpdateRequiredUrl, Application.persistentDataPath + "/update.pc"));
		
		// Menu buttons and the play button are hidden so that only the update action is left.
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
		
		// The play button lets the player dismiss this dialog through PlayAppButtonPressed.
		PlayAppButton.gameObject.SetActive(true);
		ContentParent.gameObject.SetActive(true);
		
		MessageText.text = UserManager.Instance.UpdateRecommendedText;
	}

    IEnumerator LoadOneImageFromWEB(string SourceUrl, string DestFileName)
    {
		//create a texture to load the texture to.
		Texture2D texture = new Texture2D(2, 2);
		
		//Create a new WWW Object Using the URL provided... This will start the Download.
		WWW tw = new WWW(SourceUrl);
		
		//wait for the download to finish.
        yield return tw;
		
		
		//Load into texture
        tw.LoadImageIntoTexture(texture);

		// The error is read before Dispose, which releases the request.
		bool hasError = tw.error != null;
		
		tw.Dispose();
		tw = null;
		
		if (!hasError)
		{
			
			// The image is saved as a PNG and read back from the file into a new texture, so this
			// texture can be destroyed at the end while the display keeps its own copy.
			byte[] bytes = texture.EncodeToPNG();
			File.WriteAllBytes(DestFileName, bytes);

			LoadImageFromFile(DestFileName);
		}
		else
		{
			Debug.Log("ERROR LOAD FILE " + SourceUrl);
		}

		//clean up
		Object.Destroy(texture);
    }

    /// <summary>
    /// Does nothing if the file is missing, which leaves the image hidden; otherwise it shows the
    /// image at its pixel size with clamped wrapping.
    /// </summary>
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
		
		// Opens the update link, then quits the app.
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
