/*
 * Controls background music on a spatial audio source. Stopping records a restart time picked from
 * a list of break timestamps, and the next restart seeks to that time instead of unpausing. A
 * pause is ignored after a stop until RestartMusic clears the flag. Further calls start a delayed
 * jump to a fixed timestamp and play or stop a second source for lift music.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HernandezMusicController : MonoBehaviour
{
    [SerializeField]
    GvrAudioSource musicSource;
    [SerializeField]
    float[] musicBreakTimestamps;
    float musicRestartTime;
    bool jumpTimestamp;

    [SerializeField]
    float postHernandezDeathTimestamp;

    public void StopMusic()
    {
        // Marks that the next RestartMusic must seek to musicRestartTime instead of unpausing.
        jumpTimestamp = true;
        //if we have break timestamps, get the closest one and record that time
        if (musicBreakTimestamps.Length > 0)
        {
            int closestIndex = 0;
            // Takes the first entry later than the current play time, checking every entry except
            // the last, and falls back to index 0 if none is later. With 10, 40 and 90, a time of
            // 25 picks 40 and a time of 50 picks 10.
            for(int i = 0; i < musicBreakTimestamps.Length; i++)
            {
                if(i < musicBreakTimestamps.Length - 1)
                {
                    if (musicBreakTimestamps[i] > musicSource.time)
                    {
                        closestIndex = i;
                        break;
                    }
                }
                else
                {
                    closestIndex = 0;
                    break;
                }
                
            }
            musicRestartTime = musicBreakTimestamps[closestIndex];
        }
        else
        {
            musicRestartTime = 0;
        }
        musicSource.Stop();
    }

    public void PauseMusic()
    {
        if (!jumpTimestamp)
        {
            musicSource.Pause();
        }
    }
    public void RestartMusic()
    {
        if (jumpTimestamp)
        {
            // Play starts from the beginning, and setting the time afterwards jumps to the
            // recorded point.
            musicSource.Play();
            musicSource.time = musicRestartTime;
        }
        else if(!musicSource.isPlaying)
        {
            musicSource.UnPause();
        }
        jumpTimestamp = false;
    }

    public void JumpToPostHernandezDeathMusic(float delay)
    {
        // Runs through the shared coroutine container with this object as owner, waiting delay
        // seconds before playing from postHernandezDeathTimestamp.
        GlobalCoroutineContainer.AddThread(hernandezPostDeathMusicOnDelay(delay), this);
    }
    IEnumerator hernandezPostDeathMusicOnDelay(float delay)
    {
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(delay, this);
        musicSource.Play();
        musicSource.time = postHernandezDeathTimestamp;
    }

    [SerializeField]
    GvrAudioSource liftMusicSource;
    public void PlayLiftMusic()
    {
        liftMusicSource.Play();
    }
    public void StopLiftMusic()
    {
        liftMusicSource.Stop();
    }
}
