/*
 * Defines an empty MonoBehaviour named Object, and a serializable Response record holding an id,
 * three texts, an optional time and a User.
 */
using System;
using UnityEngine;


public class Object : MonoBehaviour
{
    private void Start()
    {

    }


    private void Update()
    {
    }
}

[System.Serializable]
public class Response
{
    public int id;
    public string title;
    public string description;
    public string help;
    public DateTime? dateTime;
    public User user;
}
