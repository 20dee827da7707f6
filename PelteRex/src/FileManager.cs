/*
 * Every typed save and load goes through the four private generic helpers. They join a fixed file
 * name to Application.persistentDataPath and pass the text through Serializer, so each public
 * method only pairs one type with one file. The sync and async variants of a piece read and write
 * the same file, so either can load what the other saved. The byte and image methods instead take
 * whatever full path the caller gives.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the session pieces as JSON files under Application.persistentDataPath and caches downloaded
/// image bytes there. Loaders return null when their file is absent.
/// </summary>
public class FileManager
{
    /// <summary>
    /// There is one file per piece, and every save overwrites the whole file. The Bot and Game
    /// files therefore always hold the complete list last saved, never an appended one.
    /// </summary>
    const string TokenFile = "Token.selvoro", AllDataFile = "UserData.selvoro", UserFile = "User.selvoro",
        LocalDataFile = "LocalData.selvoro", BotFile = "Bot.selvoro", GameFile = "Game.selvoro";

    static string PathOf(string file) => Path.Combine(Application.persistentDataPath, file);

    /// <summary>
    /// The existence check makes a first run or a cleared data folder yield null instead of an
    /// exception, so callers must read null as nothing saved yet.
    /// </summary>
    static T Load<T>(string file) where T : class
        => File.Exists(PathOf(file)) ? Serializer.Deserialize<T>(File.ReadAllText(PathOf(file))) : null;

    static async Task<T> LoadAsync<T>(string file) where T : class
        => File.Exists(PathOf(file)) ? Serializer.Deserialize<T>(await File.ReadAllTextAsync(PathOf(file))) : null;

    static void Save<T>(string file, T data)
    {
        // Creating the folder does nothing when it already exists, and it covers a first write
        // made before the folder was ever created.
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(PathOf(file), Serializer.Serialize(data));
    }

    /// <summary>
    /// Serialization runs synchronously before the write task is returned, so changes made to data
    /// afterwards do not reach the file.
    /// </summary>
    static Task SaveAsync<T>(string file, T data)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        return File.WriteAllTextAsync(PathOf(file), Serializer.Serialize(data));
    }

    public Token LoadTokenFromFile() => Load<Token>(TokenFile);
    public LocalData LoadLocalDataFromFile() => Load<LocalData>(LocalDataFile);
    public Task<LocalData> LoadLocalDataFromFileAsync() => LoadAsync<LocalData>(LocalDataFile);
    public User LoadUserFromFile() => Load<User>(UserFile);
    public Task<User> LoadUserFromFileAsync() => LoadAsync<User>(UserFile);
    public UserData LoadAllDataFromFile() => Load<UserData>(AllDataFile);
    public Task<UserData> LoadAllDataFromFileAsync() => LoadAsync<UserData>(AllDataFile);
    public List<Bot> LoadBotFromFile() => Load<List<Bot>>(BotFile);
    public Task<List<Bot>> LoadBotFromFileAsync() => LoadAsync<List<Bot>>(BotFile);
    public List<Game> LoadGameFromFile() => Load<List<Game>>(GameFile);
    public Task<List<Game>> LoadGameFromFileAsync() => LoadAsync<List<Game>>(GameFile);

    public void SaveSecureKey(Token token) => Save(TokenFile, token);
    public void SaveUserOnFile(User user) => Save(UserFile, user);
    public Task SaveUserOnFileAsync(User user) => SaveAsync(UserFile, user);
    public void SaveLocalDataOnFile(LocalData localData) => Save(LocalDataFile, localData);
    public Task SaveLocalDataOnFileAsync(LocalData localData) => SaveAsync(LocalDataFile, localData);
    public Task SaveAllDataOnFileAsync(UserData userData) => SaveAsync(AllDataFile, userData);
    public Task SaveBotOnFileAsync(List<Bot> bots) => SaveAsync(BotFile, bots);
    public Task SaveGameOnFileAsync(List<Game> games) => SaveAsync(GameFile, games);

    public bool CheckForExistFile(string path) => File.Exists(path);

    /// <summary>
    /// The parent folder of the given path is made first, so a cache path in a new subfolder still
    /// writes; an existing file is overwritten.
    /// </summary>
    public void SaveByte(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
    }

    /// <summary>
    /// Reads the whole file and replaces the RawImage's texture. A missing file throws, which
    /// CheckForExistFile can rule out beforehand.
    /// </summary>
    public void GetRawImageFromFile(RawImage rawImage, string path)
        => rawImage.texture = Utility.ByteToTexture(File.ReadAllBytes(path));

    /// <summary>
    /// width and height size the texture before the image is decoded into it, which resizes it.
    /// </summary>
    public Sprite GetSpriteFromFile(string path, int width = 2, int height = 2)
    {
        var texture = new Texture2D(width, height);
        texture.LoadImage(File.ReadAllBytes(path));
        // The rect comes from the texture after decoding, so a 512x256 image gives a 512x256
        // sprite whatever width and height were passed; the pivot is the centre.
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
