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

    // Marqueurs des systemes de detection, de mouvement et d'attaque (les etats les castent vers leur type concret).
    public interface IAIDetection { }
    public interface IAIMovement { }
    public interface IAIAttack { }
}
