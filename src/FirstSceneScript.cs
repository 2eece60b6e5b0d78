/*
 * Sets the camera aspect, passes this scene's slot name and minimum bet to UserManager, then loads
 * the Loading scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FirstSceneScript : MonoBehaviour
{
  public string SlotSceneName;
  public int MinBetAvaibleSlot = 1;

  void Start()
  {
    GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
    UserManager.Instance.SlotSceneName = SlotSceneName;
    UserManager.Instance.MinBetAvaibleSlot = MinBetAvaibleSlot;
    SceneManager.LoadScene("Loading");
  }
}
