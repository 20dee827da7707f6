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
    /// text and the trigger are set, so that a first activation's Awake does not clear the message,
    /// and the controller needs a ShowDialog trigger.
    /// </summary>
    public void ShowDialoge(string message)
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        gameObject.SetActive(true);
        txtMessage.text = message;
        animator.SetTrigger("ShowDialog");
    }
}
