/*
 * Serializable list entry for showing one game, linking its online and offline Game objects with
 * icon, banner, state and priority.
 */
using System.ComponentModel.DataAnnotations;
using System;

[Serializable]
public class GameListForShow
{
    public int Id;
    public string Name;
    public string Icon;
    public string Banner;

    public byte? State;
    public int? Priority;
    public Game gameOnline;
    public Game gameOffline;

}
