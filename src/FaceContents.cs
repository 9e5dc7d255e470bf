/*
 * Describes one face of a grid cell: its type and its orientation, whose up is the outward
 * direction used for placing. IsSolid treats solid, grate and gravity faces as blocking movement.
 * BlocksFire lets grates pass fire. UpdateVisual creates a prefab for the type, or destroys it
 * when the type is Empty. The face is placed half a unit out from the cell centre.
 */
using System;
using TMPro;
using UnityEngine;

[Serializable]
public class FaceContents
{
    public enum FaceType
    {
        Empty,
        Solid,
        Grate,
        Water,
        Grav
    }
    public FaceType type;

    public Orientation orientation;


    [NonSerialized] public Level level;
    [NonSerialized] public Vector3Int pos;

    [NonSerialized] public GameObject go;

    [NonSerialized] public StaticAssets staticAssets;

    public FaceContents(Level level)
    {
        type = FaceType.Empty;
        orientation = new Orientation();
        this.level = level;
    }

    public FaceContents(Vector3Int outDir, Level level)
    {
        type = FaceType.Empty;
        orientation = new Orientation(outDir);
        this.level = level;
    }
    /// <summary>
    /// Leaves level unset, so it must be assigned before UpdateVisual runs on a non-Empty face.
    /// </summary>
    public FaceContents(Vector3Int outDir)
    {
        type = FaceType.Empty;
        orientation = new Orientation(outDir);
    }

    public bool IsSolid()
    {
        // Water is not solid, because movement treats it as a separate case.
        return (type == FaceType.Solid || type == FaceType.Grate || type == FaceType.Grav);
    }

    public bool BlocksFire()
    {
        // Grates block movement but not fire.
        return (IsSolid() && !(type == FaceType.Grate));
    }

    public void UpdateVisual()
    {
        if(type == FaceType.Empty)
        {
            // Setting a face to Empty removes its object on the next refresh.
            if (go != null)
            {
                UnityEngine.Object.Destroy(go);
                go = null;
            }
            return;
        }
        if (staticAssets == null)
        {
            staticAssets = GameObject.FindObjectOfType<StaticAssets>();
        }
        // The prefab is picked only while no object exists. Later calls just re-parent and
        // re-place it.
        if (go == null)
        {
            switch (type)
            {
                case FaceType.Empty:
                    break;
                case FaceType.Solid:
                    go = GameObject.Instantiate(staticAssets.FacePrefabSolid);
                    break;
                case FaceType.Water:
                    go = GameObject.Instantiate(staticAssets.FacePrefabWater);
                    break;
                case FaceType.Grate:
                    go = GameObject.Instantiate(staticAssets.FacePrefabGrate);
                    break;
                case FaceType.Grav:
                    go = GameObject.Instantiate(staticAssets.FacePrefabGrav);
                    break;
            }
        }
        go.transform.parent = level.go.transform;
        // Half a unit along the outward up puts the face on the cell boundary.
        go.transform.position = pos + orientation.up * 0.5f;
        go.transform.rotation = Quaternion.LookRotation(orientation.forward, orientation.up);
    }

    public void DestroySelf()
    {
        if(go != null)
        {
            UnityEngine.Object.Destroy(go);
            go = null;
        }
    }
}
