/*
 * Each time the object is enabled, fires the "openComplete" or "open" Animator trigger depending
 * on the flag, then deactivates itself once Animator layer 0 is in the Idle state.
 */
using UnityEngine;

public class DeclencheurPorte : MonoBehaviour
{
    public Animator anim;
    public bool openComplete;
    void Start()
    {
        
    }

    private void OnEnable()
    {

        if (openComplete)
        {
            anim.SetTrigger("openComplete");
        }
        else
        {
            anim.SetTrigger("open");
        }

    }

    void Update()
    {
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            gameObject.SetActive(false);
        }
    }
}
