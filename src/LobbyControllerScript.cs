/*
 * An empty MonoBehaviour; CTournamentInfo holds a reference to it through LobbyController.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class LobbyControllerScript : MonoBehaviour
{

}
