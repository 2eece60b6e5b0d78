/*
 * One leaderboard row: Init fills its texts, formats the score with the user manager's credit
 * format, parents the row under a page and places it at a downward offset, while LoadPhotoImage
 * can later fetch the avatar for the stored FacebookId.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GameSparks;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine.SceneManagement;

public class CLeaderboardPanel : MonoBehaviour
{
    public Text PlaceText;
    public Text NameText;
    public Text Country;
    public Text ScoreText;
    public Image UserAvatarImage;

    [HideInInspector]
    public string FacebookId;

    public void Init(int _Place, string _Id, string _Name, string _Country, int _Score, int _PositionOffsetY, RectTransform _ParentPage)
    {
        FacebookId = _Id;
        PlaceText.text = _Place.ToString();
        NameText.text = _Name;
        Country.text = _Country;
        ScoreText.text = UserManager.Instance.FormatCredits(_Score);
        // SetParent keeps the world transform, so scale and position are set afterwards, in the
        // page's local space.
        gameObject.GetComponent<Transform>().SetParent(_ParentPage);
        transform.localScale = new Vector3(1f, 1f, 1f);
        // The offset is negated so that rows go downward from the top of the content.
        transform.localPosition = new Vector3(0f, -_PositionOffsetY, 0f);
    }

    public IEnumerator LoadPhotoImage()
    {
        // Waits for the avatar coroutine to finish; the sprite is only replaced when an avatar
        // comes back.
        yield return StartCoroutine(UserManager.Instance.GetFBAvatarCoroutine(FacebookId, (Avatar) =>
        {
            if (Avatar)
            {
                UserAvatarImage.sprite = Avatar;
            }
        }, 100));
    }
}
