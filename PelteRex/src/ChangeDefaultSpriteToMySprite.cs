/*
 * Edit-mode component that holds inspector-assigned lists of UI images and objects plus one
 * replacement sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ChangeDefaultSpriteToMySprite : MonoBehaviour
{
    public List<Image> sample = new List<Image>();
    public List<Object> candidate2 = new List<Object>();
    public Object[] candidate;
    public Sprite mySprite;

    void OnEnable()
    {

    }
}
