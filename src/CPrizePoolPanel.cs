/*
 * One row of a prize table: the place and its prize, parented under a page at a downward offset.
 */
using UnityEngine;
using UnityEngine.UI;

public class CPrizePoolPanel : MonoBehaviour
{
    public Text PlaceText;
    public Text PrizeText;

    public void Init(int _Place, int _Prize, int _PositionOffsetY, RectTransform _ParentPage)
    {
        PlaceText.text = _Place.ToString();
        PrizeText.text = UserManager.Instance.FormatCredits(_Prize);
        gameObject.GetComponent<Transform>().SetParent(_ParentPage);
        transform.localScale = new Vector3(1f, 1f, 1f);
        transform.localPosition = new Vector3(0f, -_PositionOffsetY, 0f);
    }
}
