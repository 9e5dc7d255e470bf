/*
 * Tests the level rules on a fresh five-wide cube from Level.MakeCube, driving play through Step,
 * which feeds a one-turn InputHelper into Level.Step. Each fact builds its own test instance, so
 * the level field and the per-test user folder start clean every time. A test that needs a second
 * layout reassigns level and rebuilds it. Assertions check save and reload, out-of-range cells,
 * orientation turns, gravity, win records, walking, falling, pushing, toasting, losing and water.
 */
using System;
using UnityEngine;
using Xunit;
using static BlockContents;

public class LevelTests : SceneTest
{
    Level level = Level.MakeCube(5);

    /// <summary>
    /// A zero vector still advances one turn without moving, which lets blocks fall or roll. The
    /// result is true after an accepted move and false once the level is won.
    /// </summary>
    bool Step(int x = 0, int z = 0)
    {
        InputHelper input = new InputHelper();
        input.cam = game.cam.cam.transform;
        input.playerMovement = new Vector2Int(x, z);
        return level.Step(input);
    }

    [Fact]
    public void SavedLevelLoadsBackTheSameAndIsNotOverwrittenWithoutForce()
    {
        Put(level, V(0, 3, 0), BlockType.Player);
        Put(level, V(1, 3, 0), BlockType.Marshmallow).burnLevel[2] = 2;
        level.name = "Saved";
        level.UpdateAfterLoad();
        // The first save returns true. Once the file exists, a save without force returns false
        // and leaves the stored JSON unchanged even though turnCnt was changed.
        Assert.True(level.SaveUser(false));
        string saved = JsonUtility.ToJson(level);
        level.turnCnt = 7;
        Assert.False(level.SaveUser(false));
        Assert.Equal(saved, JsonUtility.ToJson(Level.LoadUser("Saved")));
        // Forcing the save overwrites the file, so the reload shows turnCnt 7.
        Assert.True(level.SaveUser(true));
        Level loaded = Level.LoadUser("Saved");
        Assert.Equal(7, loaded.turnCnt);
        // The burnLevel entry set before saving makes the reloaded marshmallow report state -1.
        Assert.Equal(-1, loaded[V(1, 3, 0)].GetMallowState());
        Assert.Throws<ArgumentException>(() => Level.LoadUser("Missing"));
    }

    [Fact]
    public void CellsOutsideTheLevelAreEmptyAtTheirPosition()
    {
        // A cell far outside the cube still comes back as an Empty block carrying the queried
        // position on the block and on its first face.
        BlockContents cell = level[V(-9, -4, -7)];
        Assert.Equal(BlockType.Empty, cell.type);
        Assert.Equal(V(-9, -4, -7), cell.pos);
        Assert.Equal(V(-9, -4, -7), cell.faces[0].pos);
    }

    [Fact]
    public void OrientationTurnsByQuarterTurns()
    {
        Orientation o = new Orientation();
        Assert.Equal(V(1, 0, 0), o.right);
        // The y of 5 is ignored; of the horizontal parts, x (0.9) outweighs z (0.3), so the result
        // is the negative x axis.
        Assert.Equal(V(-1, 0, 0), o.projectOntoHorizontal(new Vector3(-0.9f, 5, 0.3f)));
        Assert.Equal(V(3, 2, 1), o.GlobalFromLocal(V(3, 2, 1)));
        o.RotateAroundAxis(o.up, 1);
        Assert.Equal(V(1, 0, 0), o.forward);
        o.RotateAroundAxis(V(0, 1, 0), -2);
        Assert.Equal(V(-1, 0, 0), o.forward);
        // Forcing up to +x tips forward onto +y, after which local x maps to global z.
        o.EnforceUpDir(V(1, 0, 0));
        Assert.Equal(V(1, 0, 0), o.up);
        Assert.Equal(V(0, 1, 0), o.forward);
        Assert.Equal(V(0, 0, 1), o.GlobalFromLocal(V(1, 0, 0)));
    }

    [Fact]
    public void GravityPullsTowardTheCoreOrAGravFace()
    {
        Assert.Equal(V(0, -1, 0), level.getGravity(V(1, 3, 0)));
        Assert.Equal(V(1, 0, 0), level.getGravity(V(-4, 1, 2)));
        Assert.Equal(Vector3Int.zero, level.getGravity(V(3, 3, 0)));
        // A Grav face on the -x side of (4,3,0) pulls its neighbour (3,3,0) toward +x, where the
        // core alone gave no pull.
        Paint(level, V(4, 3, 0), V(-1, 0, 0), FaceContents.FaceType.Grav);
        Assert.Equal(V(1, 0, 0), level.getGravity(V(3, 3, 0)));
        level.coreType = Level.CoreType.None;
        Assert.Equal(Vector3Int.zero, level.getGravity(V(1, 3, 0)));
    }

    [Fact]
    public void WinsAreRecordedPerOfficialFlagAndName()
    {
        // A win under the official flag is not visible under the non-official one with the same
        // name.
        WinInfo.AddWinToFile(true, "Level1");
        Assert.True(WinInfo.GetWinFromFile(true, "Level1"));
        Assert.False(WinInfo.GetWinFromFile(false, "Level1"));
    }

    [Fact]
    public void PlayerWalksUntilASolidFaceStopsIt()
    {
        BlockContents player = Put(level, V(0, 3, 0), BlockType.Player);
        // This face blocks entry into (0,3,2) from (0,3,1), so of the two forward steps below only
        // the first moves.
        Paint(level, V(0, 3, 2), V(0, 0, -1), FaceContents.FaceType.Solid);
        Assert.True(Step(1, 0));
        Assert.Equal(V(1, 3, 0), player.pos);
        Assert.Equal(V(1, 0, 0), player.orientation.forward);
        Step(-1, 0);
        Step(0, 1);
        Step(0, 1);
        Assert.Equal(V(0, 3, 1), player.pos);
        // The moved block is the same object now stored at its new cell, and the cell it left is
        // Empty.
        Assert.Same(player, level[V(0, 3, 1)]);
        Assert.Equal(BlockType.Empty, level[V(0, 3, 0)].type);
    }

    [Fact]
    public void BlocksFallUntilAGrateHoldsThem()
    {
        BlockContents player = Put(level, V(0, 5, 0), BlockType.Player);
        // The Grate on top of (0,3,0) holds the player at (0,4,0). After one step sideways nothing
        // holds it, and the next idle step drops it to (0,3,1).
        Paint(level, V(0, 3, 0), V(0, 1, 0), FaceContents.FaceType.Grate);
        Step();
        Assert.Equal(V(0, 4, 0), player.pos);
        Step(0, 1);
        Assert.Equal(V(0, 4, 1), player.pos);
        Step();
        Assert.Equal(V(0, 3, 1), player.pos);
    }

    [Fact]
    public void PushedMarshmallowTopplesOnceOrRollsToAWall()
    {
        Put(level, V(0, 3, 0), BlockType.Player);
        BlockContents standing = Put(level, V(0, 3, 1), BlockType.Marshmallow);
        // The push topples the standing marshmallow to (0,3,2) with up along +z, while the player
        // stays at (0,3,0).
        Step(0, 1);
        Step();
        Assert.Equal(V(0, 3, 2), standing.pos);
        Assert.Equal(V(0, 0, 1), standing.orientation.up);
        Assert.Equal(BlockType.Player, level[V(0, 3, 0)].type);

        level = Level.MakeCube(5);
        Put(level, V(1, 3, -2), BlockType.Player);
        BlockContents lying = Put(level, V(1, 3, -1), BlockType.Marshmallow, new Orientation(V(0, 0, 1), V(1, 0, 0)));
        Paint(level, V(1, 3, 3), V(0, 0, -1), FaceContents.FaceType.Solid);
        // The lying marshmallow moves one cell and turns forward down. Four idle steps then roll
        // it to (1,3,2), against the Solid face on (1,3,3).
        Step(0, 1);
        Assert.Equal(V(1, 3, 0), lying.pos);
        Assert.Equal(V(0, -1, 0), lying.orientation.forward);
        for (int i = 0; i < 4; i++)
        {
            Step();
        }
        Assert.Equal(V(1, 3, 2), lying.pos);
    }

    [Fact]
    public void CampfiresToastThroughGratesButNotSolidFaces()
    {
        Put(level, V(0, 3, 0), BlockType.Player);
        Put(level, V(0, 3, 1), BlockType.Marshmallow);
        Put(level, V(-1, 3, 2), BlockType.Campfire);
        Put(level, V(1, 3, 2), BlockType.Campfire);
        // The Solid face cuts off the fire at (1,3,2), so the marshmallow stays at state 0. The
        // Grate version instead wins and records a non-official win.
        Paint(level, V(1, 3, 2), V(-1, 0, 0), FaceContents.FaceType.Solid);
        level.name = "Toast";
        Step(0, 1);
        Assert.Equal(0, level[V(0, 3, 2)].GetMallowState());
        level = Level.MakeCube(5);
        level.name = "Toast";
        Put(level, V(0, 3, 0), BlockType.Player);
        Put(level, V(0, 3, 1), BlockType.Marshmallow);
        Put(level, V(-1, 3, 2), BlockType.Campfire);
        Put(level, V(1, 3, 2), BlockType.Campfire);
        Paint(level, V(1, 3, 2), V(-1, 0, 0), FaceContents.FaceType.Grate);
        Assert.False(WinInfo.GetWinFromFile(false, "Toast"));
        Step(0, 1);
        Assert.Equal(Level.WinState.Win, level.winState);
        Assert.True(WinInfo.GetWinFromFile(false, "Toast"));
        Assert.False(Step(0, -1));
    }

    [Fact]
    public void OverToastingOrRunningOutOfTurnsLoses()
    {
        Put(level, V(0, 3, 0), BlockType.Marshmallow);
        Put(level, V(1, 3, 0), BlockType.Campfire);
        // Next to a campfire, the first turn keeps play going and the second loses.
        Step();
        Assert.Equal(Level.WinState.Playing, level.winState);
        Step();
        Assert.Equal(Level.WinState.Loss, level.winState);

        level = Level.MakeCube(5);
        Put(level, V(0, 3, 0), BlockType.Marshmallow);
        // With turnCnt at 2, two idle turns still play and the third loses.
        level.turnCnt = 2;
        Step();
        Step();
        Assert.Equal(Level.WinState.Playing, level.winState);
        Step();
        Assert.Equal(Level.WinState.Loss, level.winState);
    }

    [Fact]
    public void WaterTakesWhatMovesIntoIt()
    {
        // The level is attached to the game and drawn so that Host.Show can report the splash.
        game.level = level;
        level.UpdateVisual();
        Put(level, V(0, 3, 0), BlockType.Player);
        Paint(level, V(0, 3, 1), V(0, 0, -1), FaceContents.FaceType.Water);
        Step(0, 1);
        Assert.Equal(BlockType.Empty, level[V(0, 3, 0)].type);
        Assert.Equal(BlockType.Empty, level[V(0, 3, 1)].type);
        Assert.Contains("Splash", Host.Show());
    }
}
