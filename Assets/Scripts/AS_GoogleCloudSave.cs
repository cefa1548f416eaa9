/*
 * Keeps a player's UID, code and password as comma-separated text in a Google Play Games saved
 * game. SaveState and LoadState each start sign-in. On success, saving opens the named snapshot
 * and commits the bytes. Loading first lists the snapshots, opens the file only if it exists, and
 * reads it. mSaving, set before the asynchronous callbacks, tells the shared SavedGameOpened and
 * OnStateConflict which direction is in progress. Loaded values land in UID, code and password
 * before loadCallback runs; failures go to loadFailedCallback or to a message dialog.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

public class AS_GoogleCloudSave
{
    #region Private Fields

    // Singleton
    private static AS_GoogleCloudSave sInstance = new AS_GoogleCloudSave();

    private const string filename = "ASSave0";
    private const int saveSlot = 0;
    private Action loadCallback;
    private Action loadFailedCallback;

    public int UID;
    public int code;
    public int password;

    bool mAuthenticating = false;
    /// <summary>
    /// Set true when sign-in succeeds in SaveState and false when it succeeds in LoadState. It
    /// makes SavedGameOpened either write or read, and makes OnStateConflict keep either the local
    /// or the server copy.
    /// </summary>
    bool mSaving = false;

    /// <summary>
    /// Filled by SaveState before sign-in starts; SavedGameOpened commits these bytes.
    /// </summary>
    byte[] mySaveState = new byte[1];

    #endregion

    #region Properties

    public bool Authenticated
    {
        get { return PlayGamesPlatform.Instance.localUser.authenticated; }
    }

    public bool Authenticating
    {
        get { return mAuthenticating; }
    }

    public static AS_GoogleCloudSave Instance
    {
        get
        {
            return sInstance;
        }
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// Save state on Google Cloud
    /// </summary>
    public void SaveState(int _code, int _password)
    {
        // Goes on only when the user is not yet signed in. For a user who is already
        // authenticated, it just hides the connecting message and saves nothing.
        if (Authenticated)
        {
            AS_Log.Log("Still authenticated, fail out.");
            AS_ConnectingMsgClass.hide();
            return;
        }

        UID = AS_GlobalData.Instance.playerData.UID;
        code = _code;
        password = _password;
        // The payload is "UID,code,password" in decimal, e.g. "1234,56,789", encoded with
        // Encoding.Default. ProcessInheritanceCode splits the same format back apart.
        string saveBuffer = AS_GlobalData.Instance.playerData.UID.ToString () + "," + _code.ToString () + "," + _password.ToString();
        mySaveState = System.Text.Encoding.Default.GetBytes (saveBuffer);

        PlayGamesPlatform.Instance.localUser.Authenticate((bool success) =>
        {
            AS_ConnectingMsgClass.hide();
            if (success)
            {
                mSaving = true;
                // SavedGameOpened finishes this path. Because mSaving is true it commits
                // mySaveState, and conflicting copies resolve to the one with the longest
                // playtime.
                PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
					filename,
					DataSource.ReadCacheOrNetwork,
					ConflictResolutionStrategy.UseLongestPlaytime,
					SavedGameOpened);
            }
            else
            {
                AS_Log.Error("### Failed to sign in Social Platform");
                AS_MessageDialogClass.Show(ST.s(1302002), new Vector3(0, 0, -615), null, null, true);
            }
        });
        // Runs once the Authenticate call returns, in addition to the hide inside the callback.
        AS_ConnectingMsgClass.hide();
    }

    /// <summary>
    /// Actions to do when open a saved game
    /// </summary>
    public void SavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        // One handler serves both directions. A failed open while saving is routed through
        // SavedGameWritten so the failure dialog appears; while loading it goes to
        // loadFailedCallback.
        if (status == SavedGameRequestStatus.Success)
        {
            if (mSaving)
            {
                // handle reading or writing of saved game.
                
                Debug.Log("Saving to " + game);

                SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
                // In updates, you can change the saved game's name, description, or cover image.
                // You can only make one change per update.
                builder = builder.WithUpdatedDescription("Saved Game at " + DateTime.Now);
                SavedGameMetadataUpdate updatedMetadata = builder.Build();
                PlayGamesPlatform.Instance.SavedGame.CommitUpdate(
					game,
					updatedMetadata,
					mySaveState,
														  SavedGameWritten);
            }
            else
            {
                PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, SavedGameLoaded);
            }
        }
        else
        {
            Debug.LogWarning("Error opening game: " + status);
            if (mSaving)
                SavedGameWritten(status, game);
            else if (loadFailedCallback != null)
                loadFailedCallback();
        }
    }

    /// <summary>
    /// Actions to do after save a file
    /// </summary>
    public void SavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        // On success the dialog adds the Play Games display name and the player's UID; any other
        // status shows the failure text.
        AS_ConnectingMsgClass.hide();

        if (status == SavedGameRequestStatus.Success)
        {
            AS_Log.Log("### Saved");
            if (AS_MainInfoClass.instance == null)
                AS_MessageDialogClass.Show(ST.s(1302001) + "\n" + string.Format(ST.s(1302004),PlayGamesPlatform.Instance.GetUserDisplayName(),AS_GlobalData.Instance.playerData.UID), new Vector3(0, 0, -615), null, null, true);
            else
                AS_MessageDialogClass.Show(ST.s(1302001) + "\n" + string.Format(ST.s(1302004), PlayGamesPlatform.Instance.GetUserDisplayName(), AS_GlobalData.Instance.playerData.UID), new Vector3(0, 0, -615), null, null, true);
        }
        else
        {
            AS_Log.Error("### Failed to save");
            if (AS_MainInfoClass.instance == null)
                AS_MessageDialogClass.Show(ST.s(1302002), new Vector3(0, 0, -615), null, null, true);
            else
                AS_MessageDialogClass.Show(ST.s(1302002), new Vector3(0, 0, -615), null, null, true);
        }
    }

    /// <summary>
    /// Takes care of resolving conflicts when what we are saving doesn't match local or cloud copies
    /// </summary>
    public byte[] OnStateConflict(int slot, byte[] local, byte[] server)
    {
        AS_Log.Log("### Conflicted cloud save, L:" + local.Length + "S:" + server.Length);

        // For commit action
        if (mSaving)
            return local;

        // Loading won't load local copy, as we always wants to load from cloud
        return server;
    }

    /// <summary>
    /// Load state on Google Cloud
    /// </summary>
    public void LoadState(Action _loadCallback, Action _loadFailedCallback)
    {
        AS_Log.Log("###: LoadState");

        // Same sign-in guard as SaveState: an already authenticated user returns here with nothing
        // loaded.
        if (Authenticated)
        {
            AS_Log.Log("Still authenticated, fail out.");
            AS_ConnectingMsgClass.hide();
            return;
        }

        loadCallback = _loadCallback;
        loadFailedCallback = _loadFailedCallback;

        // Zeroes UID, code and password, so a failed load leaves them at zero rather than at
        // earlier values.
        ResetSave();

        AS_Log.Log("###: authenticated Start");
        PlayGamesPlatform.Instance.localUser.Authenticate((bool success) =>
        {
            if (success)
            {
                AS_Log.Log("###: authenticated OK 2");
                mSaving = false;

                // Listing first means only an existing file with the expected name is ever opened
                // on the load path.
                PlayGamesPlatform.Instance.SavedGame.FetchAllSavedGames(
					DataSource.ReadCacheOrNetwork,
					AllSavedGamesList);
            }
            else
            {
                AS_ConnectingMsgClass.hide();
                AS_MessageDialogClass.Show(ST.s(1302003), new Vector3(0, 0, -615), null, null, true);
                AS_Log.Error("Failed to sign in Social Platform");
            }
        });
    }

    /// <summary>
    /// Get a list of saved game on cloud
    /// </summary>
    public void AllSavedGamesList(
        SavedGameRequestStatus status, List<ISavedGameMetadata> saveList)
    {
        AS_Log.Warning("###: AllSavedGamesList");
        // A failed listing leaves found false, so it is reported the same way as a missing file.
        bool found = false;
        if (status == SavedGameRequestStatus.Success)
        {
            foreach (ISavedGameMetadata game in saveList)
            {
                Debug.LogWarning("File: " + game.Filename);
                if (game.Filename == filename)
                {
                    found = true;
                    break;
                }
            }
        }
        else
            Debug.LogWarning("Error AllSavedGamesList: " + status);

        if (found)
        {
            Debug.Log("Load from new Google Saved Game");
            PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
					filename,
					DataSource.ReadCacheOrNetwork,
					ConflictResolutionStrategy.UseLongestPlaytime,
					SavedGameOpened);
        }
        else
        {
            AS_Log.Error("### Failed loading from cloud. WTF?");
            if (loadFailedCallback != null)
                loadFailedCallback();
        }
    }

    /// <summary>
    /// Actions to do after load the saved game
    /// </summary>
    public void SavedGameLoaded(SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            Debug.Log("SaveGameLoaded, success=" + status);
            ProcessInheritanceCode(data);
        }
        else
        {
            Debug.LogWarning("Error reading game: " + status);
            AS_Log.Error("### Failed loading from cloud. WTF?");
            if (loadFailedCallback != null)
                loadFailedCallback();
        }
    }

    /// <summary>
    /// Callback upon loading from the space
    /// </summary>
    public void OnStateLoaded(bool success, int slot, byte[] data)
    {
        AS_Log.Log("### Cloud load callback, success: " + success);
    }

    /// <summary>
    /// Needs at least three comma-separated fields and ignores any extra ones. Each field must be a
    /// decimal integer: input such as "12,ab,3" makes Convert.ToInt32 throw before either callback
    /// runs.
    /// </summary>
    void ProcessInheritanceCode(byte[] data)
    {
        AS_Log.Log("### Returned data: " + data.Length + " bytes");

        string content = System.Text.Encoding.Default.GetString(data);
        string[] strList = content.Split(new char[] { ',' });
        if (strList.Length >= 3)
        {
            UID = System.Convert.ToInt32(strList[0]);
            code = System.Convert.ToInt32(strList[1]);
            password = System.Convert.ToInt32(strList[2]);

            AS_Log.Error("### Data from cloud: [" + UID + "]");

            if (loadCallback != null)
                loadCallback();
        }
        else
        {
            AS_Log.Error("### Data from cloud error");
            if (loadFailedCallback != null)
                loadFailedCallback();
        }
    }

    public void SignOut()
    {
        PlayGamesPlatform.Instance.SignOut();
    }

    #endregion

    #region Private Methods
    void ResetSave()
    {
        UID = 0;
        code = 0;
        password = 0;
    }
    #endregion
}
