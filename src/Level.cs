using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[Serializable]
public class Level
{
    public enum CoreType
    {
        None,
        Cube
    }

    public enum SunType
    {
        Day,
        Sunset,
        Night
    }

    public enum WinState
    {
        Playing,
        Win,
        Loss
    }

    // Indexed x, then y, then z. Reading a cell that is not there yet makes an Empty one.
    public DList<DList<DList<BlockContents>>> blocks;
    public string name = "";
    public bool official;
    public CoreType coreType;
    public SunType sunType;
    public int turnCnt = -1;
    // -1 means no turn limit.
    public int maxTurnCnt = -1;
    public WinState winState;
    public Vector3Int lastKnownPlayerPos;

    [NonSerialized] public float animation;
    [NonSerialized] public GameObject go;
    [NonSerialized] GameObject sun;

    public Level()
    {
        blocks = new DList<DList<DList<BlockContents>>>(RowAt);
    }

    DList<DList<BlockContents>> RowAt(int x)
    {
        return new DList<DList<BlockContents>>(ColumnAt(x));
    }

    Func<int, DList<BlockContents>> ColumnAt(int x)
    {
        return y => new DList<BlockContents>(EmptyAt(x, y));
    }

    Func<int, BlockContents> EmptyAt(int x, int y)
    {
        return z => new BlockContents(this, new Vector3Int(x, y, z), BlockContents.BlockType.Empty);
    }

    public BlockContents this[Vector3Int pos]
    {
        get { return blocks[pos.x][pos.y][pos.z]; }
        set { blocks[pos.x][pos.y][pos.z] = value; }
    }

    // A copy of the cells, so the action may read cells that are not there yet.
    List<BlockContents> AllBlocks()
    {
        return blocks.SelectMany(row => row).SelectMany(column => column).ToList();
    }

    public void ExecForAllBlocks(Action<BlockContents> action)
    {
        foreach (BlockContents block in AllBlocks())
        {
            action(block);
        }
    }

    public BlockContents GetPlayerOrLast()
    {
        List<BlockContents> all = AllBlocks();
        return all.FirstOrDefault(block => block.type == BlockContents.BlockType.Player) ?? all.Last();
    }

    /// <summary>
    /// A cube of size^3 cells centred on (0,0,0), with every outward face Solid.
    /// </summary>
    public static Level MakeCube(int size)
    {
        Level level = new Level();
        level.coreType = CoreType.Cube;
        int min = -size / 2;
        Func<int, bool> inside = c => c >= min && c < min + size;
        for (int x = min; x < min + size; x++)
        {
            for (int y = min; y < min + size; y++)
            {
                for (int z = min; z < min + size; z++)
                {
                    Vector3Int pos = new Vector3Int(x, y, z);
                    for (int i = 0; i < 6; i++)
                    {
                        Vector3Int n = pos + new BlockContents.FaceDirection(i).dir;
                        if (!inside(n.x) || !inside(n.y) || !inside(n.z))
                        {
                            level[pos].faces[i].type = FaceContents.FaceType.Solid;
                        }
                    }
                }
            }
        }
        return level;
    }

    public static Level LoadHub(string name)
    {
        return FromJson(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "HubLevels", name + ".json")), name, true);
    }

    /// <summary>
    /// The official level that a hub's Level block names, from the game's text assets.
    /// </summary>
    public static Level Load(string name)
    {
        return FromJson(GameObject.FindObjectOfType<Game>().textAssets.First(asset => asset.name == name).text, name, true);
    }

    public static Level LoadUser(string name)
    {
        string path = UserPath(name);
        if (!File.Exists(path))
        {
            throw new ArgumentException($"No user level named {name}");
        }
        return FromJson(File.ReadAllText(path), name, false);
    }

    static Level FromJson(string json, string name, bool official)
    {
        Level level = JsonUtility.FromJson<Level>(json);
        level.name = name;
        level.official = official;
        level.UpdateAfterLoad();
        return level;
    }

    static string UserPath(string name)
    {
        return Path.Combine(Application.persistentDataPath, name + ".json");
    }

    /// <summary>
    /// Returns false without writing when a level of that name exists and force is false.
    /// </summary>
    public bool SaveUser(bool force)
    {
        string path = UserPath(name);
        if (File.Exists(path) && !force)
        {
            return false;
        }
        File.WriteAllText(path, JsonUtility.ToJson(this));
        return true;
    }

    /// <summary>
    /// Restores what JSON does not carry: the default cells, each cell's links and position, and
    /// the grates of won levels.
    /// </summary>
    public void UpdateAfterLoad()
    {
        blocks.defaultElem = RowAt;
        for (int x = blocks.MinIdx(); x < blocks.MaxIdx(); x++)
        {
            blocks[x].defaultElem = ColumnAt(x);
            for (int y = blocks[x].MinIdx(); y < blocks[x].MaxIdx(); y++)
            {
                blocks[x][y].defaultElem = EmptyAt(x, y);
                for (int z = blocks[x][y].MinIdx(); z < blocks[x][y].MaxIdx(); z++)
                {
                    BlockContents block = blocks[x][y][z];
                    block.level = this;
                    block.pos = new Vector3Int(x, y, z);
                    block.prevPos = block.pos;
                    block.prevOrientation = block.orientation;
                    block.movementClaim = block.pos;
                    block.movementClaimIncoming = new List<Vector3Int>();
                    foreach (FaceContents face in block.faces)
                    {
                        face.level = this;
                        face.pos = block.pos;
                    }
                    if (block.type == BlockContents.BlockType.Player)
                    {
                        lastKnownPlayerPos = block.pos;
                    }
                }
            }
        }
        ExecForAllBlocks(block => block.UpdateLevelGrates());
    }

    public void UpdateVisual()
    {
        if (go == null)
        {
            go = new GameObject("Level " + name);
        }
        if (sun == null)
        {
            ChangeSun();
        }
        ExecForAllBlocks(block => block.UpdateVisual());
        GameObject.FindObjectOfType<AmbientStars>().SetStars(turnCnt, maxTurnCnt);
    }

    public void ChangeSun()
    {
        if (sun != null)
        {
            UnityEngine.Object.Destroy(sun);
        }
        sun = GameObject.Instantiate(GameObject.FindObjectOfType<StaticAssets>().SunPrefabs[(int)sunType]);
        sun.transform.parent = go.transform;
    }

    public void DestroySelf()
    {
        ExecForAllBlocks(block => block.DestroySelf());
        UnityEngine.Object.Destroy(go);
        go = null;
    }

    public void UpdateAnimationTimer(float dt)
    {
        animation = Mathf.Min(animation + dt, 1f);
    }

    /// <summary>
    /// Toward a Grav face that stops a move from pos first. Else, for a Cube core, toward the
    /// centre along the axis on which pos is farthest from it, and zero on a tie.
    /// </summary>
    public Vector3Int getGravity(Vector3Int pos)
    {
        for (int i = 0; i < 6; i++)
        {
            Vector3Int dir = new BlockContents.FaceDirection(i).dir;
            if (this[pos + dir].faces[new BlockContents.FaceDirection(-dir).Idx()].type == FaceContents.FaceType.Grav)
            {
                return dir;
            }
        }
        if (coreType == CoreType.None)
        {
            return Vector3Int.zero;
        }
        int[] coords = { pos.x, pos.y, pos.z };
        int[] dist = coords.Select(Math.Abs).ToArray();
        int axis = Array.IndexOf(dist, dist.Max());
        if (dist.Count(d => d == dist[axis]) > 1)
        {
            return Vector3Int.zero;
        }
        // Odd face directions are the negative ones.
        return new BlockContents.FaceDirection(axis * 2 + (coords[axis] > 0 ? 1 : 0)).dir;
    }

    /// <summary>
    /// One turn: falling, then the player's move, then rolling marshmallows; then burning, the turn
    /// count, grates, and the win or loss. Returns true when the turn changed the level.
    /// </summary>
    public bool Step(InputHelper input)
    {
        if (winState != WinState.Playing)
        {
            return false;
        }
        string before = JsonUtility.ToJson(this);
        animation = 0;
        ExecForAllBlocks(block =>
        {
            block.ClearAnimation();
            block.alreadyMoved = false;
            block.queuedMallowMovement = null;
        });

        MovePhase(block => block.UpdateGravityPreMove());
        MovePhase(block => block.UpdatePlayerPreMove(input));
        MergeMallowMovement();
        foreach (BlockContents mallow in MovePhase(block => block.UpdateMallowPreMove()))
        {
            // A rolling body turns its top toward where it goes.
            mallow.orientation.RotateAroundAxis(mallow.mallowMovement.axisOfRotation, -1);
        }
        MergeMallowMovement();

        ExecForAllBlocks(block => block.UpdateMallowBurn());
        if (turnCnt > 0)
        {
            turnCnt--;
        }
        ExecForAllBlocks(block => block.UpdateLevelGrates());
        BlockContents player = GetPlayerOrLast();
        if (player.type == BlockContents.BlockType.Player)
        {
            lastKnownPlayerPos = player.pos;
        }

        List<int> mallowStates = AllBlocks().Where(block => block.type == BlockContents.BlockType.Marshmallow).Select(block => block.GetMallowState()).ToList();
        if (mallowStates.Contains(-1))
        {
            winState = WinState.Loss;
        }
        else if (mallowStates.Count > 0 && mallowStates.All(state => state == 1))
        {
            winState = WinState.Win;
            WinInfo.AddWinToFile(official, name);
        }
        return JsonUtility.ToJson(this) != before;
    }

    void MergeMallowMovement()
    {
        ExecForAllBlocks(block =>
        {
            if (block.type == BlockContents.BlockType.Marshmallow)
            {
                block.mallowMovement = BlockContents.MallowMovement.Merge(block.mallowMovement, block.queuedMallowMovement, block);
                block.queuedMallowMovement = null;
            }
        });
    }

    /// <summary>
    /// Fires each block's claim, fails the claims that are blocked, and moves the rest. Returns the
    /// blocks that moved to another cell.
    /// </summary>
    List<BlockContents> MovePhase(Action<BlockContents> fireClaim)
    {
        List<BlockContents> all = AllBlocks();
        all.ForEach(block => block.ClearMovementClaim());
        all.ForEach(fireClaim);

        foreach (BlockContents mover in all.Where(block => block.movementClaim != block.pos && !block.destroyedOnSuccessfulMovement))
        {
            BlockContents target = this[mover.movementClaim];
            bool blocked = target.type != BlockContents.BlockType.Empty && target.movementClaim == target.pos;
            if (blocked)
            {
                target.queuedMallowMovement = BlockContents.MallowMovement.MergeFromHit(target.queuedMallowMovement, target.pos - mover.pos, target);
            }
            if (blocked || target.movementClaimIncoming.Count > 1)
            {
                mover.ResolveAsUnmovable();
            }
        }

        // Faces stay with their cells: a mover leaves its faces behind and takes those of its new cell.
        List<BlockContents> movers = all.Where(block => block.movementClaim != block.pos).ToList();
        foreach (BlockContents mover in movers)
        {
            BlockContents left = new BlockContents(this, mover.pos, BlockContents.BlockType.Empty);
            left.faces = mover.faces;
            this[mover.pos] = left;
            mover.alreadyMoved = true;
        }
        foreach (BlockContents mover in movers)
        {
            if (mover.destroyedOnSuccessfulMovement)
            {
                UnityEngine.Object.Destroy(mover.go);
                continue;
            }
            mover.faces = this[mover.movementClaim].faces;
            mover.pos = mover.movementClaim;
            this[mover.pos] = mover;
        }
        return movers.Where(block => !block.destroyedOnSuccessfulMovement).ToList();
    }
}
