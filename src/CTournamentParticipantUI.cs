/*
 * SetData fills one leaderboard row. The position and name are joined with a dot, so position 3
 * and name Ann show as 3.Ann. It then asks for the avatar by id and swaps the sprite only when one
 * comes back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CTournamentParticipantUI : MonoBehaviour
{
  #region Public variables

  public Text PositionNameText;
  public Text ScoreText;
  public Image AvatarImage;
  #endregion

  #region Private variables

  private static Dictionary<string, Sprite> CacheFBAvatar;
  private string m_FBId;
  #endregion

  //Set data for leaderboard panels
  public void SetData(int _Position, string _Name, string _FBId, int _Score)
  {
    PositionNameText.text = _Position.ToString() + "." + _Name;
    m_FBId = _FBId;
    ScoreText.text = _Score.ToString();
    UserManager.Instance.GetFBAvatar(m_FBId, (Sprite Avatar) =>
    {
      if (Avatar)
      {
        AvatarImage.sprite = Avatar;
      }
    }, 210);
  }
}
