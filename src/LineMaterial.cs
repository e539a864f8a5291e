/*
 * Makes the renderer's emissive color drift endlessly. It eases toward a random HDR target and
 * picks a new target once the color gets close.
 */
using UnityEngine;

public class LineMaterial : MonoBehaviour
{
    [Header("Réglages du Glow")]

    [Tooltip("La puissance de la lumière (EV). Augmente pour plus de glow.")]
    public float intensite = 5f;
    [Tooltip("Vitesse de changement de couleur.")]
    public float vitesseChangement = 2f;


    private Material materiau;
    private Color couleurCible;
    private int emissionColorID;

    void Start()
    {
        // Renderer.material gives this renderer its own material instance, so other objects
        // sharing the asset are not recolored.
        materiau = GetComponent<Renderer>().material;
        emissionColorID = Shader.PropertyToID("_EmissiveColor");
        ChoisirNouvelleCouleur();
    }

    void Update()
    {
        Color actuelle = materiau.GetColor(emissionColorID);

        // With vitesseChangement 2 at 60 fps, t is about 0.033, so each frame closes about 3.3% of
        // the remaining gap, which slows down near the target.
        Color resultat = Color.Lerp(actuelle, couleurCible, Time.unscaledDeltaTime * vitesseChangement);

        materiau.SetColor(emissionColorID, resultat);

        // Si la couleur est proche de la cible, on en crée une nouvelle
        if (Vector4.Distance(actuelle, couleurCible) < 0.5f)
        {
            // The distance uses the color from before this frame's step and covers all four RGBA
            // components, so a new target is picked once they are within 0.5.
            ChoisirNouvelleCouleur();
        }
    }

    void ChoisirNouvelleCouleur()
    {
        // 1. Choisir une teinte RGB au hasard (0 à 1)
        Color teinteAleatoire = new Color(Random.value, Random.value, Random.value);

        // Each EV step doubles brightness: intensite 5 gives 2^5 = 32, so each channel of the
        // target lies between 0 and 32.
        float multiplicateurLuminosite = Mathf.Pow(2, intensite);

        // Multiplying a Color scales alpha as well, so the target alpha is always 2^intensite.
        couleurCible = teinteAleatoire * multiplicateurLuminosite;
    }
}
