/*
 * Plays four confetti particle systems and a sound when the finish line is passed, and CleanUp
 * hides them again.
 */
using UnityEngine;

public class ConfettiScript : MonoBehaviour
{
    public ParticleSystem confettiLeft1;
    public ParticleSystem confettiLeft2;
    public ParticleSystem confettiRight1;
    public ParticleSystem confettiRight2;
    public AudioSource aSource;

 
    public void DidPassFinishLine()
    {
        // Objects are activated before Play, since a particle system on an inactive object does
        // not emit.
        confettiLeft1.gameObject.SetActive(true);
        confettiLeft2.gameObject.SetActive(true);
        confettiRight1.gameObject.SetActive(true);
        confettiRight2.gameObject.SetActive(true);

        confettiLeft1.Play();
        confettiLeft2.Play();
        confettiRight1.Play();
        confettiRight2.Play();

        aSource.Play();
        
    }

    public void CleanUp()
    {
        // Only deactivates; the next DidPassFinishLine re-enables and restarts them.
        confettiLeft1.gameObject.SetActive(false);
        confettiLeft2.gameObject.SetActive(false);
        confettiRight1.gameObject.SetActive(false);
        confettiRight2.gameObject.SetActive(false);
    }



    
}
