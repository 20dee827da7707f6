using TMPro;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(CanvasGroup))]
public class Dialoge : MonoBehaviour
{

    public Text txtMessage;

    Animator animator;


    void Awake()
    {
        animator = GetComponent<Animator>();
        // txtMessage must be assigned before Awake, or this throws.
        txtMessage.text = string.Empty;

    }

    /// <summary>
    /// The Animator is fetched here if Awake has not yet run. The object is activated before the
    /// trigger is set, and the controller needs a ShowDialog trigger.
    /// </summary>
    public void ShowDialoge(string message)
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        txtMessage.text = message;
        gameObject.SetActive(true);
        animator.SetTrigger("ShowDialog");
    }
}
