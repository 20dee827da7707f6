/*
 * Wires three buttons to delete local data under Application.persistentDataPath. Two handlers each
 * remove one named file only if it exists and ignore any deletion error. The third handler removes
 * the entire persistent data folder.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class DataConfigEditUi : MonoBehaviour
{
    public Button clearUserDataButton;
    public Button clearUserLoginDataButton;
    public Button clearAllDataButton;


    // Start is called before the first frame update
    void Start()
    {
        clearUserDataButton.onClick.AddListener(ClearUserDataButtonClick);
        clearUserLoginDataButton.onClick.AddListener(clearUserLoginDataButtonClick);
        clearAllDataButton.onClick.AddListener(ClearAllDataButtonClick);
    }

    public void ClearUserDataButtonClick()
    {
        var filePath = Application.persistentDataPath + "/UserData.selvoro";

        if (File.Exists(filePath))
        {
            try
            {
                // Any exception from the delete is swallowed, so a locked or protected file is
                // left in place with no message.
                File.Delete(filePath);

            }
            catch (Exception)
            {
            }
        }
    }

    public void clearUserLoginDataButtonClick()
    {
        var filePath = Application.persistentDataPath + "/Token.selvoro";

        if (File.Exists(filePath))
        {
            try
            {
                File.Delete(filePath);

            }
            catch (Exception)
            {
            }
        }
    }

    public void ClearAllDataButtonClick()
    {
        // Recursive delete of the whole folder, including both files above; this call has no
        // try/catch, so an error here propagates.
        Directory.Delete(Application.persistentDataPath, true);
    }


}
