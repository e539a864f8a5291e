namespace Ennemis
{
    /// <summary>
    /// Etat courant d'un pack. Patrol vient en premier : le PackStateManager entre en patrouille
    /// sans ChangeState, donc la valeur par defaut doit etre Patrol pour que les alertes des allies
    /// (qui comparent a "Patrol") touchent un pack qui n'a pas encore change d'etat.
    /// </summary>
    public enum PackStateType
    {
        Patrol,
        None,
        Chase,
        Attack,
        Flee,
        Encirclement,
        Investigate
    }
}
