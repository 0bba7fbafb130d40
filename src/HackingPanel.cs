/*
 * In debug builds only, creates one persistent object at startup that draws an immediate-mode
 * cheat panel. The backquote key toggles the panel: opening saves cursor lock, cursor visibility
 * and time scale, then pauses time and frees the cursor, and closing restores those values. Each
 * button runs the callback of one Hack entry, and most callbacks close the panel first so the game
 * is unpaused before they act.
 */
using UnityEngine;

public class HackingPanel : MonoBehaviour
{
    /// <summary>
    /// Set once by Initialize; any later call finds it and returns.
    /// </summary>
    private static HackingPanel _instance;
    private bool _hackingOn;
    /// <summary>
    /// Captured when the panel opens and restored when it closes.
    /// </summary>
    private CursorLockMode _lastLockMode;
    private bool _lastCursorVisible;
    private float _lastTimeScale;
    private Hack[] _hacks;
    private string
        _infoString,
        _inputString = string.Empty;
    private const int
        TopMargin = 20,
        LeftMargin = 20,
        Spacing = 5,
        BtnWidth = 200,
        BtnHeight = 25;
    /// <summary>
    /// Returns a new array on each read, granting 100 each of wood, stone, slime and artifacts.
    /// </summary>
    private ResourcePackage[] cheatedResources
    {
        get
        {
            return new ResourcePackage[]
            {
                new ResourcePackage(ResourceType.Wood, 100),
                new ResourcePackage(ResourceType.Stone, 100),
                new ResourcePackage(ResourceType.Slime, 100),
                new ResourcePackage(ResourceType.Artifact, 100),
            };
        }
    }

    /// <summary>
    /// Unity calls this once at startup without any scene object. In a release build it returns at
    /// once, so the panel never exists.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void Initialize()
    {
        if(!Debug.isDebugBuild)
        {
            return;
        }
        if(_instance)
        {
            return;
        }
        _instance = new GameObject("HackingPanel").AddComponent<HackingPanel>();
        DontDestroyOnLoad(_instance.gameObject);
        _instance._hacks = new Hack[]
        {
            new Hack("WinLevel", _instance.WinLevel),
            new Hack("LoseLevel", _instance.LoseLevel),
            new Hack("AddResources", _instance.AddResources),
            new Hack("UnlockUpgrades", _instance.UnlockUpgrades),
            new Hack("ResetGame", _instance.ResetGame),
            new Hack("ForceUnlock", _instance.ForceUnlock),
            new Hack("DamageTower", _instance.DamageTower),
            new Hack("TimeMagic", _instance.TimeMagic),
        };
    }

   
    /// <summary>
    /// Input is checked before the visibility test, so the toggle key works while the panel is
    /// hidden. The text field and info label share one rect at the top, and button i sits at row i
    /// + 2, so the first button's top is 20 + 30 × 2 = 80 pixels.
    /// </summary>
    private void OnGUI()
    {
        CheckInputs();
        if (!_hackingOn)
        {
            return;
        }
        GUI.SetNextControlName("InputField");
        // The last argument caps the input at 200 characters.
        _inputString = GUI.TextField(new Rect(TopMargin, TopMargin, Screen.width - TopMargin * 2, BtnHeight), _inputString, BtnWidth);
        // Refocusing on every GUI pass keeps keystrokes going to the field.
        GUI.FocusControl("InputField");
        GUI.Label(new Rect(TopMargin, TopMargin, Screen.width - TopMargin * 2, BtnHeight), _infoString);

        for (int i = 0; i < _hacks.Length; i++)
        {
            if (GUI.Button(new Rect(TopMargin, TopMargin + (Spacing + BtnHeight) * (i + 2), BtnWidth, BtnHeight), _hacks[i].buttonText))
            {
                _hacks[i].method();
            }
        }
    }
    /// <summary>
    /// Return, Up and Down are handled only while the panel is open.
    /// </summary>
    private void CheckInputs()
    {
        Event e = Event.current;
        if (e.isKey && e.type == EventType.KeyDown)
        {
            if (e.keyCode == KeyCode.BackQuote)
            {
                _hackingOn = !_hackingOn;
                SetHacking(_hackingOn);
            }
            else if (_hackingOn && e.keyCode == KeyCode.Return)
            {
                RegisterConsoleEntry(_inputString);
                _inputString = "";
            }
            else if (_hackingOn && e.keyCode == KeyCode.UpArrow)
            {
                ScrollThroughEntries(1);
            }
            else if (_hackingOn && e.keyCode == KeyCode.DownArrow)
            {
                ScrollThroughEntries(-1);
            }
        }
        // Consuming both the down and up events of the backquote key keeps it from reaching the
        // text field.
        if (e.isKey && e.keyCode == KeyCode.BackQuote)
        {
            if (e.type == EventType.KeyDown || e.type == EventType.KeyUp)
            {
                e.Use();
                _inputString = string.Empty; //Bug : the "~" in the input box
            }
        }
    }
    /// <summary>
    /// The old values must be read before they are overwritten; otherwise closing would restore the
    /// paused state.
    /// </summary>
    private void SetHacking(bool hackingOn)
    {
        if (hackingOn)
        {
            _lastLockMode = Cursor.lockState;
            Cursor.lockState = CursorLockMode.None;

            _lastCursorVisible = Cursor.visible;

            _lastTimeScale = Time.timeScale;
            Time.timeScale = 0;

            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = _lastLockMode;
            Cursor.visible = _lastCursorVisible;

            Time.timeScale = _lastTimeScale;
        }
        _hackingOn = hackingOn;
    }
    private void RegisterConsoleEntry(string entry)
    {
        if (LevelManager.instance != null)
        {
            LevelManager.currentWaveIndex.ToString();
        }
    }
    private void ScrollThroughEntries(int dir)
    {

    }
    private void WinLevel()
    {
        SetHacking(false);
        LevelManager.SetLevelAsWon();
    }
    private void LoseLevel()
    {
        SetHacking(false);
        LevelManager.SetLevelAsLost();
    }
    private void AddResources()
    {
        SetHacking(false);
        LevelManager.AddResourceToInventory(cheatedResources);
    }
    private void UnlockUpgrades()
    {
        SetHacking(false);
        if (LevelManager.instance)
        {
            GameManager.GetUpgradeConfigs(LevelManager.allBuildingConfigs).ForEach(u =>
            {
                u.available = true;
            });
        }
    }
    /// <summary>
    /// Clears PlayerPrefs only; profile folders written by GameData are not removed here.
    /// </summary>
    private void ResetGame()
    {
        SetHacking(false);
        PlayerPrefs.DeleteAll();
        Application.Quit();
    }
    private void ForceUnlock()
    {
        MenuMapGroup.ForceUnlock = true;
        MenuMapGroup.Initalize();
    }
    /// <summary>
    /// Acts on the building highlighted by the first player, and only when it is flagged isDefault,
    /// removing half its current health, so 80 health drops to 40. It leaves the panel open.
    /// </summary>
    private void DamageTower()
    {
        if (PawnPlayer.all.Count == 0)
        {
            return;
        }
        PawnPlayer player = PawnPlayer.all[0];
        if (player.highlightedInteractable && player.highlightedInteractable.entityType.IsBuilding())
        {
            Building building = player.highlightedInteractable as Building;
            if (building.isDefault)
            {
                building.ModifyHealth(-building.health / 2);
            }
        }
    }
    /// <summary>
    /// Closing first restores the saved time scale, which is then toggled between 1 and 3; any
    /// other scale becomes 1.
    /// </summary>
    private void TimeMagic()
    {
        SetHacking(false);
        Time.timeScale =
            Time.timeScale == 1
            ? 3
            : 1;
    }
    private void RegisterResult(bool result)
    {
        _infoString = result 
            ? "Feedback sent."
            : "FEEDBACK FAILED TO BE SENT";
    }
}
/// <summary>
/// Immutable pair of a button label and its callback.
/// </summary>
public class Hack
{
    private string _buttonText;
    private System.Action _method;
    public string buttonText
    {
        get
        {
            return _buttonText;
        }
    }
    public System.Action method
    {
        get
        {
            return _method;
        }
    }
    public Hack(string buttonText, System.Action method)
    {
        _buttonText = buttonText;
        _method = method;
    }
}
