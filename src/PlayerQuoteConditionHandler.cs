/*
 * Plays a player quote once after a condition is met. Until then, each frame checks whether every
 * listed enemy is dead or every listed object is destroyed, depending on conditionType. Once the
 * condition holds, startAfterSeconds pass before PlayerQuoteHandler.instance plays the clip and
 * subtitle, and Update then does nothing more.
 */
using UnityEngine;

public class PlayerQuoteConditionHandler : MonoBehaviour
{
    [Header("Condition Settings")]
    [SerializeField] private ConditionType conditionType;
    [SerializeField] private Ennemis.InfectedCadaverController[] enemiesToBeKilled;
    [SerializeField] private FragmentOnImpact[] destroyableObjects;
    
    [Header("Player Quote Settings")]
    [SerializeField] private float startAfterSeconds;
    [SerializeField] private AudioClip playerQuote;
    [SerializeField] private string quoteTextEnglish;
    [SerializeField] private string quoteTextFrench;

    private enum ConditionType
    {
        KillingEnemies,
        ObjectDestruction
    }

    private bool isConditionCompleted;
    private bool isAudioClipPlayed;
    private bool completingCondition;

    private float startTimer;

    private void Start()
    {
        isConditionCompleted = false;
        isAudioClipPlayed    = false;
    }

    private void Update()
    {
        if (isAudioClipPlayed)
            return;

        if (isConditionCompleted)
        {
            // Checks stop once the condition is met; for example, with startAfterSeconds 2, the
            // quote plays about 2 s after the frame the last enemy died.
            startTimer += Time.deltaTime;
            if (startTimer >= startAfterSeconds)
            {
                OnConditionCompleted();
            }
        }
        else
        {
            CheckConditions();
        }
    }

    private void OnConditionCompleted()
    {
        PlayerQuoteHandler.instance.PlayQuote(playerQuote,quoteTextEnglish,quoteTextFrench);
        isAudioClipPlayed = true;
    }
    
    private void CheckConditions()
    {
        completingCondition = true;
        
        // completingCondition starts true and is combined with AND over the list, so an empty list
        // for the selected type counts as met at once.
        if (conditionType == ConditionType.KillingEnemies && enemiesToBeKilled.Length > 0)
        {
            foreach (var enemy in enemiesToBeKilled)
                completingCondition = completingCondition && enemy.IsAlreadyDead();
        } 
        else if (conditionType == ConditionType.ObjectDestruction && destroyableObjects.Length > 0)
        {
            foreach (var obj in destroyableObjects)
                completingCondition = completingCondition && obj.IsDestroyed();
        }

        // Set on every check, so the condition must hold in a single frame for all listed items.
        isConditionCompleted = completingCondition;
    }
    
}
