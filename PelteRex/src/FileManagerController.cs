/*
 * Reads saved pieces of session state through one FileManager and copies each non-null result into
 * the shared SelvoroManager.Instance, mostly into its userData. A null load returns false and
 * changes nothing. LoadAllDataFromDevice drives the async loaders in a fixed order and stops at
 * the first false, without undoing pieces already written. The all-data loader replaces userData
 * with the loaded object but carries over the previous token. It also keeps the previous user and
 * local data when they are non-null, so pieces loaded before it survive the swap.
 */
using System.Threading.Tasks;
using System;

/// <summary>
/// Loads saved session pieces from the device into the SelvoroManager singleton; every loader logs and
/// returns false on failure instead of throwing.
/// </summary>
public class FileManagerController
{
    /// <summary>
    /// Created in the constructor. Other code reaches it through
    /// SelvoroManager.Instance.fileManagerController; for example, GamesManager.SaveGameData writes
    /// the user with it.
    /// </summary>
    public FileManager fileManager;
    void Start() { }

    void Update()
    { }

    public FileManagerController()
    {
        fileManager = new FileManager();
    }
    
    [Obsolete("Cold start authenticates with the device GUID. Do not load Token.selvoro as a session.")]
    public async Task < bool > GetTokenFromFile()
    {
        try
        {
            var tempToken = fileManager.LoadTokenFromFile();
            if (tempToken != null)
            {
                // Captured before the await, so a token that some other path places on userData
                // while validation runs is not overwritten by this file copy.
                var tokenBeforeRefresh = SelvoroManager.Instance.userData.token;
                var isNotRequestToRefreshToken = await tempToken.ValidationToken();
                if (isNotRequestToRefreshToken)
                {
                    // Reference check: the file token is stored only if userData.token is still
                    // the same object as before the await. Either way, the user Id below is still
                    // taken from the file token.
                    if (ReferenceEquals(SelvoroManager.Instance.userData.token, tokenBeforeRefresh))
                    {
                        SelvoroManager.Instance.userData.token = tempToken;
                    }
                    // A user object is created when none is loaded yet, so the Id from the token
                    // has somewhere to go.
                    if (SelvoroManager.Instance.userData.user == null)
                    {
                        SelvoroManager.Instance.userData.user = new User();
                    }
                    SelvoroManager.Instance.userData.user.Id = tempToken.UserId;
                    return true;
                }
                else
                {
                    SelvoroLog.Warning($"{DateTime.UtcNow} : Token Not Valid!");
                    return false;
                }
            }
            else
            {
                // No saved token: returns false without logging anything.
                return false;
            }
        }
        catch (Exception ec)
        {
            SelvoroLog.Error(ec);
            return false;
        }
    }
    public bool GetLocalDataFromFile()
    {
        try
        {
            var tempLocalData = fileManager.LoadLocalDataFromFile();
            if (tempLocalData != null)
            {
                SelvoroManager.Instance.userData.localData = tempLocalData;
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ec)
        {
            SelvoroLog.Error(ec);
            return false;
        }
    }
    public bool GetUserFromFile()
    {
        try
        {
            var tempUser = fileManager.LoadUserFromFile();
            if (tempUser != null)
            {
                SelvoroManager.Instance.userData.user = tempUser;
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ec)
        {
            SelvoroLog.Error(ec);
            return false;
        }
    }
    public bool GetAllDataFromFile()
    {
        try
        {
            var tempAllData = fileManager.LoadAllDataFromFile();
            if (tempAllData != null)
            {
                // oldData keeps a reference to the previous userData, so selected parts can be
                // copied onto the loaded object after the swap.
                var oldData = SelvoroManager.Instance.userData;
                SelvoroManager.Instance.userData = tempAllData;
                // The token from the file is dropped: it becomes the previous token, or null when
                // there was no previous userData. User and local data from the file are kept only
                // when the previous ones are null. For example, a user already loaded by
                // GetUserFromFile wins over the copy in the all-data file.
                SelvoroManager.Instance.userData.token = oldData?.token;
                if (oldData?.user != null) SelvoroManager.Instance.userData.user = oldData.user;
                if (oldData?.localData != null) SelvoroManager.Instance.userData.localData = oldData.localData;
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ec)
        {
            SelvoroLog.Error(ec);
            return false;
        }
    }
    public bool GetBotFromFile()
    {
        try
        {
            var tempBot = fileManager.LoadBotFromFile();
            if (tempBot != null)
            {
                // Bots are stored both on userData and on SelvoroManager.BotList; both point at the
                // same loaded list.
                SelvoroManager.Instance.userData.serverBot = tempBot;
                SelvoroManager.Instance.BotList = tempBot;
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ec)
        {
            SelvoroLog.Error(ec);
            return false;
        }
    }
    public bool GetGameFromFile()
    {
        try
        {
            var tempGame = fileManager.LoadGameFromFile();
            if (tempGame != null)
            {
                // Both fields get the same list reference. GamesManager.GetListServerGame returns
                // that cached list, when non-empty, instead of asking the game API.
                SelvoroManager.Instance.gamesManager.ServerGames = tempGame;
                SelvoroManager.Instance.userData.ServerGames = tempGame;
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ec)
        {
            SelvoroLog.Error(ec);
            return false;
        }
    }

    /// <summary>
    /// Async counterpart of GetLocalDataFromFile. The async loaders below it are private and run
    /// only through LoadAllDataFromDevice.
    /// </summary>
    public async Task<bool> GetLocalDataFromFileAsync()
    {
        try
        {
            var tempLocalData = await fileManager.LoadLocalDataFromFileAsync();
            if (tempLocalData == null)
            {
                return false;
            }
            SelvoroManager.Instance.userData.localData = tempLocalData;
            return true;
        }
        catch (Exception ec)
        {
            SelvoroLog.Error(ec);
            return false;
        }
    }

    private async Task<bool> GetUserFromFileAsync()
    {
        try
        {
            var tempUser = await fileManager.LoadUserFromFileAsync();
            if (tempUser == null)
            {
                return false;
            }
            SelvoroManager.Instance.userData.user = tempUser;
            return true;
        }
        catch (Exception ec)
        {
            SelvoroLog.Error(ec);
            return false;
        }
    }

    private async Task<bool> GetAllDataFromFileAsync()
    {
        try
        {
            var tempAllData = await fileManager.LoadAllDataFromFileAsync();
            if (tempAllData == null)
            {
                return false;
            }
            // Read after the await, so the merge uses whatever userData holds when loading
            // finishes. The merge rules match GetAllDataFromFile.
            var oldData = SelvoroManager.Instance.userData;
            SelvoroManager.Instance.userData = tempAllData;
            SelvoroManager.Instance.userData.token = oldData?.token;
            if (oldData?.user != null) SelvoroManager.Instance.userData.user = oldData.user;
            if (oldData?.localData != null) SelvoroManager.Instance.userData.localData = oldData.localData;
            return true;
        }
        catch (Exception ec)
        {
            SelvoroLog.Error(ec);
            return false;
        }
    }

    private async Task<bool> GetBotFromFileAsync()
    {
        try
        {
            var tempBot = await fileManager.LoadBotFromFileAsync();
            if (tempBot == null)
            {
                return false;
            }
            SelvoroManager.Instance.userData.serverBot = tempBot;
            SelvoroManager.Instance.BotList = tempBot;
            return true;
        }
        catch (Exception ec)
        {
            SelvoroLog.Error(ec);
            return false;
        }
    }

    private async Task<bool> GetGameFromFileAsync()
    {
        try
        {
            var tempGame = await fileManager.LoadGameFromFileAsync();
            if (tempGame == null)
            {
                return false;
            }
            SelvoroManager.Instance.gamesManager.ServerGames = tempGame;
            SelvoroManager.Instance.userData.ServerGames = tempGame;
            return true;
        }
        catch (Exception ec)
        {
            SelvoroLog.Error(ec);
            return false;
        }
    }

    /// <summary>
    /// Order matters: local data and user load first so that the all-data merge keeps them. A false
    /// stops the chain and leaves earlier writes in place. For example, if the user loads but the
    /// all-data file is missing, userData.user is already replaced while bots and games are
    /// untouched.
    /// </summary>
    public async Task<bool> LoadAllDataFromDevice()
    {
        if ((await GetLocalDataFromFileAsync()) == false) return false;
        if ((await GetUserFromFileAsync()) == false) return false;
        if ((await GetAllDataFromFileAsync()) == false) return false;
        if ((await GetBotFromFileAsync()) == false) return false;
        if ((await GetGameFromFileAsync()) == false) return false;
        return true;
    }
    
}
