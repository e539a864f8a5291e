/*
 * Runs a timed basketball mini-game. DemarrerMiniJeu resets the score and clock and respawns the
 * ball, and Update counts the clock down each frame and ends the game at zero. AjouterPoint, only
 * while a game is running, adds a point, extends the clock and respawns the ball. The time and
 * score texts refresh on every change; the UI container starts hidden and is shown only through
 * ActiverUI.
 */
using UnityEngine;
using TMPro;

public class MiniJeuBasket : MonoBehaviour
{
    public BallReset balleReset;
    
    [Header("UI")]
    [Tooltip("L'objet parent qui contient tes textes de score et chrono")]
    public GameObject conteneurUI;
    public TextMeshProUGUI texteChrono;
    public TextMeshProUGUI texteScore;

    [Header("Paramètres du Jeu")]
    public float tempsImparti = 100f;
    [Tooltip("Temps ajouté à chaque panier marqué")]
    public float bonusTempsParPanier = 3f;

    [Header("Options")]
    public bool demarrerAuLancement = false;

    private bool jeuEnCours = false;
    private float tempsRestant;
    private int score = 0;

    private void Start()
    {
        ActiverUI(false);
        MettreAJourUI();

        if (demarrerAuLancement)
        {
            DemarrerMiniJeu();
        }
    }

    private void Update()
    {
        if (jeuEnCours)
        {
            tempsRestant -= Time.deltaTime;
            MettreAJourUI();

            if (tempsRestant <= 0f)
            {
                TerminerMiniJeu();
            }
        }
    }

    public void DemarrerMiniJeu()
    {
        // A start request during a running game is ignored, so the score and clock are not reset
        // mid-game.
        if (jeuEnCours) return; 

        score = 0;
        tempsRestant = tempsImparti;
        jeuEnCours = true;

        if (balleReset != null)
        {
            balleReset.ResetBall();
        }

        MettreAJourUI();
    }

    public void AjouterPoint()
    {
        if (jeuEnCours)
        {
            score++;
            // Each basket adds time; with 2.5 s left and a 3 s bonus, the clock then shows 5.5.
            tempsRestant += bonusTempsParPanier;
            MettreAJourUI();

            if (balleReset != null)
            {
                balleReset.ResetBall();
            }
        }
    }

    private void TerminerMiniJeu()
    {
        jeuEnCours = false;
        // The last frame can push the clock below zero, so it is set to 0 and the display reads
        // 0.0 rather than a negative value.
        tempsRestant = 0f;
        MettreAJourUI();
        Debug.Log($"Mini-jeu terminé ! Score final : {score}");
    }

    private void MettreAJourUI()
    {
        if (texteChrono != null)
        {
            texteChrono.text = tempsRestant.ToString("F1");
        }

        if (texteScore != null)
        {
            texteScore.text = "Score: " + score.ToString();
        }
    }

    public void ActiverUI(bool etat)
    {
        if (conteneurUI != null)
        {
            conteneurUI.SetActive(etat);
        }
    }
}
