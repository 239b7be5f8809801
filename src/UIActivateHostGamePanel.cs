/*
 * Opens the host panel directly when the message is suppressed or the panel is already active;
 * otherwise it shows the message first.
 */
using UnityEngine;

public class UIActivateHostGamePanel : MonoBehaviour {
    public GameObject hostGameMessage;
    public GameObject hostGamePanel;


    void OnClick()
    {
        if (GameController.Instance.DontShowHostMessage || hostGamePanel.activeInHierarchy)
            hostGamePanel.SetActive(true);
        else
            hostGameMessage.SetActive(true);
    }


}
