/*
 * Handles a request between the two players to raise the stake coefficient. ClickDouve opens the
 * applicant panel showing double the current coefficient, and Send, Accept and Reject forward to
 * the network. DouveRequest and DouveResponse apply a request and its answer, keeping shared state
 * in DouveActivity, Applicant and Answerer. ResetDouve returns to coefficient 1 with "x2" labels.
 * Douve_Activity closes both panels and decides whether the current local player sees the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class backgamon_Douve : MonoBehaviour
{
    [Header("Panels")]
    public GameObject Douve_btn;//Send a request from the button

    public GameObject Panel_Applicant;//Sender of the multiplication request
    public GameObject Panel_Answerer;//Recipient of the multiplication request

    public GameObject Panel_Applicant_btn_0;
    public GameObject Panel_Applicant_btn_1;

    public int Coefficient = 1;//Multiply by 2 instead of + 
    public Text Coefficient_text_Applicant;
    public Text Coefficient_text_Answerer;
    public Text Coefficient_btn_text;

    public bool DouveActivity = false;

    public backgamon_player Applicant;
    public backgamon_player Answerer;

    public void ClickDouve()
    {
        Panel_Applicant.SetActive(true);
        Panel_Applicant_btn_0.SetActive(true);
        Panel_Applicant_btn_1.SetActive(true);
        // The label shows the next coefficient, twice the current one, so coefficient 2 shows
        // "x4".
        int IntText = Coefficient + Coefficient;
        Coefficient_text_Applicant.text = "x" + IntText.ToString();
        Coefficient_text_Answerer.text = "x" + IntText.ToString();
    }//Send a request from the button

    public void SendDouve()
    {
        backgamon_manager.head.network.SendDouve();
    }

    public void CancelDouve()
    {
        Panel_Applicant.SetActive(false);
    }

    public void AcceptDouve()
    {
        backgamon_manager.head.network.AcceptDouve();
    }

    public void RejectDouve()
    {
        backgamon_manager.head.network.RejectDouve();
    }

    public bool DouveRequest(int player_index)
    {
        // Returns false when this player lacks DouveTurn or a request is already pending. Indexes
        // 0 and 1 choose which player asks and which answers.
        if (backgamon_manager.head.players[player_index].DouveTurn && !DouveActivity)
        {
            if (player_index == 0)
            {
                Applicant = backgamon_manager.head.players[0];
                Answerer = backgamon_manager.head.players[1];
            }
            else if (player_index == 1)
            {
                Applicant = backgamon_manager.head.players[1];
                Answerer = backgamon_manager.head.players[0];
            }
            // The right to ask passes to the answerer, so the same player cannot ask twice in a
            // row.
            Applicant.DouveTurn = false;
            Answerer.DouveTurn = true;

            // Only a local answerer gets the answer panel. When the answerer is not local, the
            // applicant's two buttons are hidden instead.
            if (Answerer.present == backgamon_manager.head.MyPresent)
            {
                int IntText = Coefficient + Coefficient;
                Panel_Answerer.SetActive(true);
                Coefficient_text_Applicant.text = "x" + IntText.ToString();
                Coefficient_text_Answerer.text = "x" + IntText.ToString();
            }
            if (Answerer.present != backgamon_manager.head.MyPresent)
            {
                Panel_Applicant_btn_0.SetActive(false);
                Panel_Applicant_btn_1.SetActive(false);
            }
            DouveActivity = true;
            return true;
        }
        return false;
    }

    public bool DouveResponse(bool accept)
    {
        if (DouveActivity)
        {
            // A false answer changes no state here and is simply returned.
            if (accept == true)
            {
                DouveActivity = false;
                // Coefficient is not changed here; the players receive it through SetDouve. The
                // button label shows twice its value, so coefficient 1 gives "x2".
                Applicant.SetDouve(false, Coefficient);
                Answerer.SetDouve(true, Coefficient);
                int IntText = Coefficient + Coefficient;
                Coefficient_btn_text.text = "x" + IntText.ToString();
                Douve_Activity();
            }
        }
        return accept;
    }

    public void ResetDouve()
    {
        Coefficient = 1;
        if (Applicant != null && Answerer != null)
        {
            Applicant.DouveTurn = true;
            Answerer.DouveTurn = true;
            // Both players get SetDouve with 2, matching the "x2" labels below, while Coefficient
            // returns to 1.
            Applicant.SetDouve(false,2);
            Answerer.SetDouve(false, 2);
        }
        DouveActivity = false;
        Panel_Applicant_btn_0.SetActive(true);
        Panel_Applicant_btn_1.SetActive(true);
        Panel_Answerer.SetActive(false);
        Panel_Applicant.SetActive(false);
        Coefficient_text_Applicant.text = "x" + 2.ToString();
        Coefficient_text_Answerer.text = "x" + 2.ToString();
        Coefficient_btn_text.text = "x" + 2.ToString();
    }

    public void Douve_Activity()
    {
        Panel_Answerer.SetActive(false);
        Panel_Applicant.SetActive(false);

        // For example, MaximomRound 7 and a score of 3 give 4, so the button appears when 4 >
        // Coefficient. The player must also be current, hold DouveTurn and be local.
        int MyCurrentLose = backgamon_manager.head.MaximomRound - backgamon_manager.head.players[backgamon_manager.head.turn].Score;//Displays the DOUBLE button if the difference between the defeat amount and my score is larger than the coefficient that DOUBLE ..
        if (backgamon_manager.head.players[backgamon_manager.head.turn].DouveTurn 
            && backgamon_manager.head.players[backgamon_manager.head.turn].present == backgamon_manager.head.MyPresent
            && MyCurrentLose > Coefficient)
        {
            Douve_btn.SetActive(true);
        }
    }
}
