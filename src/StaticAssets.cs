using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The prefabs and materials that the level, the camera and the stars are built from.
/// </summary>
public class StaticAssets : MonoBehaviour
{
    public GameObject BlockPrefabPlayer;
    public GameObject BlockPrefabCampfire;
    public GameObject BlockPrefabMarshmallow;
    public GameObject BlockPrefabSign;
    public GameObject BlockPrefabLevel;

    public GameObject FacePrefabSolid;
    public GameObject FacePrefabWater;
    public GameObject FacePrefabGrate;
    public GameObject FacePrefabGrav;

    public GameObject splash;
    public GameObject camOriginPrefab;
    public GameObject cursorPrefab;
    public GameObject ambientStarsSinglePrefab;

    // Indexed by Level.SunType.
    public List<GameObject> SunPrefabs = new List<GameObject>();

    // Raw, toasted and burnt, indexed by a corner's burn sum.
    public List<Material> MallowMaterials = new List<Material>();
}
