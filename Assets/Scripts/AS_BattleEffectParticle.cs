/*
 * Wraps a ParticleSystem on the same object as a battle effect that stays hidden until played.
 * StartEffect hides it again after one full cycle, while Play and StartLoop keep it shown until
 * Stop. Every method does nothing when no ParticleSystem is present.
 */
using UnityEngine;
using System.Collections;

public class AS_BattleEffectParticle : MonoBehaviour
{
    public bool isActive = false;

    void Awake()
    {
        gameObject.SetActive(false);
    }

    void Start()
    {

    }


    /// <summary>
    /// Emits a burst without activating the object or setting isActive.
    /// </summary>
    public void Emit(int count)
    {
        ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();

        if (particle)
        {
            particle.Emit(count);
        }
    }


    public void Play()
    {
        ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();

        if (particle)
        {
            gameObject.SetActive(true);
            isActive = true;
            particle.Play();
        }
    }

    public void StartEffect(bool _isScaleUpStart)
    {
        ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();

        if (particle)
        {
            gameObject.SetActive(true);
            isActive = true;
            particle.Play();

            // Waits for the emission duration plus the particle lifetime so the last particles can
            // fade. A 1 s duration with a 2 s lifetime hides the effect after 3 s.
            StartCoroutine(WaitLength(particle.duration + particle.startLifetime));


        }
    }

    IEnumerator WaitLength(float length)
    {
        yield return new WaitForSeconds(length);

        isActive = false;

        gameObject.SetActive(false);
    }


    public void StartLoop(bool _isScaleUpStart)
    {
        ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();

        if (particle)
        {
            gameObject.SetActive(true);            
            isActive = true;
            particle.Play();
        }
    }

    public void Stop()
    {
        ParticleSystem particle = gameObject.GetComponent<ParticleSystem>();

        if (particle)
        {
            gameObject.SetActive(false);
            isActive = false;    
			particle.Stop();
        }
    }
}
