/*
 * Drives music, sound-effect volumes, crowd cheering and announcer clips. Start loops menu music
 * and groups every Announcement it finds by type; PlayAnnouncement later picks one of them at
 * random, starts any cheering it asks for, and plays it. SwapMusicTracks switches between the menu
 * clip and a shuffled game playlist, which Update advances once a track has ended musicTrackLoops
 * times. UpdateVolume copies GameController volumes onto the registered sources, so a source added
 * later keeps its own volume until the next call.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioController : MonoBehaviourSingleton<AudioController>
{
    public UIPlaySound[] menuSoundPlayers;

    public AudioClip menuMusic;
    public AudioClip[] gameMusic;

    /// <summary>
    /// Game tracks not yet played in this round; NextTrack removes each one it plays and refills
    /// the list from gameMusic when it is empty.
    /// </summary>
    private List<AudioClip> toPlay = new List<AudioClip>();
    /// <summary>
    /// Counts how often the current game track has ended; NextTrack sets it back to zero.
    /// </summary>
    private int loopCount;
    public int musicTrackLoops = 3;

    private List<AudioSource> sfxSources = new List<AudioSource>();
    private List<UIPlaySound> menuSFXSources = new List<UIPlaySound>();
    /// <summary>
    /// Filled once in Start, so Announcement objects created after Start are never found by
    /// PlayAnnouncement.
    /// </summary>
    private Dictionary<AnnouncementTypes, List<Announcement>> announcmentMap = new Dictionary
        <AnnouncementTypes, List<Announcement>>();

    public AudioSource Announcer;

    public CheeringEffect blueTeamCheeringSource;
    public CheeringEffect redTeamCheeringSource;
    public GameObject[] ambientCheeringEffects;

	// Use this for initialization
	void Start () 
    {
        UpdateVolume();

        // audio is this object's own AudioSource, which carries all menu and game music.
        audio.clip = menuMusic;
        audio.loop = true;
        audio.Play();

        ResetGameMusicPlaylist();

        Announcement[] announcements = FindObjectsOfType<Announcement>();

        foreach(Announcement announcement in announcements)
        {
            if (announcmentMap.ContainsKey(announcement.type))
            {
                announcmentMap[announcement.type].Add(announcement);
            }
            else
            {
                List<Announcement> announcementList = new List<Announcement>();
                
                announcementList.Add(announcement);

                announcmentMap.Add(announcement.type, announcementList);
            }
        }

        if(Announcer)
        {
            Announcer.loop = false;
        }
	}

    /// <summary>
    /// Update only counts loops and changes tracks while this is false.
    /// </summary>
    private bool inMenu = true;

    void Update()
    {
        // Game tracks do not loop, so a stopped source means the track ended. With musicTrackLoops
        // at 3, the track replays on counts 1 and 2, and on count 3 NextTrack picks another.
        if (!inMenu && !audio.isPlaying)
        {
            loopCount++;
            if (loopCount >= musicTrackLoops)
            {
                NextTrack();
            }
            else
            {
                audio.Play();
            }
        }

    }


    public void UpdateVolume()
    {
        // Null entries in the menu list are skipped, since Unity reports destroyed components as
        // null.
        audio.volume = GameController.Instance.MusicVolume;

        foreach (AudioSource auSrc in sfxSources)
        {
            auSrc.volume = GameController.Instance.SFXVolume;
        }

        foreach (UIPlaySound src in menuSFXSources)
        {
            if (src != null)
            {
                src.volume = GameController.Instance.SFXVolume;
            }
        }

        if(Announcer)
        {
            Announcer.volume = GameController.Instance.AnnouncementVolume;
        }

    }

    public void SwapMusicTracks()
    {
        if (menuMusic != null && gameMusic != null)
        {
            if (inMenu)
            {
                // Refilled before the first pick, so each switch into the game starts with every
                // track available.
                ResetGameMusicPlaylist();
                audio.Stop();
                // Looping is turned off so Update can see each track end and count it.
                audio.loop = false;
                NextTrack();
                inMenu = false;

                TurnOnAmbientCheering(true);
            }
            else
            {
                audio.Stop();
                audio.loop = true;
                audio.clip = menuMusic;
                audio.Play();
                inMenu = true;

                TurnOnAmbientCheering(false);
            }
        }
    }

    private void TurnOnAmbientCheering(bool isOn)
    {
        foreach (GameObject go in ambientCheeringEffects)
        {
            go.SetActive(isOn);
        }
    }

    /// <summary>
    /// Null is ignored; a source added twice is stored twice, and each Remove drops only one copy.
    /// </summary>
    public void AddSFXSource(AudioSource audioSource)
    {
        if (audioSource != null)
        {
            sfxSources.Add(audioSource);
        }
    }

    public void RemoveSFXSource(AudioSource audioSource)
    {
        if (audioSource != null)
        {
            sfxSources.Remove(audioSource);
        }
    }
    public void AddMenuSFXSource(UIPlaySound audioSource)
    {
        if (audioSource != null)
        {
            menuSFXSources.Add(audioSource);
        }
    }

    public void RemoveMenuSFXSource(UIPlaySound audioSource)
    {
        if (audioSource != null)
        {
            menuSFXSources.Remove(audioSource);
        }
    }

    public void PlayAnnouncement(AnnouncementTypes type, Team team)
    {
        Announcement announcement = LookUpAnnouncement(type, team);

        if(announcement == null)
        {
            return;
        }

        // CrowdGoesNuts cheers for both teams through the NoTeam case of PlayCheering, and
        // TeamOnly for the announcement's own team. Cheering starts even if Play then holds the
        // clip back because of cooldown or a busy player.
        if(announcement.cheeringType == Announcement.CheeringType.CrowdGoesNuts)
        {
            PlayCheering(Team.NoTeam);
        }
        else if(announcement.cheeringType == Announcement.CheeringType.TeamOnly)
        {
            PlayCheering(announcement.team);
        }

        announcement.Play();
    }

    private Announcement LookUpAnnouncement(AnnouncementTypes type, Team team)
    {
        List<Announcement> possibilities = new List<Announcement>();
        //For the simple announcements, we pass in the type only, team should be NoTeam
        if (team != Team.NoTeam)
        {
            // With a team given, only announcements tagged with that exact team qualify.
            if (announcmentMap.ContainsKey(type))
            {
                foreach (Announcement ann in announcmentMap[type])
                {
                    if (ann.team == team)
                    {
                        possibilities.Add(ann);
                    }
                }
            }
        }
        else
        {
            // With NoTeam, every announcement of the type qualifies, whatever its team.
            if (announcmentMap.ContainsKey(type))
            {
                possibilities.AddRange(announcmentMap[type]);
            }
        }

        if(possibilities.Count <= 0)
        {
            Debug.LogWarning("Found no announcment of type: " + type + ", for team: " + team);
            return null;
        }

        // The integer Range excludes its maximum, so with 3 candidates rand is 0, 1 or 2.
        int rand = Random.Range(0, possibilities.Count);

        return possibilities[rand];
    }


    private void ResetGameMusicPlaylist()
    {
        toPlay.Clear();

        toPlay.AddRange(gameMusic);

    }
    private void NextTrack()
    {
        // The new track gets the full musicTrackLoops plays.
        loopCount = 0;

        // Refilling only once every track has been played means no track repeats within a round.
        if(toPlay.Count == 0)
        {
            ResetGameMusicPlaylist();
        }

        if(toPlay.Count > 0)
        {
            //Pick next song
            int track = Random.Range(0, toPlay.Count);

            //quick check to make sure we dont play the same one
            if(toPlay.Count > 1 && audio.clip == toPlay[track])
            {
                //if it is, offset from it
                if(track <= 0)
                {
                    // Count is above 1 here, so index 1 exists; otherwise the pick steps down,
                    // e.g. a repeat at index 2 of 4 becomes index 1.
                    track++;
                }
                else
                {
                    track--;
                }
            }

            audio.clip = toPlay[track];
            audio.Play();
            // Removed only after it is assigned, so the clip still on the source is what the
            // repeat check compares against next time.
            toPlay.RemoveAt(track);
        }
    }
    
    public void PlayCheering(Team team)
    {
        // Both sources must be set, even for a one-team cheer.
        if(blueTeamCheeringSource == null || redTeamCheeringSource == null)
        {
            Debug.LogError("Sound Controller is missing a team cheering source.");
            return;
        }

        switch(team)
        {
            case Team.Blue:
                blueTeamCheeringSource.PlayCheering();
                break;
            case Team.Red:
                redTeamCheeringSource.PlayCheering();
                break;
            // NoTeam and any other value cheer for both sides.
            default:
                blueTeamCheeringSource.PlayCheering();
                redTeamCheeringSource.PlayCheering();
                break;
        }
    }


    [CysatorCommand("Cheer", HelpText = "Plays cheering, pass in team as red or blue to play for that team only.")]
    public static void DebugPlayCheering(string[] Params)
    {
		// The team name is read from index 1; any value other than red or blue plays nothing,
		// while a shorter or null array cheers for both teams.
		if(Params != null && Params.Length > 1)
		{
            string param = Params[1].ToLower();
            if (param == "red")
            {
                MonoBehaviourSingleton<AudioController>.Instance.PlayCheering(Team.Red);
            }
            else if (param == "blue")
            {
                MonoBehaviourSingleton<AudioController>.Instance.PlayCheering(Team.Blue);
            }
		}
        else
        {
            MonoBehaviourSingleton<AudioController>.Instance.PlayCheering(Team.Blue);
            MonoBehaviourSingleton<AudioController>.Instance.PlayCheering(Team.Red);
        }
    }

    [CysatorCommand("NextTrack", HelpText = "Plays a different music track.")]
    public static void DebugPlayNextTrack(string[] Params)
    {
        // Calls NextTrack directly, so in menu mode the chosen game track replaces the menu clip
        // and keeps looping, since the loop flag is left on.
        MonoBehaviourSingleton<AudioController>.Instance.NextTrack();

        DebugManager dbm = FindObjectOfType(typeof(DebugManager)) as DebugManager;
        if(MonoBehaviourSingleton<AudioController>.Instance.audio != null && dbm != null)
        {
            dbm.Log("Now playing Track: " + MonoBehaviourSingleton<AudioController>.Instance.audio.clip.ToString());
        }
    }

}
