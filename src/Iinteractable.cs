/// <summary>
/// Anything the player can use with the interact key; PlayerInteract finds it on the collider it aims at.
/// </summary>
public interface Iinteractable
{
    void Interact(Inventory inventory);
}
