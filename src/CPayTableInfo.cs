/*
 * The slot's pay table shown in the info menu's pages; the scripts here call nothing on it.
 */
using UnityEngine;

public class CPayTableInfo : MonoBehaviour
{
}
