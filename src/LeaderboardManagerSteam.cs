/*
 * Runs a Steam leaderboard refresh for a LeaderboardManager on the same GameObject. It uploads the
 * player's money as a score, downloads the global top entries and then a friends list, and finally
 * fills in the player's own name and avatar. Each Steam request uses a CallResult or Callback
 * whose handler sets a local flag, and the coroutine checks that flag once per frame, so each step
 * finishes before the next one starts. DoFindHandle stores the leaderboard handle in a field, and
 * the upload and download calls that follow it read that field.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

public class LeaderboardManagerSteam : MonoBehaviour
{
    /// <summary>
    /// Reassigned on every DoFindHandle run; the upload and both downloads read it only after
    /// awaiting that coroutine.
    /// </summary>
    SteamLeaderboard_t LeaderboardHandle;
    /// <summary>
    /// Held in a field and replaced by a new CallResult on every upload.
    /// </summary>
    CallResult<LeaderboardScoreUploaded_t> Uploaded;
    LeaderboardManager Manager;

    void OnEnable()
    {
        // The manager must sit on the same GameObject; every other method uses it without a null
        // check.
        Manager = GetComponent<LeaderboardManager>();
    }

    public void UploadDownloadConfigure()
    {
        // Started as a coroutine so the caller returns at once while the Steam calls complete over
        // later frames.
        StartCoroutine(DoUploadDownloadConfigure());
    }

    protected IEnumerator DoUploadDownloadConfigure()
    {
        // Each yield on a nested coroutine waits for it to end, so the download only begins after
        // the upload coroutine returns.
        yield return StartCoroutine(UploadScore());
        yield return StartCoroutine(DownloadLeaderboard());
        yield return StartCoroutine(ConfigureLeaderboardEntity());
    }

    protected IEnumerator UploadScore()
    {
        yield return StartCoroutine(DoUploadStats());
    }

    protected IEnumerator DownloadLeaderboard()
    {
        yield return StartCoroutine(DoDownloadLeaderboard());
    }

    protected IEnumerator ConfigureLeaderboardEntity()
    {
        // When offline, the name and icon stay as DoDownloadLeaderboard left them.
        if (!SteamManager.Initialized)
        {
            yield break;
        }

        Manager.PlayerName.text = SteamFriends.GetPersonaName();
        yield return StartCoroutine(DoFetchImage(SteamUser.GetSteamID(), Manager.PlayerIcon));
    }

    IEnumerator DoFindHandle()
    {
        // Unlike the upload and download paths, which give up when offline, this waits for Steam
        // to initialize.
        while(!SteamManager.Initialized)
        {
            yield return null;
        }

        CallResult<LeaderboardFindResult_t> LeaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create();
        // Creates the board if it does not exist yet, sorted descending with numeric display.
        SteamAPICall_t findHandle = SteamUserStats.FindOrCreateLeaderboard(Manager.LeaderBoardApiName, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
        bool ready = false;
        LeaderboardFindResult.Set(findHandle, (LeaderboardFindResult_t callback, bool failure) => {
            // On failure an error is shown, but the handle from the callback is still stored and
            // ready is still set, so callers continue either way.
            if (callback.m_bLeaderboardFound < 1 || failure)
            {
                Debug.LogError("Failed to find leaderboard..");
                string errorText = "Network error!";
                Manager.RefreshingText.color = Manager.ErrorColor;
                Manager.RefreshingText.text = string.Format(LOC.Get("LEADERBOARD/refresh_error"), errorText);
            }

            LeaderboardHandle = callback.m_hSteamLeaderboard;

            ready = true;
        });

        // Polls once per frame until the handler above runs.
        while(!ready)
        {
            yield return null;
        }
    }

    IEnumerator DoUploadStats()
    {
        // Cleared first so anyone reading the flag sees false until Steam confirms the upload.
        Manager.StatsFinishedUploading = false;
        if (!SteamManager.Initialized)
        {
            Manager.StatsFinishedUploading = false;
            yield break;
        }

        yield return StartCoroutine(DoFindHandle());

        bool complete = false;
        // complete only becomes true when Steam reports success and there was no IO failure.
        Uploaded = CallResult<LeaderboardScoreUploaded_t>.Create((LeaderboardScoreUploaded_t result, bool error) =>
        {
            bool bSuccess = result.m_bSuccess > 0;
            if (!bSuccess || error)
            {
                Debug.LogError(string.Format("Error uploading steam leaderboards? {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}", bSuccess, error, result.m_bScoreChanged, result.m_nGlobalRankNew, result.m_nGlobalRankPrevious, result.m_hSteamLeaderboard, result.m_hSteamLeaderboard.m_SteamLeaderboard, result.m_nScore));
            }
            else
            {
                complete = true;
            }
        });

        int currentScore = GameStatusManager.Instance.money;
        // KeepBest keeps the stored score unless the new one ranks better on this descending
        // board. For example, a stored 500 and money of 300 leave 500 in place. No detail ints are
        // attached.
        SteamAPICall_t uploadResult = SteamUserStats.UploadLeaderboardScore(LeaderboardHandle, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, currentScore, null, 0);
        // Binds the handler created above to this specific API call.
        Uploaded.Set(uploadResult);

        while(!complete)
            yield return null;

        Manager.StatsFinishedUploading = true;
        yield return new WaitForSeconds(0.25f);
        yield return null;
    }

    /// <summary>
    /// Builds one row under contentParent for each downloaded entry, waiting for that user's
    /// persona data before reading the name, and highlights the local player's row.
    /// </summary>
    IEnumerator DoDownloadEntries(SteamLeaderboardEntries_t entries, int entryCount, Transform contentParent)
    {
        ulong myId = SteamUser.GetSteamID().m_SteamID;
        for(int i = 0;i < entryCount; i ++)
        {
            // Up to 256 detail ints are requested. The whole array goes to DetailHistory, whatever
            // number were actually filled.
            int historyCount = 256;
            int[] history = new int[historyCount];
            LeaderboardEntry_t entry;
            bool success = SteamUserStats.GetDownloadedLeaderboardEntry(entries, i, out entry, history, historyCount);
            // A failed read skips the entry, so no row is created for it.
            if (!success)
            {
                Debug.LogError("Error fetching leaderboard entry..");
                continue;
            }
            
            ulong steamid = entry.m_steamIDUser.m_SteamID;

            int rank = entry.m_nGlobalRank;
            int score = entry.m_nScore;

            // A true result means persona data must be fetched and a PersonaStateChange will
            // follow. A false result means the name is already available, so the wait loop is
            // skipped.
            bool wait = SteamFriends.RequestUserInformation(entry.m_steamIDUser, false);
            var personaStateChanged = Callback<PersonaStateChange_t>.Create((PersonaStateChange_t callback) => {
                // The callback fires for persona changes of any user, so only the entry's own user
                // ends the wait.
                if (callback.m_ulSteamID != steamid)
                    return;

                wait = false;
            });

            while(wait)
                yield return null;
            string personaname = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);

            GameObject go = Instantiate(Manager.EntryPrefab, contentParent);
            go.SetActive(true);
            // The local transform is reset so the row sits at the parent's origin with unit scale
            // and no rotation.
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
            LeaderboardEntry dqe = go.GetComponent<LeaderboardEntry>();
            dqe.Rank.text = rank.ToString();
            dqe.Username.text = personaname;
            dqe.Score.text = score.ToString();
            dqe.DetailHistory = history;

            // Not awaited, so the avatar loads while the next rows are being built.
            StartCoroutine(DoFetchImage(entry.m_steamIDUser, dqe.ProfileImage));

            // The player can appear in both the global and friends lists; whichever row comes
            // later sets the rank and highest score last.
            if (myId == entry.m_steamIDUser.m_SteamID)
            {
                Manager.PlayerRank.SetText(rank.ToString());

                dqe.Rank.color = Manager.SelfNameColor;
                dqe.Username.color = Manager.SelfNameColor;
                dqe.Score.color = Manager.SelfNameColor;
                Manager.PlayerHighestScoreGroup.gameObject.SetActive(true);
                Manager.PlayerHighestScore.SetText(score.ToString());
            }

            // The manager's Entries count later decides whether the refreshing text is hidden.
            Manager.Entries.Add(go);
        }
    }

    IEnumerator DoDownloadLeaderboard()
    {
        Manager.StatsFinishedDownloading = false;
        // The avatar's parent is flipped vertically online (y = -1), which turns the Steam RGBA
        // data upright: Steam's rows run top to bottom, while Texture2D raw data starts at the
        // bottom row. Offline, y is set back to 1.
        Transform iconParent = Manager.PlayerIcon.transform.parent;

        if (!SteamManager.Initialized)
        {
            Manager.StatsFinishedDownloading = false;
            Manager.RefreshingText.SetText("Error: Steam offline?");
            Manager.RefreshingText.color = Manager.ErrorColor;
            Manager.PlayerName.text = "Starbear";
            Manager.PlayerRank.SetText(string.Empty);
            
            Vector3 offlinescale = iconParent.localScale;
            offlinescale.y = 1f;
            iconParent.localScale = offlinescale;
            yield break;
        }
        else
        {
            Vector3 onlinescale = iconParent.localScale;
            onlinescale.y = -1f;
            Manager.RefreshingText.SetText("(Downloading)");
            Manager.RefreshingText.color = Color.white;
            iconParent.localScale = onlinescale;
        }
        

        bool failed = false;
        Manager.RefreshingText.gameObject.SetActive(true);
        yield return StartCoroutine(DoFindHandle());

        CallResult<LeaderboardScoresDownloaded_t> downloadResult = CallResult<LeaderboardScoresDownloaded_t>.Create();
        
        // Global request for the rank range 0 to 5.
        SteamAPICall_t downloadGlobalHandle = SteamUserStats.DownloadLeaderboardEntries(LeaderboardHandle, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, 5);

        int entrycount = 0;
        SteamLeaderboardEntries_t entries = new SteamLeaderboardEntries_t();
        bool ready = false;
		// The entries handle and count are stored and ready is set even on failure, so the
		// row-building step below always runs.
		downloadResult.Set(downloadGlobalHandle, (callback, failure) => {
			entries = callback.m_hSteamLeaderboardEntries;
			entrycount = callback.m_cEntryCount;
			ready = true;

            if (failure)
            {
                failed = true;
                Debug.LogError("Failed to load steam global leaderboards..");
                string errorText = "Network error!";
                Manager.RefreshingText.color = Manager.ErrorColor;
                Manager.RefreshingText.text = string.Format(LOC.Get("LEADERBOARD/refresh_error"), errorText);
            }
		});

        while(!ready)
        {
            yield return null;
        }

        // Awaited so all global rows exist before the friends request is sent.
        yield return StartCoroutine(DoDownloadEntries(entries, entrycount, Manager.EntryGlobalParent));

        // The same downloadResult object is reused; the global call bound to it has already
        // completed by this point.
        SteamAPICall_t downloadRelativeHandle = SteamUserStats.DownloadLeaderboardEntries(LeaderboardHandle, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, -2, 2);
        int relativeEntryCount = 0;
        SteamLeaderboardEntries_t relativeEntries = new SteamLeaderboardEntries_t();
        bool relativeReady = false;
        downloadResult.Set(downloadRelativeHandle, (callback, failure) => {
			relativeEntries = callback.m_hSteamLeaderboardEntries;
			relativeEntryCount = callback.m_cEntryCount;
			relativeReady = true;

            if (failure)
            {
                failed = true;
                Debug.LogError("Failed to load steam global leaderboards..");
                string errorText = "Network error!";
                Manager.RefreshingText.color = Manager.ErrorColor;
                Manager.RefreshingText.text = string.Format(LOC.Get("LEADERBOARD/refresh_error"), errorText);
            }
		});

        while(!relativeReady)
        {
            yield return null;
        }

        yield return StartCoroutine(DoDownloadEntries(relativeEntries, relativeEntryCount, Manager.EntryRelativeParent));

        Manager.StatsFinishedDownloading = true;

        // The refreshing text is hidden only if neither request failed and at least one row is
        // present in Manager.Entries.
        if (!failed && Manager.Entries.Count > 0)
            Manager.RefreshingText.gameObject.SetActive(false);
        else
        {
            Debug.LogError("No entries found. Call failed? " + failed);
            string errorText = "No entries found / Network error?";
            Manager.RefreshingText.color = Manager.ErrorColor;
            Manager.RefreshingText.text = string.Format(LOC.Get("LEADERBOARD/refresh_error"), errorText);
        }
    }

    /// <summary>
    /// Loads a user's large Steam avatar into the given RawImage and leaves the image unchanged if
    /// the size or pixel read fails.
    /// </summary>
    public IEnumerator DoFetchImage(CSteamID steamid, RawImage image)
    {
        while (!SteamManager.Initialized)
            yield return null;
        
        bool readyToTryAgain = false;
        Callback<AvatarImageLoaded_t> avatarLoaded = Callback<AvatarImageLoaded_t>.Create((callback) => {
            readyToTryAgain = true;
        });

        // A value of -1 means the avatar is still loading. The loop waits for any
        // AvatarImageLoaded callback and then asks again.
        int index = -1;
        while(index == -1)
        {
            index = SteamFriends.GetLargeFriendAvatar(steamid);
            if (index == -1)
            {
                readyToTryAgain = false;
                while(!readyToTryAgain)
                    yield return null;
            }
        }
        uint width = 0, height = 0;
        SteamUtils.GetImageSize(index, out width, out height);
        if (width > 0 && height > 0)
        {
            // Four bytes per pixel: for example, a 184×184 avatar needs 184 × 184 × 4 = 135,424
            // bytes.
            byte[] rgba = new byte[width * height * 4];
            bool result = SteamUtils.GetImageRGBA(index, rgba, (int)(width * height * 4));
            if (result)
            {
                // Uses RGBA32 with no mipmaps, and the final true marks the texture as linear.
                Texture2D texture = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, true);
                texture.LoadRawTextureData(rgba);
                texture.Apply();
                image.texture = texture;
            }
            else
            {
                Debug.LogError("Could not fetch our Steam profile avatar!");
            }
        }
    }
}
