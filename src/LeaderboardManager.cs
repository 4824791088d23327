/*
 * Drives the end-of-round leaderboard screen. On Start it swaps the entry prefab's and player
 * name's fonts for the current language and, on Steam, attaches a LeaderboardManagerSteam
 * component. When the game state becomes Finish and leaderboards are enabled, it resets the panel
 * to a refreshing view. It then destroys the previous entry objects and asks the Steam component
 * to upload and download.
 */
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine;
using TMPro;


/// <summary>
/// Holds references to one row's UI parts; here only the Text fields are touched, by the font swap.
/// </summary>
public class LeaderboardEntry : MonoBehaviour
{

    public Text Rank;
    public Text Username;
    public Text Score;
    public RawImage ProfileImage;
    public int[] DetailHistory;
}


/// <summary>
/// Pairs a font with a language code that is compared against LOC.GetLanguageCode(); Serializable
/// lets the list be edited in the Inspector.
/// </summary>
[Serializable]
public class LangaugeFont
{
    public Font RawFont;
    public string Language;
}

public class LeaderboardManager : MonoBehaviour
{
	[ReadOnly] public bool						StatsFinishedUploading		= false;
	[ReadOnly] public bool						StatsFinishedDownloading	= false;
    [ReadOnly] public bool                      CancelUploadTrigger         = false;


    public string                                LeaderBoardApiName;
    public GameObject                            EntryPrefab;
    public Transform                             EntryGlobalParent;
    public Transform                             EntryRelativeParent;
    public TMP_Text                              ErrorMessage;
    public TMP_Text                              PlayerRank;
    public Text                                  PlayerName;
    public TMP_Text                              PlayerHighestScore;
    public RectTransform                         PlayerHighestScoreGroup;
    public RawImage                              PlayerIcon;

    public TMP_Text                              RefreshingText;

    public List<LangaugeFont>                    LanguageFonts = new List<LangaugeFont>();

    public Color SelfNameColor;
    public Color ErrorColor;

    [NonSerialized]
    public List<GameObject>                     Entries = new List<GameObject>();
    private LeaderboardManagerSteam             LeaderboardSteam;



    private void ConfigureLanguageTextFields() 
    {
        var languageCode = LOC.GetLanguageCode();

        // The first entry whose Language matches is used; with no match the existing fonts stay.
        var langFont = LanguageFonts.Find(landCode => landCode.Language == languageCode);

        if (langFont == null) {
            return;
        }

        Font newFont = langFont.RawFont;

        // Fonts are set on the prefab's components, so only entries instantiated from it
        // afterwards pick them up.
        var prefab = this.EntryPrefab.GetComponent<LeaderboardEntry>();

        prefab.Username.font = newFont;
        prefab.Rank.font = newFont;
        prefab.Score.font = newFont;
        PlayerName.font = newFont;
    }

    // Start is called before the first frame update
    void Start()
    {
        this.ConfigureLanguageTextFields();

        
        if (GameSettings.Instance.PlatformSDK == "steam") {
            // LeaderboardSteam stays null on other platforms; the later call checks the same
            // setting before using it.
            LeaderboardSteam = this.gameObject.AddComponent<LeaderboardManagerSteam>();
        }
        else if (GameSettings.Instance.PlatformSDK == "oculus")
        {
        }
    }

    void OnEnable()
    {
        //use cases for this are:
        // when game reaches the end state, which is when this will trigger
        EventManager.Instance.EventGameStateChanged += this.OnGameStateChanged;
    }

    void OnDisable()
    {
        //use cases for this are:
        // on engine destroy
        EventManager.Instance.EventGameStateChanged -= this.OnGameStateChanged;
    }

    private void DestroyPreviousLeaderboardEntries()
    {
        foreach (var obj in Entries)
        {
            Destroy(obj);
        }
        // Clearing after destroying leaves the list with no references to destroyed objects.
        Entries.Clear();
    }


    private void OnGameStateChanged(GameState oldState, GameState newState)
	{		
        
        // Any other transition, or any transition when the leaderboard option is off, leaves the
        // panel untouched.
        if (!GameSettings.Instance.GameOptionEnableLeaderboard || newState != GameState.Finish) {
            return;
        }
		
        this.ErrorMessage.gameObject.SetActive(false);
        this.RefreshingText.gameObject.SetActive(true);

        this.PlayerHighestScoreGroup.gameObject.SetActive(false);

        this.DestroyPreviousLeaderboardEntries();
        


        if (GameSettings.Instance.PlatformSDK == "steam") {
            LeaderboardSteam.UploadDownloadConfigure();
        }
        else if (GameSettings.Instance.PlatformSDK == "oculus")
        {
        }

    }

}
