using System;
using UnityEngine;

[Serializable]
public class Orientation
{
    public Vector3Int forward;
    public Vector3Int up;

    // Unity's axes are left-handed, so right is up x forward.
    public Vector3Int right
    {
        get { return Cross(up, forward); }
    }

    public Orientation()
    {
        forward = new Vector3Int(0, 0, 1);
        up = new Vector3Int(0, 1, 0);
    }

    public Orientation(Orientation other)
    {
        forward = other.forward;
        up = other.up;
    }

    /// <summary>
    /// For a face whose up is its outward direction. Forward is any direction at right angles to it.
    /// </summary>
    public Orientation(Vector3Int up)
    {
        this.up = up;
        forward = up.z == 0 ? new Vector3Int(0, 0, 1) : new Vector3Int(0, 1, 0);
    }

    public Orientation(Vector3Int forward, Vector3Int up)
    {
        this.forward = forward;
        this.up = up;
    }

    public static int Dot(Vector3Int a, Vector3Int b)
    {
        return a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public static Vector3Int Cross(Vector3Int a, Vector3Int b)
    {
        return new Vector3Int(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public Vector3Int GlobalFromLocal(Vector3Int local)
    {
        return local.x * right + local.y * up + local.z * forward;
    }

    /// <summary>
    /// The one of forward, -forward, right and -right nearest the direction once its part along up
    /// is removed.
    /// </summary>
    public Vector3Int projectOntoHorizontal(Vector3 dir)
    {
        Vector3 flat = dir - Vector3.Dot(dir, up) * (Vector3)up;
        Vector3Int best = forward;
        foreach (Vector3Int candidate in new[] { forward, -forward, right, -right })
        {
            if (Vector3.Dot(flat, candidate) > Vector3.Dot(flat, best))
            {
                best = candidate;
            }
        }
        return best;
    }

    public void EnforceForwardDir(Vector3Int dir)
    {
        TurnOnto(forward, dir, up);
    }

    public void EnforceUpDir(Vector3Int dir)
    {
        TurnOnto(up, dir, forward);
    }

    // The least turn that takes 'from' onto 'to'; opposite directions take a half turn about halfTurnAxis.
    void TurnOnto(Vector3Int from, Vector3Int to, Vector3Int halfTurnAxis)
    {
        if (from == -to)
        {
            RotateAroundAxis(halfTurnAxis, 2);
        }
        else if (from != to)
        {
            RotateAroundAxis(Cross(from, to), 1);
        }
    }

    /// <summary>
    /// Turns n quarter turns about the axis, as Unity turns: a positive turn about up takes forward
    /// to right. A negative n turns the other way.
    /// </summary>
    public void RotateAroundAxis(Vector3Int axis, int n)
    {
        for (int i = 0; i < ((n % 4) + 4) % 4; i++)
        {
            forward = Dot(axis, forward) * axis + Cross(axis, forward);
            up = Dot(axis, up) * axis + Cross(axis, up);
        }
    }
}
