// Stand-in for the EasyTTS plug-in, written from its callers: logs what it is asked.
using UnityEngine;

public static class EasyTTSUtil
{
    public static void StopSpeech() => Debug.Log("EasyTTS: StopSpeech");
}
