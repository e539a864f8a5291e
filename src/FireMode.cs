/// <summary>
/// Names three fire modes, Single, Burst and Auto, numbered 0 to 2 by default.
/// </summary>
public enum FireMode
{
    Single,
    Burst,
    Auto
}
