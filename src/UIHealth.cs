/*
 * Shows the player's health as a number and a smoothed fill bar, and plays a heartbeat that speeds
 * up as health drops. Below lowHealthThreshold, the heartbeat restarts each time the timer passes
 * an interval that shrinks from maxInterval toward minInterval. The heartbeat stops once health
 * reaches stopThreshold or zero. Between the two thresholds it is left as it is.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UiHealth : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_TextMeshProUGUI;
    [SerializeField] private Image m_Image;
    [SerializeField] PlayerHealth playerHealth;
    [SerializeField] float lerpSpeed = 5f;
    public float lowHealthThreshold = 40f;
    public float stopThreshold = 55f;
    public float maxInterval = 1f;
    public float minInterval = 0.18f;
    public AudioSource heartbeatSource;
    public AnimationCurve heartbeatCurve = AnimationCurve.Linear(0, 1, 1, 0);

    float timer = 0f;
    private void Update()
    {
        if (playerHealth == null) // get il it's empty
        {
            playerHealth = GameManager.Instance.playerController.gameObject.GetComponent<PlayerHealth>();
        }

        // The cast truncates, so 37.9 shows as 37.
        m_TextMeshProUGUI.text = ((int)playerHealth.currentHealth).ToString();
        // converti vie in fill
        float targetFill = playerHealth.currentHealth / playerHealth.maxHealth;

        m_Image.fillAmount = Mathf.Lerp(
            m_Image.fillAmount,
            targetFill,
            Time.deltaTime * lerpSpeed
        );

        float health = playerHealth.currentHealth;

        if (health <= lowHealthThreshold)
        {
            // interpolation entre seuil bas
            float t = Mathf.InverseLerp(0f, lowHealthThreshold, health);

            // applique animation curve
            float curveT = heartbeatCurve.Evaluate(1f - t); // inversé

            // With the default curve and values this is Lerp(0.18, 1, health/40), so 10 health
            // gives a beat every 0.385 s.
            float interval = Mathf.Lerp(minInterval, maxInterval, curveT);

            timer += Time.deltaTime;

            if (timer >= interval)
            {
                heartbeatSource.Stop();
                heartbeatSource.Play();
                timer = 0f;
            }
        }
        else if (health >= stopThreshold)
        {
            timer = 0f;
            heartbeatSource.Stop();
        }
        
        if(playerHealth.currentHealth <= 0)
        {
            heartbeatSource.Stop();
        }
    }

}
