/*
 * Sends a set-party command and polls each frame until a reply arrives, then destroys its own game
 * object. A timeout or a reply that fails to parse hands ClientSetParty to the reconnect handler
 * to retry and leaves the object alive. Success is logged, and on failure the command's prompt
 * message is shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AS_PartyChangeClass : MonoBehaviour
{
    int LeaderID;

    public void SendSetParty()
    {
        // The object is activated first because a coroutine cannot be started on an inactive game
        // object.
        gameObject.SetActive(true);
        ClientSetParty();
    }

    public void ClientSetParty()
    {
        StartCoroutine(SendClientSetParty());
    }

    IEnumerator SendClientSetParty()
    {
        AS_ClientSetParty command = new AS_ClientSetParty();
        command.Execute();
        do
        {
            yield return null;
            if (command.IsTimeout())
            {
                AS_ConnectingMsgClass.ReConnecting(ClientSetParty);
                yield break;
            } 
        }
        while (!command.CheckReply());

        if (command.ParseError())
        {
            AS_Log.Error("Parse Reply Fail");
            AS_ConnectingMsgClass.Show();
            AS_ConnectingMsgClass.ReConnecting(ClientSetParty);
            yield break;
        }

        if (command.result)
        {
            AS_Log.Log("SendClientSetParty Success");
        }
        else
        {
            AS_Log.Error("SendClientSetParty Fail");
            AS_MessageDialogClass.Show(command.promptMsg);
        }

        Destroy(gameObject);
    }
}
