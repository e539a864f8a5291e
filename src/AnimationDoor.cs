/*
 * Lets an animation event call TriggerEvent to fire the listeners of onAnimationFinished.
 */
using UnityEngine;
using UnityEngine.Events;
public class AnimationDoor : MonoBehaviour
{
    public UnityEvent onAnimationFinished;

    public void TriggerEvent()
    {
        onAnimationFinished.Invoke();
    }
}
