namespace Ennemis
{
    // Partie du corps touchee : choisit le multiplicateur de degats et le demembrement.
    public enum BodyPartType
    {
        Other,
        Head,
        Torso,
        LeftArm,
        RightArm,
        LeftLeg,
        RightLeg
    }
}
