/*
 * Serializable record for one other slot game offered in the store, holding its name, app id,
 * picture and link fields and its load flags.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using CodeStage.AntiCheat.ObscuredTypes;




[System.Serializable]
public class StoreMoreSlotRec
{
    public string Name;
    public Boolean Active;
    public string FileNameKey;
    public string AppId;
    public string PicUrl;
    public string NetUrl;
    public Boolean IsNeedLoadPic;
    public Boolean IsSync;
}
