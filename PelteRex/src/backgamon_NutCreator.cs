/*
 * Builds and places the game's nuts. CreateNuts instantiates pieces from three parallel lists
 * (line index, count and mode) and parks them at the colour's start position. It also registers
 * each piece with its line, its owning player and the manager. StartFor then animates the pieces
 * onto their lines and starts the first turn. SetNuts instead reuses the manager's existing
 * pieces, dealing them onto lines from a pending copy and tweening each line.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using UnityEngine;

public class backgamon_NutCreator : MonoBehaviour
{
    private List<backgamon_line> Lines = new List<backgamon_line>();
    public List<backgamon_nut> nuts = new List<backgamon_nut>();//All nuts in the game

    public GameObject Nut;
    public UnityEngine.Sprite[] Nut_Icon = new Sprite[2];
    public List<int> Nuts_Line_Data = new List<int>()
    {
        23,
        18,
        16,
        12,
        11,
        7,
        5,
        0
    };//In this list, index 0 contains the number of nuts on the N-number line: 0,1,2,3,4 ... where 0 = 24 = 23 in the lines field.

    public List<int> Nut_Line_Value_Data = new List<int>()
    {
        2,
        5,
        3,
        5,
        5,
        3,
        5,
        2
    };

    public List<int> Nuts_Mode_Data = new List<int>()
    {
        1,
        0,
        0,
        1,
        0,
        1,
        1,
        0
    };
    public RectTransform witeStartPos, blackStartPos;

    public void CreateNuts(List<int> Nuts_Line, List<int> Nut_Line_Value, List<int> Nuts_Mode)
    {
        Lines = backgamon_manager.head.lines;
        for (int i = 0; i < Nuts_Line.Count; i++)
        {
            // Lines are matched by their index field, not by list position; an index with no
            // matching line gives a null line.
            backgamon_line line = Lines.Find(x => x.index == Nuts_Line[i]);

            //Create Nuts For Two Mode --> white and black
            CreateNut_At_Line(line, Nut_Line_Value[i], Nuts_Mode[i]);//Set Nuts
        }
    }

    public void StartNutsMovToitsParents()
    {
        StartCoroutine(StartFor());
    }

    public IEnumerator StartFor()
    {
        // panel_Block stays active until every piece has reached its line.
        backgamon_manager.head.panel_Block.SetActive(true);

        List<backgamon_line> balckLines = Lines.Where(l => l.nuts.Count > 0 && (l.nuts[0].Mode == backgamon_manager.Nutmode.black)).ToList();
        List<backgamon_line> witeLines = Lines.Where(l => l.nuts.Count > 0 && (l.nuts[0].Mode == backgamon_manager.Nutmode.white)).ToList();
        // Black lines run from high index to low and white lines from low to high. Each pair at
        // position i animates together: the black coroutine runs freely while the white one is
        // awaited. With the defaults the pairs are (23,0), (12,11), (7,16) and (5,18). witeLines
        // needs at least as many entries as balckLines.
        balckLines = balckLines.OrderByDescending(l => l.index).ToList();    
        witeLines = witeLines.OrderBy(l => l.index).ToList();

        for (int i = 0; i < balckLines.Count; i++)
        {
            StartCoroutine(Set_Nuts_At_Line_InStart(balckLines[i]));
            yield return StartCoroutine(Set_Nuts_At_Line_InStart(witeLines[i]));
        }

        backgamon_manager.head.panel_Block.SetActive(false);
        // The turn is reapplied and the bot check runs only after every piece is placed.
        backgamon_manager.head.SetTurn(backgamon_manager.head.turn);

        backgamon_manager.head.PlayBot(); // Check For Bot 
        yield return null;
    }

    public IEnumerator Set_Nuts_At_Line_InStart(backgamon_line line)
    {
        for (int i = 0; i < line.nuts.Count; i++)
        {
            backgamon_nut nut = line.nuts[i];
            // Nut i goes to the line's i-th slot, so the line needs at least as many Nuts_Place
            // entries as nuts.
            Transform target = line.Nuts_Place[i];

            nut.trans.SetParent(target);

            // The completion callback skips destroyed pieces, resets position and scale, and
            // updates the line's mode. It skips spacing on Win lines.
            nut.trans.DOLocalMove(Vector3.zero, 0.2f).SetEase(Ease.OutSine).OnComplete(() =>
            {
                if (nut == null || nut.trans == null)
                    return;

                nut.trans.localPosition = Vector3.zero;
                nut.trans.localScale = Vector3.one;
                line.Set_Mode();
                if (line.state != backgamon_manager.NutState.Win)
                    line.SetNutPositionsSpace();
            });

            backgamon_manager.head.PlaySound(backgamon_manager.head.movenut_sound, 0.1f);
            // The 0.1 s gap is shorter than the 0.2 s tween, so consecutive moves overlap.
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void CreateNut_At_Line(backgamon_line line, int Nut_value, int Mode)
    {
        for (int i = 0; i < Nut_value; i++)
        {
            // Each piece's Index is its position in head.nuts, and that number is appended to its
            // object name.
            backgamon_nut nut = Instantiate(Nut).GetComponent<backgamon_nut>();//Create New Nut
            nut.Mode = (backgamon_manager.Nutmode)Mode;
            nut.Icon.sprite = Nut_Icon[Mode];

            line.nuts.Add(nut);//Add Nut To Any Lines
            nut.MyLine = line; ;

            nut.MyPlayer = backgamon_manager.head.players[Mode];
            nut.MyPlayer.nuts.Add(nut);

            backgamon_manager.head.nuts.Add(nut);//Add Nut To Nut List
            nut.Index = backgamon_manager.head.nuts.Count - 1;
            nut.gameObject.name += nut.Index.ToString();

            nut.SetScpaceValue();//Set Nut Value For Space Creation

            nut.trans.localScale = new Vector3(1, 1, 1);//Set Local Scale
            // Mode 0 parks at witeStartPos and any other mode at blackStartPos until StartFor
            // moves the pieces.
            if (Mode == 0)
                nut.trans.SetParent(witeStartPos);
            else
                nut.trans.SetParent(blackStartPos);

            nut.transform.localPosition = Vector3.zero;//Set nut Position
        }
    }

    public void SetNuts(List<int> Nuts_Line, List<int> Nut_Line_Value, List<int> Nuts_Mode)
    {
        // The pending pool is a copy of the manager's pieces, dealt from the front in manager
        // order.
        nuts.Clear();
        nuts.AddRange(backgamon_manager.head.nuts);

        Lines = backgamon_manager.head.lines;
        for (int i = 0; i < Nuts_Line.Count; i++)
        {
            backgamon_line line = Lines.Find(x => x.index == Nuts_Line[i]);

            //Create Nuts For Two Mode --> white and black
            SetNuts_At_Line(line, Nut_Line_Value[i], Nuts_Mode[i]);//Set Nuts
            // Each line's tween starts as soon as that line is filled, without waiting for earlier
            // lines.
            StartCoroutine(line.Set_Nuts_At_Line_WithDoTween());
        }
    }//First From Set Nuts With Outher Data

    public void SetNuts_At_Line(backgamon_line line, int Nut_value, int Mode)//Set Nut In Game For Activity
    {
        for (int i = 0; i < Nut_value; i++)
        {
            // First() throws when the pool is empty, so the counts in the data must not exceed the
            // manager's pieces. Unlike CreateNut_At_Line, this does not reassign MyPlayer or
            // reparent the piece.
            backgamon_nut nut = nuts.First();//Set Nuts
            nut.Mode = (backgamon_manager.Nutmode)Mode;//Set Mode To Nut
            nut.Icon.sprite = Nut_Icon[Mode];//Icon For Nut
            line.nuts.Add(nut);

            nut.MyLine = line;//Set My Parent Line

            nut.SetScpaceValue();
            nut.trans.localScale = new Vector3(1, 1, 1);//Set Local Scale

            nuts.Remove(nut);//Remove Nut From Panding
        }
    }
}
