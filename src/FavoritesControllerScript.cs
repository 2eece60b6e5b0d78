/*
 * Holds a list of slot names and tests membership by a linear scan with exact, case-sensitive
 * comparison. Start replaces any Inspector values with an empty list, and InitBuildPreviewImage
 * only stores the menu controller.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class FavoritesControllerScript : MonoBehaviour
{
    [HideInInspector]
    public MenuControllerScript MenuController;

    public GameObject ContentParent;
    public List<string> FavoritesSlotList; 

    void Start()
    {
        FavoritesSlotList = new List<string>();
    }

    public void InitBuildPreviewImage(MenuControllerScript Delegate)
    {
        MenuController = Delegate;        
    }

    public void BuildIcon()
    {
    }

    public bool FindedSlotInFavoritesList(string SlotName)
    {
        foreach (string item in FavoritesSlotList)
        {
          if (item == SlotName)
          {
              return true;
          }
        }
        return false;
    } 
}
