/*
 * Holds a village layout as a list of building entries.
 */
using UnityEngine;
using System.Collections.Generic;



public class DefaultVillage : MonoBehaviour
{

	public List<SaveData.MiniBuildInfo> Default_Map;
}
