/*
 * Holds a dice manager reference and four serialized lists of lines and dice; no method here reads
 * or fills them.
 */
using System.Collections.Generic;
using UnityEngine;

public class backgamon_FeutureLineActivity : MonoBehaviour
{
    public backgamon_dicemanager dicemanager;
    public List<backgamon_line> LinesCopy = new List<backgamon_line>();
    public List<backgamon_line> activeline = new List<backgamon_line>();
    public List<backgamon_line> blockedline = new List<backgamon_line>();
    public List<backgamon_dice> dices = new List<backgamon_dice>();
}
