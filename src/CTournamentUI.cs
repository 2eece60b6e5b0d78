/*
 * A component whose Start and Update are both empty.
 */
using UnityEngine;

public class CTournamentUI : MonoBehaviour
{
	void Start ()
	{
		
	}
	void Update ()
	{
		
	}
}
