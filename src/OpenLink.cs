/*
 * Opens the address held in URL through the platform when Open_Link is called.
 */
using UnityEngine;

public class OpenLink : MonoBehaviour {

    public string URL = "www.studio.example\\swap";

 public void Open_Link() {
   Application.OpenURL (URL);
 }
}
