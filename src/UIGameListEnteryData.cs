/*
 * Fills one server-list row's labels from a HostData entry whenever one is assigned; assigning
 * null leaves the labels unchanged.
 */
using UnityEngine;
using System;

public class UIGameListEnteryData : MonoBehaviour 
{
    public UILabel gameName;
    public UILabel gameDesc;
	public UILabel passwordReq;
    public UILabel levelName;
    public UILabel noOfPlayers;

    private HostData hostData;




    public HostData HostData
    {
		get{return hostData;}

        set
        {
            hostData = value;
            if( hostData != null)
                PopulateLabels();
        }

    }

    

    void PopulateLabels()
    {
        gameName.text = hostData.gameName;


        // The host comment packs the description and level as "description;level". With no
        // semicolon, the level is left blank.
        string[] desc = hostData.comment.Split(';');
		if( desc.Length > 1 )
		{
	        gameDesc.text = desc[0];
	        levelName.text = desc[1];
		}
		else if( desc.Length > 0 )
		{
			levelName.text = string.Empty;
			gameDesc.text = desc[0];
		}
		else
		{
			levelName.text = string.Empty;
			gameDesc.text = string.Empty;
		}

        // Both counts are shown minus one, e.g. 5 connected with a limit of 9 reads "4 of 8".
        noOfPlayers.text = (hostData.connectedPlayers - 1) + " of " + (hostData.playerLimit - 1);
		if( hostData.passwordProtected )
		{
        	passwordReq.text = "Y";
		}
		else
		{
			passwordReq.text = "N";
		}
    }
}
