/*
 * Static string events for audio cues: AI, player drop and pickup, end of game, consumable use,
 * scoring and buttons. Each event has a raise method that passes the cue name to every subscriber
 * and does nothing when none are subscribed.
 */
using System;
using UnityEngine;

public class SoundEvents : MonoBehaviour
{
    public static event Action<string> AiAudioEvent;

    public static void OnAiAudioEvent(string obj)
    {
        // Copying the delegate before the null check means a handler removed between the check and
        // the call cannot leave a null invocation. Every raise method below repeats this pattern.
        Action<string> handler = AiAudioEvent;
        if (handler != null)
        {
            handler(obj);
        }
    }

    public static event Action<string> PlayerDrop;

    public static void OnPlayerDrop(string obj)
    {
        Action<string> handler = PlayerDrop;
        if (handler != null)
        {
            handler(obj);
        }
    }

    public static event Action<string> PlayerPickup;

    public static void OnPlayerPickup(string obj)
    {
        Action<string> handler = PlayerPickup;
        if (handler != null)
        {
            handler(obj);
        }
    }

    public static event Action<string> EndGameAudio;

    public static void OnEndGame(string obj)
    {
        Action<string> handler = EndGameAudio;
        if (handler != null)
        {
            handler(obj);
        }
    }

    public static event Action<string> ConsumableAudio;

    public static void OnConsumableUsed(string obj)
    {
        Action<string> handler = ConsumableAudio;
        if (handler != null)
        {
            handler(obj);
        }
    }

    public static event Action<string> Scored;

    public static void OnScored(string obj)
    {
        // CountPickups raises this with "PlayerScored" when a pickup enters a goal.
        Action<string> handler = Scored;
        if (handler != null)
        {
            handler(obj);
        }
    }

    public static event Action<string> ButtonAudio;

    public static void OnButtonAudio(string obj)
    {
        Action<string> handler = ButtonAudio;
        if (handler != null)
        {
            handler(obj);
        }
    }
}
