/*
 * Holds one grid cell of a level: its block type, orientation, gravity direction, six faces and
 * per-type data such as marshmallow burn levels, roll state and sign or level text. A step runs
 * through movement claims. UpdateGravityPreMove, UpdatePlayerPreMove and UpdateMallowPreMove call
 * FireMovementClaim, which sets movementClaim to the neighbouring cell and, unless a solid face,
 * water or a level block intervenes, adds this position to that block's movementClaimIncoming.
 * ResolveAsUnmovable cancels a claim and cascades to the blocks that claimed into this cell.
 * UpdateVisual blends from prevPos and prevOrientation to pos and orientation by level.animation,
 * and ClearAnimation makes the current pose the new start.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static BlockContents;

[Serializable]
public class BlockContents
{
    
    [Serializable]
    public class MallowMovement
    {
        /// <summary>
        /// Set by MergeFromHit when a second hit with a different axis arrives. Merge discards an
        /// overdone other, and MergeFromHit returns an overdone claim unchanged.
        /// </summary>
        [NonSerialized] public bool overdone = false;
        /// <summary>
        /// A zero axis means UpdateMallowPreMove fires no roll claim.
        /// </summary>
        public Vector3Int axisOfRotation = Vector3Int.zero;
        public MallowMovement(Vector3Int axisOfRotation)
        {
            this.axisOfRotation = axisOfRotation;
        }
        /// <summary>
        /// Combines the stored roll with the hits of the step. With no current claim, other is
        /// taken unless it is null or overdone. Without a usable other, the current roll is kept,
        /// but its axis is zeroed when IsTopple holds. A zero current axis adopts other's axis. An
        /// opposite axis or a zero other stops the roll. Any other axis replaces the current one.
        /// </summary>
        public static MallowMovement Merge(MallowMovement currentClaim, MallowMovement other, BlockContents block)
        {
            if (currentClaim == null)
            {
                if (other == null || other.overdone) return null;
                return other;
            }
            if (other == null || other.overdone)
            {
                if(currentClaim.IsTopple(block)) currentClaim.axisOfRotation = Vector3Int.zero;
                return currentClaim;
            }
            if (currentClaim.axisOfRotation == Vector3Int.zero)
            {
                currentClaim.axisOfRotation = other.axisOfRotation;
                return currentClaim;
            }
            if (currentClaim.axisOfRotation == -other.axisOfRotation || other.axisOfRotation == Vector3Int.zero)
            {
                currentClaim.axisOfRotation = Vector3Int.zero;
                return currentClaim;
            }
            currentClaim.axisOfRotation = other.axisOfRotation;
            return currentClaim;
        }
        public bool IsTopple(BlockContents block)
        {
            // True when Orientation.Dot of the axis and the block's up is 0. A zero axis also
            // gives true.
            return Orientation.Dot(axisOfRotation, block.orientation.up) == 0;
        }
        public static MallowMovement MergeFromHit(MallowMovement currentClaim, Vector3Int hitDir, BlockContents block)
        {
            // A hit with a nonzero Dot against gravity, such as landing on a floor, leaves the
            // roll unchanged.
            if((currentClaim != null && currentClaim.overdone) || Orientation.Dot(block.gravityOrientation.dir, hitDir) != 0)
            {
                return currentClaim;
            }
            Vector3Int newClaim = Orientation.Cross(block.gravityOrientation.dir, hitDir);
            if(currentClaim != null)
            {
                // A differing second hit marks the claim overdone. If the existing axis is zero,
                // the new axis is dropped and the claim stays zero.
                if(newClaim != currentClaim.axisOfRotation && currentClaim.axisOfRotation != Vector3Int.zero)
                {
                    currentClaim.overdone = true;
                }
                return currentClaim;
            }
            else
            {
                return new MallowMovement(newClaim);
            }
        }
    }

    [Serializable]
    public class FaceDirection
    {
        public Vector3Int dir;
        public FaceDirection()
        {
            dir = Vector3Int.forward;
        }
        public FaceDirection(Vector3Int dir)
        {
            this.dir = dir;
        }
        public FaceDirection(int i)
        {
            // Even indices are positive and odd ones negative, two per axis. i = 3 gives axis 1
            // and sign -1, so (0,-1,0).
            int posNeg = i % 2 == 0 ? 1 : -1;
            int axis = i / 2;
            dir = new Vector3Int(axis == 0 ? posNeg : 0, axis == 1 ? posNeg : 0, axis == 2 ? posNeg : 0);
        }
        public int Idx()
        {
            // This is the inverse of the int constructor and expects a unit axis vector. (0,0,-1)
            // has sum -1, so posNeg is 1 and the axis is 2, giving 5.
            int posNeg = (dir.x + dir.y + dir.z == 1) ? 0 : 1;
            int globalAxis = dir.x != 0 ? 0 : dir.y != 0 ? 1 : 2;
            return globalAxis * 2 + posNeg;
        }
    }

    public enum BlockType
    {
        Empty,
        Campfire,
        Marshmallow,
        Player,
        Sign,
        Level
        ,
    }
    public BlockType type;

    public Orientation orientation;

    public FaceDirection gravityOrientation;

    public List<FaceContents> faces;

    public string text = "";


    /// <summary>
    /// The roll state that stays with the block across steps.
    /// </summary>
    public MallowMovement mallowMovement;

    /// <summary>
    /// One counter per face in the block's local frame, indexed as FaceDirection(i). It is only
    /// allocated for marshmallows.
    /// </summary>
    public List<int> burnLevel;

    [NonSerialized] public Level level;
    [NonSerialized] public Vector3Int prevPos;
    [NonSerialized] public Orientation prevOrientation;
    [NonSerialized] public Vector3Int pos;
    /// <summary>
    /// Positions of the blocks whose claim targets this cell. ResolveAsUnmovable walks this list.
    /// </summary>
    [NonSerialized] public List<Vector3Int> movementClaimIncoming = new List<Vector3Int>();
    [NonSerialized] public GameObject go;
    [NonSerialized] public StaticAssets staticAssets;

    /// <summary>
    /// The target cell for this step. It equals pos when the block isn't moving.
    /// </summary>
    [NonSerialized] public Vector3Int movementClaim;

    [NonSerialized] public BlockContents movementBackup;

    /// <summary>
    /// Set when the claimed move ends in water or on a level block.
    /// </summary>
    [NonSerialized] public bool destroyedOnSuccessfulMovement = false;
    [NonSerialized] public bool alreadyMoved = false;

    /// <summary>
    /// Collects hits during the current step through MergeFromHit.
    /// </summary>
    [NonSerialized] public MallowMovement queuedMallowMovement = null;

    public BlockContents(Level level, BlockType type, Orientation orientation = null)
    {
        InitBlockContents(level, type, orientation);
        
    }
    public BlockContents(Level level, Vector3Int pos, BlockType type, Orientation orientation = null)
    {
        InitBlockContents(level, type, orientation);
        // The faces get the cell position here. The other constructor leaves pos and the face
        // positions at their defaults.
        for(int i = 0; i < 6; i++)
        {
            faces[i].pos = pos;
        }
        this.pos = pos;
        this.prevPos = pos;
        movementClaim = pos;
    }

    void InitBlockContents(Level level, BlockType type, Orientation orientation)
    {
        this.type = type;
        // An Empty block keeps a null orientation, so gravityOrientation stays null for it.
        if(type == BlockType.Empty)
        {
            orientation = null;
        }
        else if(orientation == null)
        {
            orientation = new Orientation();
        }
        this.orientation = orientation;
        // prevOrientation shares the same object until ClearAnimation assigns a separate one.
        prevOrientation = orientation;
        faces = new List<FaceContents>();

        // faces[i] gets outward direction FaceDirection(i), so faces[new FaceDirection(d).Idx()]
        // is the face pointing along d. Movement, burning and grate clearing all depend on this.
        for (int i = 0; i < 6; i++)
        {
            faces.Add(new FaceContents(new FaceDirection(i).dir, level));
        }
        if(orientation != null)
        {
            // Gravity starts opposite the block's up.
            gravityOrientation = new FaceDirection(-orientation.up);
        }
        this.level = level;
        if(type == BlockType.Marshmallow)
        {
            burnLevel = new List<int>();
            for(int i = 0; i < 6; i++)
            {
                burnLevel.Add(0);
            }
        }
        if(type == BlockType.Sign)
        {
            text = "Text";
        }
        if(type == BlockType.Level)
        {
            text = "";
        }
    }

    public void UpdateVisual()
    {
        if (staticAssets == null)
        {
            staticAssets = GameObject.FindObjectOfType<StaticAssets>();
        }
        // The object is created once per block, and Empty blocks get none.
        if (go == null)
        {
            switch (type)
            {
                case BlockType.Player:
                    go = GameObject.Instantiate(staticAssets.BlockPrefabPlayer);
                    break;
                case BlockType.Campfire:
                    go = GameObject.Instantiate(staticAssets.BlockPrefabCampfire);
                    break;
                case BlockType.Marshmallow:
                    go = GameObject.Instantiate(staticAssets.BlockPrefabMarshmallow);
                    break;
                case BlockType.Sign:
                    go = GameObject.Instantiate(staticAssets.BlockPrefabSign);
                    break;
                case BlockType.Level:
                    go = GameObject.Instantiate(staticAssets.BlockPrefabLevel);
                    break;
                case BlockType.Empty:
                    break;
            }
            
            if(go != null)
            {
                go.transform.parent = level.go.transform;
            }
        }
        if (go != null)
        {
            // Animation 0 shows prevPos and 1 shows pos. 0.25 is a quarter of the way there.
            go.transform.localPosition = Lerp(level.animation, pos, prevPos);
            go.transform.rotation = Quaternion.Lerp(Quaternion.LookRotation(prevOrientation.forward, prevOrientation.up), Quaternion.LookRotation(orientation.forward, orientation.up), level.animation);

            // mallow fire
            if (type == BlockType.Marshmallow)
            {
                MeshRenderer rend = go.transform.GetChild(0).GetComponent<MeshRenderer>();
                Material[] materials = rend.materials;
                // Each of the eight corners sums the burn levels of the three faces that meet
                // there. For example, corner (+x,-y,+z) with +x at 1, -y at 0 and +z at 1 gives 2.
                for(int xi = 0; xi < 2; xi++)
                {
                    for(int yi = 0; yi < 2; yi++)
                    {
                        for(int zi = 0; zi < 2; zi++)
                        {
                            int materialIdx = GetMallowIdx(xi, yi, zi);
                            int lvlSum = 0;

                            lvlSum += burnLevel[new FaceDirection(new Vector3Int(xi > 0 ? 1 : -1, 0, 0)).Idx()];
                            lvlSum += burnLevel[new FaceDirection(new Vector3Int(0, yi > 0 ? 1 : -1, 0)).Idx()];
                            lvlSum += burnLevel[new FaceDirection(new Vector3Int(0, 0, zi > 0 ? 1 : -1)).Idx()];
                            // Capped at 2, so only MallowMaterials[0..2] are used.
                            lvlSum = Math.Min(2, lvlSum);

                            materials[materialIdx] = staticAssets.MallowMaterials[lvlSum];
                        }
                    }
                }
                rend.materials = materials;
            }

            if (type == BlockType.Sign)
            {
                TMP_Text txt = go.transform.GetChild(0).GetChild(0).GetComponent<TMP_Text>();
                txt.text = text;
            }
        }

        // Faces are refreshed even for Empty blocks, since a cell can have faces without a block.
        for(int i = 0; i < 6; i++)
        {
            faces[i].UpdateVisual();
        }

    }

    int GetMallowIdx(int i, int j, int k)
    {
        // Maps the corner bits to distinct material slots 0..7. (1,0,1) gives 4 and (0,0,1) gives
        // 6.
        return j + 4 * k + 2 * ((i + k) %2);
    }

    public bool IsSolid()
    {
        return (type == BlockType.Player || type == BlockType.Marshmallow);
    }

    public static Vector3 Lerp(float t, Vector3 b, Vector3 a)
    {
        // t weights b, so t = 1 gives b and t = 0 gives a.
        return b * t + a * (1 - t);
    }

    /// <summary>
    /// Resets the per-step claim state. Run it before any claims are fired.
    /// </summary>
    public void ClearMovementClaim()
    {
        movementClaim = pos;
        movementClaimIncoming.Clear();
        destroyedOnSuccessfulMovement = false;
    }

    public void UpdateGravityPreMove()
    {
        if(type == BlockType.Empty || type == BlockType.Sign || type == BlockType.Level)
        {
            return;
        }
        // Gravity is refreshed before the claim so the fall uses this step's direction.
        UpdateGravity();
        if(gravityOrientation != null)
        {
            FireMovementClaim(gravityOrientation.dir);
        }
    }

    public void UpdatePlayerPreMove(InputHelper input)
    {
        if (type != BlockType.Player)
        {
            return;
        }
        if(input.playerMovement == Vector2Int.zero)
        {
            return;
        }
        // Camera-relative input is turned into a world vector and then snapped onto the player's
        // horizontal plane.
        Vector3 inputFlat = input.cam.forward * input.playerMovement.y + input.cam.right * input.playerMovement.x;
        Vector3Int movementDir = orientation.projectOntoHorizontal(inputFlat);

        // The player turns toward the input even when the move is later blocked.
        orientation.EnforceForwardDir(movementDir);
        FireMovementClaim(movementDir);
    }
    public void UpdateMallowPreMove()
    {
        if (type != BlockType.Marshmallow)
        {
            return;
        }
        if(mallowMovement == null)
        {
            return;
        }
        if (mallowMovement.axisOfRotation == Vector3Int.zero)
        {
            return;
        }
        // The roll direction is Orientation.Cross of the roll axis and gravity.
        Vector3Int movementDir = Orientation.Cross(mallowMovement.axisOfRotation, gravityOrientation.dir);
        FireMovementClaim(movementDir);
    }

    public void UpdateMallowBurn()
    {
        if (type != BlockType.Marshmallow)
        {
            return;
        }
        for(int i = 0; i < 6; i++)
        {
            // On turn 0, every face is set to burn level 2.
            if(level.turnCnt == 0)
            {
                burnLevel[i] = 2;
            }
            else
            {
                Vector3Int localDir = new FaceDirection(i).dir;
                // burnLevel is local, so each face is mapped to a world direction before the
                // neighbour is looked up.
                Vector3Int globalDir = orientation.GlobalFromLocal(localDir);

                BlockContents adjBlock = level[pos + globalDir];
                // Checks the campfire cell's face that points back at the marshmallow. A grate
                // there lets the heat through.
                if(adjBlock.type == BlockType.Campfire && !adjBlock.faces[new FaceDirection(-globalDir).Idx()].BlocksFire())
                {
                    burnLevel[i]++;
                }
            }
        }
    }

    /// <summary>
    /// Returns -2 when the block isn't a marshmallow. It returns -1 as soon as any corner reaches
    /// 2, 1 when every corner is at least 1, and otherwise 0.
    /// </summary>
    public int GetMallowState()
    {
        if(type != BlockType.Marshmallow)
        {
            return -2;
        }
        bool allCovered = true;

        for (int xi = 0; xi < 2; xi++)
        {
            for (int yi = 0; yi < 2; yi++)
            {
                for (int zi = 0; zi < 2; zi++)
                {
                    int lvlSum = 0;

                    lvlSum += burnLevel[new FaceDirection(new Vector3Int(xi > 0 ? 1 : -1, 0, 0)).Idx()];
                    lvlSum += burnLevel[new FaceDirection(new Vector3Int(0, yi > 0 ? 1 : -1, 0)).Idx()];
                    lvlSum += burnLevel[new FaceDirection(new Vector3Int(0, 0, zi > 0 ? 1 : -1)).Idx()];
                    lvlSum = Math.Min(2, lvlSum);

                    if (lvlSum > 1)
                    {
                        return -1;
                    }
                    if(lvlSum < 1)
                    {
                        allCovered = false;
                    }

                }
            }
        }
        if (allCovered)
        {
            return 1;
        }

        return 0;
    }

    public void ResolveAsUnmovable()
    {
        // A block that is not moving ends the cascade, which also stops cycles of claims.
        if(movementClaim == pos)
        {
            return;
        }

        // The hit direction is pos - movementClaim, the opposite of the attempted move.
        queuedMallowMovement = MallowMovement.MergeFromHit(queuedMallowMovement, pos - movementClaim, this);

        movementClaim = pos;

        if(type == BlockType.Empty)
        {
            return;
        }
        // Each block that claimed this cell can't move either, so the cancel spreads backward
        // along the chain.
        foreach(Vector3Int income in movementClaimIncoming)
        {
            level[income].ResolveAsUnmovable();
        }
    }

    public void UpdateGravity()
    {
        if (type == BlockType.Empty || type == BlockType.Sign || type == BlockType.Level)
        {
            return;
        }
        Vector3Int gravDir = level.getGravity(pos);

        // A zero from getGravity keeps the previous gravity.
        if (gravDir != Vector3Int.zero)
        {
            gravityOrientation = new FaceDirection(gravDir);
        }

        // Only players and campfires are turned upright. Marshmallows keep their orientation so
        // they can topple.
        if (type == BlockType.Player || type == BlockType.Campfire)
        {
            orientation.EnforceUpDir(-gravityOrientation.dir);
        }
    }

    public void UpdateLevelGrates()
    {
        if(type != BlockType.Level)
        {
            return;
        }
        // Grates open only once the level named by text counts as won.
        bool isWin = WinInfo.GetWinFromFile(level.official, this.text);
        if (!isWin)
        {
            return;
        }
        List<Vector3Int> offsets = new List<Vector3Int>();

        for (int x = -2; x <= 2; x++)
        {
            for (int y = -2; y <= 2; y++)
            {
                for (int z = -2; z <= 2; z++)
                {
                    offsets.Add(new Vector3Int(x, y, z));
                }
            }
        }

        foreach(Vector3Int offset in offsets)
        {
            for(int faceIdx = 0; faceIdx < 6; faceIdx++)
            {
                // Beyond the centre and its six neighbours, a face is kept only if offset plus its
                // direction lands within one step of the centre. Offset (2,0,0) keeps its -x face,
                // while (2,2,0) keeps none.
                if(offset.sqrMagnitude > 1)
                {
                    FaceDirection fdir = new FaceDirection(faceIdx);
                    if((offset + fdir.dir).sqrMagnitude > 1)
                    {
                        continue;
                    }
                }
                // faces[faceIdx] points along FaceDirection(faceIdx), set up in InitBlockContents.
                if(level[pos + offset].faces[faceIdx].type == FaceContents.FaceType.Grate)
                {
                    level[pos + offset].faces[faceIdx].type = FaceContents.FaceType.Empty;
                }
            }
        }
    }

    bool NeedGO()
    {
        return type != BlockType.Empty;
    }

    void FireMovementClaim(Vector3Int dir)
    {
        if(type == BlockType.Empty)
        {
            return;
        }
        // A block that has already moved fires no further claims.
        if (alreadyMoved)
        {
            return;
        }
        movementClaim = pos + dir;
        BlockContents otherBlock = level[movementClaim];

        // The face checked is the target cell's face that points back toward this block.
        FaceContents movingTowardsFace = otherBlock.faces[new FaceDirection(-dir).Idx()];
        if (movingTowardsFace.IsSolid())
        {
            // A solid face records the hit and keeps the block in place.
            queuedMallowMovement = MallowMovement.MergeFromHit(queuedMallowMovement, pos - movementClaim, this);
            movementClaim = pos;
            return;
        }
        if(movingTowardsFace.type == FaceContents.FaceType.Water)
        {
            destroyedOnSuccessfulMovement = true;
            if (staticAssets == null)
            {
                staticAssets = GameObject.FindObjectOfType<StaticAssets>();
            }
            GameObject splashObj = GameObject.Instantiate(staticAssets.splash);
            splashObj.transform.position = movingTowardsFace.pos + movingTowardsFace.orientation.up * 0.5f;
            
            splashObj.transform.rotation = Quaternion.LookRotation(movingTowardsFace.orientation.forward, movingTowardsFace.orientation.up);
            return;
        }
        if(otherBlock.type == BlockType.Level)
        {
            destroyedOnSuccessfulMovement = true;
            if(type == BlockType.Player)
            {
                bool success = GameObject.FindObjectOfType<Game>().TryGoToLevel(level, otherBlock.text);
                if(success)
                {
                    level.DestroySelf();
                }
            }
            return;
        }
        otherBlock.movementClaimIncoming.Add(pos);
    }
    
    public void ClearAnimation()
    {
        if (orientation != null)
        {
            // A separate Orientation is built, so prevOrientation is no longer the same object as
            // orientation.
            prevOrientation = new Orientation(orientation);
        }
        prevPos = pos;
    }

    public void DestroySelf()
    {
        for(int i = 0; i < 6; i++)
        {
            // Faces are destroyed first, then the block's own object.
            faces[i].DestroySelf();
        }
        if(go != null)
        {
            UnityEngine.Object.Destroy(go);
            go = null;
        }
    }
}
