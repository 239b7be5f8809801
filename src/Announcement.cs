/*
 * Holds one announcer clip with its team and cheering style, and adds frame time to a timer on
 * every Update. Play sends the clip through announcementPlayer only when that source is idle and
 * the cooldown has run out; high priority skips both checks but still needs a player.
 */
using UnityEngine;

public class Announcement : MonoBehaviour
{
    public AudioClip soundFile;
    public AudioSource announcementPlayer;
    public bool highPriority;
    public Team team;

    public float cooldown = 30.0f;
    /// <summary>
    /// Starts far above any normal cooldown, so the first call to Play is never held back by it.
    /// </summary>
    private float timeSinceLastplayed = 1000000f;
    public bool CoolDownExpired
    {
        get
        {
            if(timeSinceLastplayed >= cooldown)
            {
                return true;
            }

            return false;
        }
    }

    public enum CheeringType
    {
        NoCheering,
        TeamOnly,
        CrowdGoesNuts,
    }

    public AnnouncementTypes type;
    public CheeringType cheeringType;

	// Update is called once per frame
	void Update () {
        timeSinceLastplayed += Time.deltaTime;
	}

    public void Play()
    {
        if(announcementPlayer == null)
        {
            return;
        }
        
        if(highPriority || (announcementPlayer != null && !announcementPlayer.isPlaying))
        {
            if(highPriority || CoolDownExpired)
            {
                announcementPlayer.PlayOneShot(soundFile);
                timeSinceLastplayed = 0f;
            }
        }
    }

}
