/*
 * Runs a block-puzzle level in four modes (menu, editor, play, paused) and connects the UI
 * canvases, the 3D cursor and the camera to one shared Level instance. Each frame, Update shows or
 * hides the UI for the current mode, reports win or loss, shows sign text, and then hands control
 * to UpdateEditor or UpdateGame. Play mode keeps stateStack, a list of JSON snapshots of the level
 * used for undo and reset, and levelStack, the names of the levels entered so far, used to step
 * back toward the hub. The public On… handlers called by the UI create, load, save and leave
 * levels. The saved flag decides whether leaving or loading must be confirmed first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class Game : MonoBehaviour
{
    public Cursor3d cursor;

    /// <summary>
    /// Paused is entered only from play, through Escape in UpdateGame, and Escape in Update returns
    /// to play.
    /// </summary>
    public enum GameMode
    {
        menu,
        editor,
        play,
        paused
    }

    public Canvas canvasInput;
    public Canvas canvasReturnToMainMenu;
    public Canvas canvasMainMenu;
    public Canvas canvasHelp;
    public Canvas canvasWinLoss;
    public TMP_Text winLossText;
    public Canvas canvasText;
    public TMP_Text displayedText;
    public RawImage displayedTextBackdrop;
    /// <summary>
    /// Names of the levels entered since play began, oldest first. The return-to-hub button is
    /// shown only while it holds more than one name.
    /// </summary>
    List<string> levelStack = new List<string>();
    public List<TextAsset> textAssets = new List<TextAsset>();
    /// <summary>
    /// Index 0 is the level as it was entered and the last entry is the current state. Reset and
    /// undo restore from here.
    /// </summary>
    public List<string> stateStack = new List<string>();

    // Main menu stuff.
    public TMP_InputField levelNameToSave;
    public TMP_InputField signText;
    public TMP_InputField turnCntText;
    public TMP_Dropdown levelNameDropdown;
    public TMP_Dropdown levelCoreDropdown;
    public TMP_Dropdown levelSunDropdown;
    public Button confirmQuit;
    public Button confirmLoad;
    public Button confirmSave;
    public Button returnToHub;
    public Toggle officialToggleToggle;
    /// <summary>
    /// True lists and loads hub levels from StreamingAssets/HubLevels; false uses the user levels
    /// in the persistent data path.
    /// </summary>
    bool officialToggle;
    /// <summary>
    /// Every editor change clears this flag, and a successful save or load sets it. While it is
    /// false in the editor, leaving for the main menu or loading asks for confirmation first.
    /// </summary>
    bool saved = false;

    StaticAssets staticAssets;

    /// <summary>
    /// Face type painted by LeftAlt plus a direction key. It keeps the enum's default value until
    /// LeftAlt plus a digit picks another one.
    /// </summary>
    FaceContents.FaceType faceType;

    public CameraController cam;

    /// <summary>
    /// The core and sun dropdowns are filled with the enum member names so that OnLevelCoreChanged
    /// and OnLevelSunChanged can parse the caption text back with Enum.TryParse.
    /// </summary>
    void Start()
    {
        officialToggle = true;
        levelStack = new List<string>();
        gameMode = GameMode.menu;

        // Needs a StaticAssets object in the scene, because the cursor prefab comes from it.
        staticAssets = FindObjectOfType<StaticAssets>();
        cursor = Instantiate(staticAssets.cursorPrefab).GetComponent<Cursor3d>();
        cursor.ResetPos();

        // Set up core dropdown.
        levelCoreDropdown.ClearOptions();
        List<string> coreTypeNames = System.Enum.GetValues(typeof(Level.CoreType)).Cast<Level.CoreType>().Select(e => e.ToString()).ToList();
        levelCoreDropdown.AddOptions(coreTypeNames);

        // Set up sun dropdown.
        levelSunDropdown.ClearOptions();
        List<string> sunTypeNames = System.Enum.GetValues(typeof(Level.SunType)).Cast<Level.SunType>().Select(e => e.ToString()).ToList();
        levelSunDropdown.AddOptions(sunTypeNames);

        UpdateMenuOptions();

        confirmSave.gameObject.SetActive(false);
        confirmQuit.gameObject.SetActive(false);
        confirmLoad.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds a cube level of the given size, names it after the size and saves it with the same
    /// non-forced SaveUser call that OnSavePress uses.
    /// </summary>
    void SaveCube(int size)
    {
        level = Level.MakeCube(size);
        level.UpdateAfterLoad();
        level.name = $"cube of size {size}";
        level.SaveUser(false);
    }

    /// <summary>
    /// Logs each block's position followed by the position of its first face.
    /// </summary>
    void DebugInfo(Level level)
    {
        Debug.Log("start");
        level.ExecForAllBlocks(block =>
        {
            Debug.Log(block.pos);
            Debug.Log(block.faces[0].pos);
        });
    }

    /// <summary>
    /// A snapshot is exactly what JsonUtility serializes from the level. Anything it skips is not
    /// restored by undo or reset.
    /// </summary>
    string GetState()
    {
        return JsonUtility.ToJson(level);
    }

    void SetState(string state)
    {
        // The current level's scene objects are destroyed before it is replaced, so the old
        // visuals do not stay behind next to the restored ones.
        if (level != null)
        {
            level.DestroySelf();
        }
        level = JsonUtility.FromJson<Level>(state);
        // UpdateAfterLoad runs before UpdateVisual, the same order SaveCube uses after building a
        // level.
        level.UpdateAfterLoad();
        level.UpdateVisual();
    }

    /// <summary>
    /// Used to keep editor keys, the help overlay and the camera from reacting while the user types
    /// into any of the three fields.
    /// </summary>
    bool IsEditingText()
    {
        return levelNameToSave.isFocused || signText.isFocused || turnCntText.isFocused;
    }

    public Level level;
    public GameMode gameMode;
    /// <summary>
    /// Per-frame order: canvas visibility, the win/loss panel, the editor text field, the in-play
    /// text panel and help, then pause handling, the mode update, the cursor animation and the
    /// camera. The rest of the frame is skipped after Enter on a win and after unpausing.
    /// </summary>
    void Update()
    {
        canvasReturnToMainMenu.gameObject.SetActive(gameMode == GameMode.paused);
        canvasMainMenu.gameObject.SetActive(gameMode == GameMode.menu);
        canvasInput.gameObject.SetActive(gameMode == GameMode.editor);
        returnToHub.gameObject.SetActive(levelStack.Count > 1);

        if (level != null)
        {
            if (level.winState == Level.WinState.Win)
            {
                winLossText.text = $"You Won!\nPress ENTER to exit to HUB.";
                canvasWinLoss.gameObject.SetActive(true);
                // OnReturnToHub drops back to the main menu when fewer than two levels are on
                // levelStack.
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    OnReturnToHub();
                    return;
                }
            }
            else if (level.winState == Level.WinState.Loss)
            {
                // A loss gives no key prompt, but R (reset) and Z (undo) in UpdateGame still work
                // while this panel shows.
                winLossText.text = $"You Lost!";
                canvasWinLoss.gameObject.SetActive(true);
            }
            else
            {
                canvasWinLoss.gameObject.SetActive(false);
            }
        }
        else
        {
            canvasWinLoss.gameObject.SetActive(false);
        }

        // Editor stuff.
        cursor.isEnabled = (gameMode == GameMode.editor);
        if (gameMode == GameMode.editor && level != null)
        {
            // Sign and Level blocks both store text in the same field. The placeholder tells the
            // user whether they are typing sign text or a target level name, and OnSignTextChanged
            // writes the text back.
            if (level[cursor.currentPos].type == BlockContents.BlockType.Sign)
            {
                signText.gameObject.SetActive(true);
                signText.text = level[cursor.currentPos].text;
                signText.placeholder.GetComponent<TextMeshProUGUI>().text = "Sign text...";
            }
            else if (level[cursor.currentPos].type == BlockContents.BlockType.Level)
            {
                signText.gameObject.SetActive(true);
                signText.text = level[cursor.currentPos].text;
                signText.placeholder.GetComponent<TextMeshProUGUI>().text = "Level name...";
            } else
            {
                signText.gameObject.SetActive(false);
            }
        }
        else
        {
            signText.gameObject.SetActive(false);
        }

        if (gameMode == GameMode.play && level != null)
        {
            BlockContents player = level[level.lastKnownPlayerPos];
            // lastKnownPlayerPos is trusted only when the block there is still a player with an
            // orientation. Only then is the block in front of it checked.
            if (player.type == BlockContents.BlockType.Player && player.orientation != null)
            {
                BlockContents inFrontOfPlayer = level[player.pos + player.orientation.forward];
                if (inFrontOfPlayer.type == BlockContents.BlockType.Sign || inFrontOfPlayer.type == BlockContents.BlockType.Level)
                {
                    displayedText.text = inFrontOfPlayer.text;

                    // Auto adjust the box around our text.
                    Canvas.ForceUpdateCanvases();
                    displayedText.ForceMeshUpdate();
                    Bounds bounds = displayedText.textBounds;

                    // Adds 30 units of padding, 15 per side. For example, text bounds of 200x40
                    // give a 230x70 backdrop.
                    Vector2 newSize = new Vector2(30, 30) + (Vector2)bounds.size;
                    Vector2 center = bounds.center;

                    RectTransform r = displayedTextBackdrop.rectTransform;
                    r.sizeDelta = newSize;

                    // The bounds centre is in the text's local space. It is converted to world
                    // space and then into the backdrop parent's space, so the backdrop is centred
                    // on the text.
                    Vector3 worldPos = displayedText.rectTransform.TransformPoint(center);
                    Vector3 newLocalPos = r.parent.InverseTransformPoint(worldPos);
                    r.localPosition = newLocalPos;

                    canvasText.gameObject.SetActive(true);
                }
                else
                {
                    canvasText.gameObject.SetActive(false);
                }
            }
            else
            {
                canvasText.gameObject.SetActive(false);
            }
        }
        else
        {
            canvasText.gameObject.SetActive(false);
        }

        canvasHelp.gameObject.SetActive(gameMode == GameMode.editor && Input.GetKey(KeyCode.H) && !IsEditingText());

        // Input etc.
        if (gameMode == GameMode.paused && Input.GetKeyDown(KeyCode.Escape))
        {
            gameMode = GameMode.play;
            return;
        }

        if (gameMode == GameMode.editor)
        {
            UpdateEditor();
        }
        if (gameMode == GameMode.play)
        {
            UpdateGame();
        }

        // The cursor animation runs at ten times real time, the same factor UpdateGame uses for
        // the level.
        cursor.UpdateAnimationTimer(Time.deltaTime * 10);
        cursor.UpdateVisual();
        if (!IsEditingText())
        {
            cam.UpdateCamera();
        }
    }

    // Update Editor Mode
    void UpdateEditor()
    {
        // Held modifiers decide what the direction keys do: none moves the cursor, LeftShift
        // rotates the cursor, LeftControl rotates the block under the cursor, and LeftAlt paints a
        // face. Digits replace the block without LeftAlt and pick a face type with it.
        bool needsVisualUpdate = false;

        bool cursorMode = Input.GetKey(KeyCode.LeftShift);
        bool orientationMode = Input.GetKey(KeyCode.LeftControl);
        bool blockChangeMode = Input.GetKey(KeyCode.LeftAlt);

        // Typing into a field blocks every editor key, because the field consumes the same letters
        // and digits.
        if (IsEditingText())
        {
            return;
        }

        // Opposite keys pressed in the same frame cancel out. W together with D gives (1, 0, 1).
        Vector3Int move = Vector3Int.zero;
        // Editor - move
        if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W))
        {
            move.z += 1;
        }
        if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S))
        {
            move.z -= 1;
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
        {
            move.x -= 1;
        }
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
        {
            move.x += 1;
        }
        if (Input.GetKeyDown(KeyCode.Q))
        {
            move.y -= 1;
        }
        if (Input.GetKeyDown(KeyCode.E))
        {
            move.y += 1;
        }

        // Editor - Move
        if (!cursorMode && !blockChangeMode && !orientationMode && move != Vector3Int.zero)
        {
            cursor.ClearAnimation();
            Vector3Int moveHorizontal = new Vector3Int();
            if (move.x != 0 || move.z != 0)
            {
                // Horizontal moves follow the camera: the camera direction is projected onto the
                // cursor's horizontal plane. Q and E move along the cursor's own up axis.
                var screenDir = cam.transform.forward * move.z + cam.transform.right * move.x;

                moveHorizontal = cursor.currentOrientation.projectOntoHorizontal(screenDir);
            }
            cursor.currentPos += moveHorizontal + (move.y * cursor.currentOrientation.up);
        }

        // Editor - Rotate
        if (cursorMode && !blockChangeMode && !orientationMode && move != Vector3Int.zero)
        {

            cursor.ClearAnimation();
            // A frame built from the camera's flattened forward and the cursor's up, so rotations
            // happen around axes as the viewer sees them.
            Orientation screenDir = new Orientation(cursor.currentOrientation.projectOntoHorizontal(cam.transform.forward), cursor.currentOrientation.up);
            cursor.currentOrientation.RotateAroundAxis(screenDir.up, -move.x);
            cursor.currentOrientation.RotateAroundAxis(screenDir.right, -move.z);
            cursor.currentOrientation.RotateAroundAxis(screenDir.forward, move.y);
        }

        // Editor - Change selected
        BlockContents.BlockType? blockType = null;
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            blockType = BlockContents.BlockType.Empty;
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            blockType = BlockContents.BlockType.Campfire;
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            blockType = BlockContents.BlockType.Marshmallow;
        }
        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            blockType = BlockContents.BlockType.Player;
        }
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            blockType = BlockContents.BlockType.Sign;
        }
        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            blockType = BlockContents.BlockType.Level;
        }

        // LeftAlt is excluded because LeftAlt plus a digit picks a face type instead. The old
        // faces list is kept and put back on the new block, so changing the block type keeps its
        // painted faces. The old GameObject is destroyed first so its visual does not stay
        // orphaned.
        if (!blockChangeMode && blockType != null)
        {
            BlockContents.BlockType type = blockType.GetValueOrDefault();
            List<FaceContents> faces = level[cursor.currentPos].faces;
            if (level[cursor.currentPos].go != null)
            {
                Destroy(level[cursor.currentPos].go);
                level[cursor.currentPos].go = null;
            }
            // A new Orientation object is built from the cursor's orientation, so the block does
            // not hold the cursor's own instance.
            level[cursor.currentPos] = new BlockContents(level, cursor.currentPos, type, new Orientation(cursor.currentOrientation));
            level[cursor.currentPos].faces = faces;
            needsVisualUpdate = true;
        }

        // Editor - Change orientation
        if (!blockChangeMode && orientationMode && !cursorMode && move != Vector3Int.zero)
        {
            Orientation screenDir = new Orientation(cursor.currentOrientation.projectOntoHorizontal(cam.transform.forward), cursor.currentOrientation.up);

            // Blocks with no orientation are left unchanged.
            if (level[cursor.currentPos].orientation != null)
            {
                level[cursor.currentPos].orientation.RotateAroundAxis(screenDir.up, -move.x);
                level[cursor.currentPos].orientation.RotateAroundAxis(screenDir.right, -move.z);
                level[cursor.currentPos].orientation.RotateAroundAxis(screenDir.forward, move.y);

                needsVisualUpdate = true;
            }
        }

        // Editor - Change Face Type
        if (blockChangeMode)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                faceType = FaceContents.FaceType.Empty;
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                faceType = FaceContents.FaceType.Solid;
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                faceType = FaceContents.FaceType.Water;
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                faceType = FaceContents.FaceType.Grate;
            }
            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                faceType = FaceContents.FaceType.Grav;
            }
        }


        // Editor - Update Faces
        if (blockChangeMode && move.sqrMagnitude == 1)
        {
            Orientation screenDir = new Orientation(cursor.currentOrientation.projectOntoHorizontal(cam.transform.forward), cursor.currentOrientation.up);
            // The screen-relative move is turned into a world offset, and FaceDirection maps that
            // offset to the slot in the block's faces list.
            Vector3Int offset = screenDir.GlobalFromLocal(move);

            int faceIdx = new BlockContents.FaceDirection(offset).Idx();
            if (level[cursor.currentPos].faces[faceIdx].go != null)
            {
                Destroy(level[cursor.currentPos].faces[faceIdx].go);
                level[cursor.currentPos].faces[faceIdx].go = null;
            }
            FaceContents face = new FaceContents(offset);
            face.type = faceType;
            face.pos = cursor.currentPos;
            face.level = level;
            level[cursor.currentPos].faces[faceIdx] = face;
            needsVisualUpdate = true;
        }

        // Many edits in one frame still lead to a single visual rebuild, and any edit marks the
        // level as unsaved.
        if (needsVisualUpdate)
        {
            level.UpdateVisual();
            saved = false;
        }
    }

    // Game Mode
    void UpdateGame()
    {
        // Escape is checked before any input is read, so the frame that pauses never steps the
        // level.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            gameMode = GameMode.paused;
            return;
        }

        bool playerInput = false;
        // A fresh InputHelper is built each frame. Step receives the camera transform along with
        // the move.
        InputHelper input = new InputHelper();
        input.cam = cam.cam.transform;

        // Later keys overwrite earlier ones: Up and Right in the same frame give (1, 0). Space
        // steps the level with zero movement.
        if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W))
        {
            playerInput = true;
            input.playerMovement = new Vector2Int(0, 1);
        }
        if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S))
        {
            playerInput = true;
            input.playerMovement = new Vector2Int(0, -1);
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
        {
            playerInput = true;
            input.playerMovement = new Vector2Int(-1, 0);
        }
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
        {
            playerInput = true;
            input.playerMovement = new Vector2Int(1, 0);
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            playerInput = true;
        }
        // R and Z do not set playerInput, so they never call Step.
        if (Input.GetKeyDown(KeyCode.R))
        {
            input.reset = true;
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            input.undo = true;
        }

        bool stateChanged = false;
        if (playerInput)
        {
            stateChanged = level.Step(input);
        }

        // A snapshot is pushed only when Step reports a change, so steps that change nothing add
        // no undo entries.
        if (stateChanged)
        {
            stateStack.Add(GetState());
        }

        // Reset restores the entry state and trims the stack back to it, so the states before the
        // reset cannot be undone to.
        if (input.reset)
        {
            string levelPrefab = stateStack[0];
            SetState(levelPrefab);
            stateStack.Clear();
            stateStack.Add(levelPrefab);
        }

        // Undo needs at least two entries so the entry state is never removed. For example, [s0,
        // s1, s2] restores s1 and leaves [s0, s1].
        if (input.undo && stateStack.Count > 1)
        {
            string state = stateStack[stateStack.Count - 2];
            SetState(state);
            stateStack.RemoveAt(stateStack.Count - 1);
        }

        level.UpdateAnimationTimer(Time.deltaTime * 10f);
        level.UpdateVisual();
    }

    // UI
    void UpdateMenuOptions()
    {
        // The dropdown lists either the hub levels or the user levels, depending on the toggle.
        string hubLevels = Path.Combine(Application.streamingAssetsPath, "HubLevels");
        string userLevels = Application.persistentDataPath;

        levelNameDropdown.ClearOptions();
        string leveldir = officialToggle ? hubLevels : userLevels;
        levelNameDropdown.AddOptions(GetLevelNames(leveldir));
    }

    /// <summary>
    /// Lists only the top level of the directory, keeps .json files and strips the extension:
    /// "a.json" becomes "a". A file named exactly ".json" keeps its name.
    /// </summary>
    List<string> GetLevelNames(string directory)
    {
        List<string> levelString = new List<string>();
        DirectoryInfo levelInfo = new DirectoryInfo(directory);
        var fileInfo = levelInfo.GetFiles();
        foreach (var file in fileInfo)
        {
            if (file.Extension == ".json")
            {
                string levelName = file.Name;
                // Strip extension.
                if (levelName.Length > 5 && levelName.EndsWith(".json"))
                {
                    levelName = levelName.Substring(0, levelName.Length - 5);
                }
                levelString.Add(levelName);
            }
        }
        return levelString;
    }

    public void OnToggleChange()
    {
        officialToggle = officialToggleToggle.isOn;
        UpdateMenuOptions();
    }

    /// <summary>
    /// A new level is a 5-sized cube with a default save name, and the cursor is bound to it before
    /// entering the editor.
    /// </summary>
    public void OnNewLevelPress()
    {
        if (level != null)
        {
            level.DestroySelf();
        }

        level = Level.MakeCube(5);
        levelNameToSave.text = "MyFirstLevel";
       
        level.UpdateVisual();

        cursor.level = level;
        OnEnteredEditor();
    }

    /// <summary>
    /// Other confirm buttons are hidden so only one confirmation shows at a time. Only an unsaved
    /// editor session asks before leaving.
    /// </summary>
    public void OnMainMenuPress()
    {
        confirmSave.gameObject.SetActive(false);
        confirmLoad.gameObject.SetActive(false);
        if (gameMode == GameMode.editor && !saved)
        {
            confirmQuit.gameObject.SetActive(true);
        } else
        {
            OnMainMenuConfirmPress();
        }
    }

    /// <summary>
    /// Refreshes the level list, destroys the level and empties levelStack, so the next play
    /// session starts a fresh history.
    /// </summary>
    public void OnMainMenuConfirmPress()
    { 
        confirmQuit.gameObject.SetActive(false);
        UpdateMenuOptions();
        if (level != null)
        {
            level.DestroySelf();
            level = null;
        }
        gameMode = GameMode.menu;
        levelStack = new List<string>();
    }

    /// <summary>
    /// The name returned by OnLevelPress becomes the default save name.
    /// </summary>
    public void OnEditLevelPress()
    {
        levelNameToSave.text = OnLevelPress();

        cursor.level = level;
        OnEnteredEditor();
    }

    /// <summary>
    /// Only the dropdown caption labels are set to the level's types; the dropdowns' selected
    /// indices are not changed.
    /// </summary>
    private void OnEnteredEditor()
    {
        gameMode = GameMode.editor;
        cursor.ResetPos();
        saved = false;

        levelCoreDropdown.captionText.text = level.coreType.ToString();
        levelSunDropdown.captionText.text = level.sunType.ToString();
    }

    /// <summary>
    /// levelStack is cleared first so the chosen level becomes entry 0, the level OnReturnToHub
    /// loads with LoadHub. stateStack is seeded with the entry state for reset and undo.
    /// </summary>
    public void OnPlayLevelPress()
    {
        levelStack.Clear();
        OnLevelPress();
        gameMode = GameMode.play;
        stateStack = new List<string> { GetState() };
    }

    /// <summary>
    /// Loads the level named in the dropdown caption from the hub or user folder. Any load failure
    /// falls back to a 5-sized cube, and the loaded level's name is pushed onto levelStack.
    /// </summary>
    public string OnLevelPress()
    {
        if (level != null)
        {
            level.DestroySelf();
        }

        // Outside menu mode it returns the default name without loading a level.
        if (gameMode != GameMode.menu)
        {
            return "MyFirstLevel";
        }
     
        if (officialToggle)
        {
            try {
                level = Level.LoadHub(levelNameDropdown.captionText.text);
            } catch
            {
                level = Level.MakeCube(5);
            }
            levelStack.Add(level.name);
        }
        else
        {
            try {
                level = Level.LoadUser(levelNameDropdown.captionText.text);
            } catch
            {
                level = Level.MakeCube(5);
            }
            levelStack.Add(level.name);
        }

        level.UpdateVisual();
        return levelNameDropdown.captionText.text;
    }

    /// <summary>
    /// When SaveUser(false) returns false, the confirm button is shown. OnSaveForcedPress then
    /// repeats the save with true.
    /// </summary>
    public void OnSavePress()
    {
        confirmLoad.gameObject.SetActive(false);
        confirmQuit.gameObject.SetActive(false);
        level.name = levelNameToSave.text;
        bool result = level.SaveUser(false);
        if (!result)
        {
            confirmSave.gameObject.SetActive(true);
        } else
        {
            saved = true;
        }
    }

    public void OnSaveForcedPress()
    {
        confirmLoad.gameObject.SetActive(false);
        confirmQuit.gameObject.SetActive(false);
        confirmSave.gameObject.SetActive(false);
        level.name = levelNameToSave.text;
        level.SaveUser(true);
        saved = true;
    }

    public void OnLoadPress()
    {
        confirmSave.gameObject.SetActive(false);
        confirmQuit.gameObject.SetActive(false);

        if (gameMode == GameMode.editor && !saved)
        {
            confirmLoad.gameObject.SetActive(true);
        } else
        {
            OnLoadConfirmPress();
        }
    }

    /// <summary>
    /// Loads the user level named in the save field. The old level is destroyed only after the new
    /// one loads, and an ArgumentException leaves everything as it was. levelStack is emptied
    /// because the loaded level starts a new history.
    /// </summary>
    public void OnLoadConfirmPress()
    {
        confirmLoad.gameObject.SetActive(false);
        var oldLevel = level;

        try
        {
            level = Level.LoadUser(levelNameToSave.text);
            oldLevel.DestroySelf();
        } catch (ArgumentException)
        {
            return;
        }
        cursor.level = level;
        cursor.ResetPos();
        level.UpdateVisual();
        saved = true;

        levelStack.Clear();
    }
    /// <summary>
    /// The dropdown options are the enum names, so parsing the caption succeeds for any option that
    /// was picked.
    /// </summary>
    public void OnLevelCoreChanged()
    {
        if (System.Enum.TryParse(levelCoreDropdown.captionText.text, out Level.CoreType parsedVal) && level != null)
        {
            level.coreType = parsedVal;
            level.UpdateVisual();
            saved = false;
        }
    }

    public void OnLevelSunChanged()
    {
        if (System.Enum.TryParse(levelSunDropdown.captionText.text, out Level.SunType parsedVal) && level != null)
        {
            level.sunType = parsedVal;
            // ChangeSun runs before UpdateVisual so the rebuild uses the new sun.
            level.ChangeSun();
            level.UpdateVisual();
            saved = false;
        }
    }

    public void OnSignTextChanged()
    {
        // Only Sign and Level blocks store text, matching the cases in which Update shows the
        // field.
        if (gameMode == GameMode.editor && level != null && (level[cursor.currentPos].type == BlockContents.BlockType.Sign || level[cursor.currentPos].type == BlockContents.BlockType.Level))
        {
            level[cursor.currentPos].text = signText.text;
            level.UpdateVisual();
            saved = false;
        }
    }

    public void OnTurnCntTextChanged()
    {
        if (gameMode == GameMode.editor && level != null)
        {
            int turnCnt = 0;
            // Values below -1 are clamped to -1 and written back, so "-5" becomes "-1". Text that
            // is not a number clears the field. Both the maximum and the current turn count are
            // set.
            if (Int32.TryParse(turnCntText.text, out turnCnt))
            {
                turnCnt = Math.Max(-1, turnCnt); 
                level.maxTurnCnt = turnCnt;
                level.turnCnt = turnCnt;
                level.UpdateVisual();
                saved = false;

                turnCntText.text = turnCnt.ToString();
            } else
            {
                turnCntText.text = "";
            }
        }
    }
    
    /// <summary>
    /// Whether the current level is official decides the loader: Level.Load for official levels,
    /// LoadUser otherwise. On any exception it returns false, and level and both stacks stay as
    /// they were.
    /// </summary>
    public bool TryGoToLevel(Level from, string to)
    {
        try {
            if (level.official)
            {
                level = Level.Load(to);
                levelStack.Add(level.name);
            }
            else
            {
                level = Level.LoadUser(to);
                levelStack.Add(level.name);
            }
        } catch
        {
            return false;
        }
       
        // A new stateStack keeps undo and reset from reaching back into the previous level.
        stateStack = new List<string> { GetState() };
        level.UpdateVisual();
        return true;
    }

    /// <summary>
    /// Loads the second-to-last level on levelStack and pops the last one. For official levels,
    /// [hub, A, B] loads A with Level.Load, while [hub, A] loads the hub with LoadHub. User levels
    /// always use LoadUser.
    /// </summary>
    public void OnReturnToHub()
    {
        if (levelStack.Count < 2)
        {
            // Nothing to revert to.
            OnMainMenuConfirmPress();
            return;
        }

        level.DestroySelf();
        if (level.official)
        {
            if (levelStack.Count == 2)
            {
                level = Level.LoadHub(levelStack[0]);
            }
            else
            {
                level = Level.Load(levelStack[levelStack.Count - 2]);
            }

            levelStack.RemoveAt(levelStack.Count - 1);
        }
        else
        {
            level = Level.LoadUser(levelStack[levelStack.Count - 2]);
            levelStack.RemoveAt(levelStack.Count - 1);
        }
        level.UpdateVisual();

        stateStack = new List<string> { GetState() };
        gameMode = GameMode.play;
        
    }
}

/// <summary>
/// Holds one frame's input for Level.Step. playerMovement is a screen-relative step that stays (0,
/// 0) when no direction key was pressed.
/// </summary>
public class InputHelper
{
    public Vector2Int playerMovement;
    public bool undo;
    public bool reset;
    public Transform cam;
    public InputHelper()
    {
        playerMovement = Vector2Int.zero;
    }
}
