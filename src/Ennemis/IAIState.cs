namespace Ennemis
{
    /// <summary>
    /// One state of an enemy's state machine; the state manager calls ExitState on the old one and EnterState on the new one.
    /// </summary>
    public interface IAIState
    {
        void EnterState();
        void UpdateState();
        void ExitState();
    }

    // La detection donne la vue et l'ouie a tout etat ; marqueurs des systemes de mouvement et d'attaque (les etats les castent vers leur type concret).
    public interface IAIDetection
    {
        UnityEngine.Transform DetectPlayer();
        UnityEngine.Vector3? DetectSound();
    }
    public interface IAIMovement { }
    public interface IAIAttack { }
}
