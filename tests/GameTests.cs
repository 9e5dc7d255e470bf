/*
 * Drives the game with scripted input and checks what the player and the editor see. Each test
 * passes Run a newline-separated script of click, press, set and mouse lines, then reads game
 * fields or the scene text that Host.Show returns. The tests expect the menu to offer the Hub
 * level first, with Level1 reachable from it, and they save user levels as JSON files under
 * Application.persistentDataPath. PlayUserLevel is a shared setup: it builds, saves and opens a
 * small user level, and the play tests then check walking, signs, undo and reset on it.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static BlockContents;

// What the game does, each run through the host as a player runs it.
public class GameTests : SceneTest
{
    /// <summary>
    /// The level block at the editor cursor's position, read after each key to see what the editor
    /// changed there.
    /// </summary>
    BlockContents Cursor { get { return game.level[game.cursor.currentPos]; } }

    [Fact]
    public void MenuListsHubLevelsOrUserLevels()
    {
        Assert.Equal(new[] { "Hub" }, game.levelNameDropdown.options);
        Run("click OnNewLevelPress\nset levelNameToSave Mine\nclick OnSavePress\nclick OnMainMenuPress\nset officialToggleToggle false\nclick OnToggleChange");
        Assert.Equal(new[] { "Mine" }, game.levelNameDropdown.options);
        Assert.Contains("levelNameDropdown: Mine [Mine]", Host.Show());
    }

    [Fact]
    public void EditorCursorMovesTurnsAndShowsHelp()
    {
        Run("click OnNewLevelPress\npress W\npress RightArrow\npress E\npress E\npress Q");
        Assert.Equal(Game.GameMode.editor, game.gameMode);
        // 125 cells over the five x slices from -2 to 2 is what a new level of 5 by 5 by 5 cells
        // holds.
        Assert.Equal(125, Enumerable.Range(-2, 5).Sum(x => game.level.blocks[x].Sum(column => column.Count())));
        Assert.Equal(V(1, 1, 1), game.cursor.currentPos);
        // With LeftShift held, D turns the cursor so that it faces -x, and its position stays
        // where it was.
        Run("press LeftShift D");
        Assert.Equal(V(-1, 0, 0), game.cursor.currentOrientation.forward);
        Assert.Equal(V(1, 1, 1), game.cursor.currentPos);
        Run("press H");
        Assert.Contains("canvasHelp", Host.Show());
        Run("press A");
        Assert.DoesNotContain("canvasHelp", Host.Show());
    }

    [Fact]
    public void EditorPlacesAndTurnsBlocksKeepingFaces()
    {
        Run("click OnNewLevelPress\npress E\npress E");
        foreach (BlockType type in new[] { BlockType.Campfire, BlockType.Marshmallow, BlockType.Player, BlockType.Sign, BlockType.Level, BlockType.Empty })
        {
            // The digit key is the block type's enum value plus one, so Alpha3 picks the type with
            // value 2, which the last assertion of this test expects to be Marshmallow.
            Run($"press Alpha{(int)type + 1}");
            Assert.Equal(type, Cursor.type);
            // Changing the block type must leave face 2 Solid, so the faces survive each type
            // change.
            Assert.Equal(FaceContents.FaceType.Solid, Cursor.faces[2].type);
        }
        Run("press Alpha3\npress LeftControl D");
        Assert.Equal(V(-1, 0, 0), Cursor.orientation.forward);
        Assert.Single(Host.Show().Split('\n'), line => line.StartsWith("Marshmallow (0, 2, 0)"));
    }

    [Fact]
    public void EditorPaintsEachFaceType()
    {
        Run("click OnNewLevelPress");
        string[] types = { "Empty", "Solid", "Water", "Grate", "Grav" };
        for (int i = 0; i < types.Length; i++)
        {
            // Alt with a digit selects face type i, and Alt with W paints it onto face 4 without
            // moving the cursor; the names are listed in enum order so that index i matches key i
            // + 1.
            Run($"press LeftAlt Alpha{i + 1}\npress LeftAlt W");
            Assert.Equal(types[i], Cursor.faces[4].type.ToString());
        }
        Run("press LeftAlt D");
        Assert.Equal(FaceContents.FaceType.Grav, Cursor.faces[0].type);
        Assert.Contains("Grav (0.5, 0, 0)", Host.Show());
    }

    [Fact]
    public void EditorSettingsChangeTheLevel()
    {
        // Sign and Level blocks both use signText, and its placeholder text tells which kind is
        // being edited.
        Run("click OnNewLevelPress\npress E\npress E\npress E\npress Alpha5\npress");
        Assert.Equal("Sign text...", game.signText.placeholder.GetComponent<TMPro.TMP_Text>().text);
        Run("set signText Hello there\nclick OnSignTextChanged\npress D\npress Alpha6\nset signText Level1\nclick OnSignTextChanged\npress");
        Assert.Equal("Level name...", game.signText.placeholder.GetComponent<TMPro.TMP_Text>().text);
        Assert.Equal("Hello there", game.level[V(0, 3, 0)].text);
        Assert.Equal("Level1", game.level[V(1, 3, 0)].text);
        // A negative turn count is held at -1, and the field is rewritten to show the held value.
        Run("set turnCntText -5\nclick OnTurnCntTextChanged");
        Assert.Equal(-1, game.level.maxTurnCnt);
        Assert.Equal("-1", game.turnCntText.text);
        // The 8 is kept, and the text "ten" does not parse, so the count stays 8 and the field is
        // cleared.
        Run("set turnCntText 8\nclick OnTurnCntTextChanged\nset turnCntText ten\nclick OnTurnCntTextChanged");
        Assert.Equal(8, game.level.turnCnt);
        Assert.Equal("", game.turnCntText.text);
        Run("set turnCntText 1\nclick OnTurnCntTextChanged");
        Assert.Contains("stars: 100", Host.Show());
        Run("set levelCoreDropdown None\nclick OnLevelCoreChanged\nset levelSunDropdown Night\nclick OnLevelSunChanged");
        Assert.Equal(Level.CoreType.None, game.level.coreType);
        Assert.Contains("SunNight", Host.Show());
        Assert.DoesNotContain("SunDay", Host.Show());
    }

    [Fact]
    public void SavingAnExistingNameAsksBeforeOverwriting()
    {
        // Saved files are named after the level name plus .json, and the JSON stores block types
        // as numbers, so "type":3 appears once the Alpha4 block, the enum value 3, is written.
        string file = Path.Combine(Application.persistentDataPath, "Mine.json");
        // A second save under a name that already exists must not write yet; it shows confirmSave
        // and leaves the file without the new block.
        Run("click OnNewLevelPress\nset levelNameToSave Mine\nclick OnSavePress\npress Alpha4\nclick OnSavePress");
        Assert.DoesNotContain("\"type\":3", File.ReadAllText(file));
        Assert.Contains("[confirmSave]", Host.Show());
        Run("click OnSaveForcedPress");
        Assert.Contains("\"type\":3", File.ReadAllText(file));
        Assert.DoesNotContain("[confirmSave]", Host.Show());
    }

    [Fact]
    public void LoadingAsksWhenUnsavedAndKeepsTheLevelForAMissingName()
    {
        // The level is unsaved when Load is pressed, so the game asks first, and the cursor block
        // stays Empty until the load is confirmed.
        Run("click OnNewLevelPress\npress Alpha4\nset levelNameToSave Mine\nclick OnSavePress\nclick OnNewLevelPress\nset levelNameToSave Mine\nclick OnLoadPress");
        Assert.Contains("[confirmLoad]", Host.Show());
        Assert.Equal(BlockType.Empty, Cursor.type);
        Run("click OnLoadConfirmPress");
        Assert.Equal(BlockType.Player, Cursor.type);
        Level loaded = game.level;
        // Loading a name that has no file keeps the very same Level object and shows no prompt.
        Run("set levelNameToSave Nothing\nclick OnLoadPress");
        Assert.Same(loaded, game.level);
        Assert.DoesNotContain("[confirmLoad]", Host.Show());
    }

    [Fact]
    public void EditsTheLevelPickedInTheMenu()
    {
        Run("click OnEditLevelPress");
        Assert.Equal(Game.GameMode.editor, game.gameMode);
        Assert.Equal("Hub", game.levelNameToSave.text);
        Assert.Equal(BlockType.Level, game.level[V(0, 1, 2)].type);
    }

    /// <summary>
    /// Places a Player with Alpha4 and a Sign with Alpha5 two W steps ahead of it, saves the level
    /// as Mine, switches the menu to user levels and plays it.
    /// </summary>
    void PlayUserLevel()
    {
        Run("click OnNewLevelPress\npress E\npress E\npress E\npress Alpha4\npress W\npress W\npress Alpha5");
        Run("set levelNameToSave Mine\nclick OnSavePress\nclick OnMainMenuPress\nset officialToggleToggle false\nclick OnToggleChange\nclick OnPlayLevelPress");
    }

    [Fact]
    public void PlayWalksAndShowsTheSignInFront()
    {
        PlayUserLevel();
        Assert.Equal(Game.GameMode.play, game.gameMode);
        Assert.DoesNotContain("canvasText", Host.Show());
        // One step forward leaves the sign directly in front of the player, which opens the text
        // canvas.
        Run("press W\npress");
        Assert.Contains("Player (0, 3, 1)", Host.Show());
        Assert.Contains("canvasText\n  displayedText: Text\n", Host.Show());
        // The stub measures "Text" at 40 by 20, four characters at 10 and one line at 20, so the
        // expected 70 by 50 is the text plus 30 each way.
        Assert.Equal(new Vector2(70, 50), game.displayedTextBackdrop.rectTransform.sizeDelta);
    }

    [Fact]
    public void UndoStepsBackAndResetStartsOver()
    {
        PlayUserLevel();
        // Two moves and one undo leave the start state plus one move on the stack, so its count is
        // 2.
        Run("press D\npress D\npress Z");
        Assert.Equal(V(1, 3, 0), game.level.lastKnownPlayerPos);
        Assert.Equal(2, game.stateStack.Count);
        // Reset returns to the start position, keeps only the first state and leaves exactly one
        // Player in the scene.
        Run("press R");
        Assert.Equal(V(0, 3, 0), game.level.lastKnownPlayerPos);
        Assert.Single(game.stateStack);
        Assert.Single(Host.Show().Split('\n'), line => line.StartsWith("Player"));
    }

    [Fact]
    public void EscapePausesResumesAndLeavesForTheMenu()
    {
        // While the game is paused, W must not move the player; a second Escape resumes play, and
        // W then moves it.
        Run("click OnPlayLevelPress\npress Escape\npress W");
        Assert.Equal(Game.GameMode.paused, game.gameMode);
        Assert.Contains("canvasReturnToMainMenu", Host.Show());
        Assert.Equal(V(0, 1, 0), game.level.lastKnownPlayerPos);
        Run("press Escape\npress W");
        Assert.Equal(V(0, 1, 1), game.level.lastKnownPlayerPos);
        Run("press Escape\nclick OnMainMenuPress");
        Assert.Equal(Game.GameMode.menu, game.gameMode);
        Assert.Null(game.level);
    }

    [Fact]
    public void WinningALevelOfTheHubOpensItsGrates()
    {
        // Two steps onto the Level block open Level1, and the trailing press ends in the
        // returnToHub prompt.
        Run("click OnPlayLevelPress\npress W\npress W\npress");
        Assert.Equal("Level1", game.level.name);
        Assert.Contains("[returnToHub]", Host.Show());
        // R resets the Hub to its start position after the step taken there.
        Run("click OnReturnToHub\npress W\npress R");
        Assert.Equal("Hub", game.level.name);
        Assert.Equal(V(0, 1, 0), game.level.lastKnownPlayerPos);
        Assert.Contains("Grate", Host.Show());
        // Winning shows the win text and toasts all eight corners; Return goes back to the Hub,
        // where the grates are gone.
        Run("press W\npress W\npress W\npress");
        Assert.Contains("canvasWinLoss\n  winLossText: You Won!", Host.Show());
        Assert.Contains("corners Toasted Toasted Toasted Toasted Toasted Toasted Toasted Toasted", Host.Show());
        Run("press Return\npress D");
        Assert.Equal("Hub", game.level.name);
        Assert.DoesNotContain("Grate", Host.Show());
        Assert.DoesNotContain("canvasWinLoss", Host.Show());
    }

    [Fact]
    public void LeavingTheEditorUnsavedAsksFirst()
    {
        // A new level that has never been saved makes Main Menu ask for confirmation instead of
        // leaving.
        Run("click OnNewLevelPress\nclick OnMainMenuPress");
        Assert.Equal(Game.GameMode.editor, game.gameMode);
        Assert.Contains("[confirmQuit]", Host.Show());
        Run("click OnMainMenuConfirmPress");
        Assert.Equal(Game.GameMode.menu, game.gameMode);
        Assert.DoesNotContain("Solid", Host.Show());
        // Editing the sign text after saving marks the level unsaved again, and so does changing
        // the turn count after a forced save.
        Run("click OnNewLevelPress\npress Alpha5\nset levelNameToSave Mine\nclick OnSavePress\nset signText Hi\nclick OnSignTextChanged\nclick OnMainMenuPress");
        Assert.Contains("[confirmQuit]", Host.Show());
        Run("click OnSaveForcedPress\nset turnCntText 3\nclick OnTurnCntTextChanged\nclick OnMainMenuPress");
        Assert.Contains("[confirmQuit]", Host.Show());
    }

    [Fact]
    public void CameraFollowsOrbitsZoomsAndHidesThePlayerWhenFullyIn()
    {
        Run("click OnPlayLevelPress");
        Transform cam = game.cam.transform;
        // The camera starts 10 units from the point at height 1.25 above the origin.
        Assert.Equal(10f, (cam.position - new Vector3(0, 1.25f, 0)).magnitude, 3);
        Run("mouse 90 0 0");
        Assert.Equal(90f, cam.rotation.eulerAngles.y, 3);
        // The third mouse value of 3 brings the camera from 10 units down to 7.
        Run("mouse 0 0 3");
        Assert.Equal(7f, (cam.position - new Vector3(0, 1.25f, 0)).magnitude, 3);
        // Zooming in by a further 10 moves the camera fully in, which hides the Player; zooming
        // back out by 5 shows it again.
        Run("mouse 0 0 10");
        Assert.DoesNotContain("Player", Host.Show());
        Run("mouse 0 0 -5");
        Assert.Contains("Player (0, 1, 0)", Host.Show());
    }
}
