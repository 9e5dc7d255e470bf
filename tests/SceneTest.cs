using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game in a fresh scene built by the host, with its own user folder.
public abstract class SceneTest
{
    protected Game game;

    protected SceneTest()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "levels-" + Guid.NewGuid());
        game = Host.Build();
    }

    protected string Run(string commands)
    {
        StringWriter output = new StringWriter();
        Host.Run(new StringReader(commands), output);
        Assert.DoesNotContain("error", output.ToString());
        return output.ToString();
    }

    protected static Vector3Int V(int x, int y, int z)
    {
        return new Vector3Int(x, y, z);
    }

    // Sets a cell's block the way the editor does, keeping its faces.
    protected static BlockContents Put(Level level, Vector3Int pos, BlockContents.BlockType type, Orientation orientation = null)
    {
        var faces = level[pos].faces;
        level[pos] = new BlockContents(level, pos, type, orientation ?? new Orientation());
        level[pos].faces = faces;
        return level[pos];
    }

    // Paints a cell's face on one side the way the editor does.
    protected static void Paint(Level level, Vector3Int pos, Vector3Int side, FaceContents.FaceType type)
    {
        FaceContents face = new FaceContents(side);
        face.type = type;
        face.pos = pos;
        face.level = level;
        level[pos].faces[new BlockContents.FaceDirection(side).Idx()] = face;
    }
}
