/*
 * Speeds up a sliding player on a trigger volume. A PlayerController that is sliding when it
 * enters is latched. Each physics step its slide is kept alive and its horizontal speed is ramped
 * toward a capped bonus. It gets an upward-forward impulse when it leaves while sliding or when it
 * jumps. The jump arrives through the onSlidePlatformJump callback, which is registered on entry
 * and cleared in Detach.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class InclinedSlidePlatform : MonoBehaviour
{
    [Header("Boost Settings")]
    [Tooltip("Bonus de vitesse maximum (0.3 = +30%).")]
    public float maxSpeedBonusPercent = 0.3f;

    [Tooltip("Pourcentage de bonus ajouté par seconde (0.2 = +20%/s).")]
    public float bonusPercentPerSecond = 0.2f;

    [Tooltip("Durée minimale de slide maintenue tant que le joueur est dessus.")]
    public float maintainSlideTime = 0.2f;

    [Header("Speed Limit")]
    [Tooltip("Vitesse horizontale maximale autorisée sur la plateforme.")]
    public float maxSpeed = 30f;

    [Header("Exit Boost")]
    public float exitJumpForce = 8f;
    public float exitForwardForce = 5f;

    private PlayerController _player;
    private float _baseSpeed;
    private float _currentBonusPercent;
    private bool _exitBoostApplied;

    void Reset()
    {
        var col = GetComponent<Collider>();
        // Reset runs when the component is added in the editor; the collider must be a trigger for
        // the OnTrigger callbacks to fire.
        if (col != null) col.isTrigger = true;
    }

    void OnTriggerEnter(Collider other)
    {
        // Only one player is latched at a time; other entries are ignored until Detach.
        if (_player != null) return;

        var controller = other.GetComponentInParent<PlayerController>();
        if (controller == null || !controller.isSliding) return;

        _player = controller;
        _exitBoostApplied = false;
        _currentBonusPercent = 0f;
        // The 0.1 floor keeps the target speed above zero when the player enters almost still.
        _baseSpeed = Mathf.Max(HorizontalVelocity(_player.rb.linearVelocity).magnitude, 0.1f);

        _player.SetSlidePlatformActive(true);
        _player.onSlidePlatformJump = OnPlayerJump;
    }

    void OnTriggerStay(Collider other)
    {
        // Retries the entry each step, so a player who starts sliding after entering is still
        // latched.
        if (_player == null) { OnTriggerEnter(other); return; } // filet de sécurité (PlayerController déjà sliding à l'entrée)
        if (!_player.isSliding) return;

        _player.SetSlidePlatformActive(true);
        _player.MaintainSlide(maintainSlideTime);
        ApplyBoost();
    }

    void OnTriggerExit(Collider other)
    {
        if (_player == null) return;

        var controller = other.GetComponentInParent<PlayerController>();
        if (controller != _player) return;

        // The flag stops a second impulse on exit after a jump has already given one.
        if (_player.isSliding && !_exitBoostApplied)
            ApplyExitBoost();

        Detach();
    }

    void OnPlayerJump()
    {
        if (_player == null) return;
        _exitBoostApplied = true;
        ApplyExitBoost();
    }

    void Detach()
    {
        if (_player == null) return;
        _player.onSlidePlatformJump = null;
        _player.SetSlidePlatformActive(false);
        _player = null;
        _baseSpeed = 0f;
        _currentBonusPercent = 0f;
    }

    void ApplyExitBoost()
    {
        Vector3 currentHorizontal = HorizontalVelocity(_player.rb.linearVelocity);
        Vector3 direction = currentHorizontal.sqrMagnitude > 0.001f ? currentHorizontal.normalized : _player.transform.forward;

        // Vertical velocity is zeroed so that a fall does not eat into the upward impulse.
        _player.rb.linearVelocity = new Vector3(currentHorizontal.x, 0f, currentHorizontal.z);
        _player.rb.AddForce(Vector3.up * exitJumpForce + direction * exitForwardForce, ForceMode.Impulse);
    }

    void ApplyBoost()
    {
        // At 0.2 per second and a 0.02 s step, the bonus grows by 0.004 per call and reaches the
        // 0.3 cap after 1.5 s.
        _currentBonusPercent = Mathf.MoveTowards(
            _currentBonusPercent, maxSpeedBonusPercent, bonusPercentPerSecond * Time.deltaTime);

        float targetSpeed = _baseSpeed * (1f + _currentBonusPercent);
        Vector3 currentHorizontal = HorizontalVelocity(_player.rb.linearVelocity);

        Vector3 direction = currentHorizontal.sqrMagnitude > 0.001f
            ? currentHorizontal.normalized
            : _player.transform.forward;

        // Speed moves toward the target by targetSpeed per second, downward too when it is above
        // it. For example, base 10 at full bonus gives a target of 13, approached by 0.26 per 0.02
        // s step and then capped at maxSpeed.
        float currentSpeed = Mathf.MoveTowards(
            currentHorizontal.magnitude, targetSpeed, targetSpeed * Time.deltaTime);
        currentSpeed = Mathf.Min(currentSpeed, maxSpeed);

        _player.rb.linearVelocity = new Vector3(
            direction.x * currentSpeed,
            _player.rb.linearVelocity.y,
            direction.z * currentSpeed
        );
    }

    static Vector3 HorizontalVelocity(Vector3 v) => new Vector3(v.x, 0f, v.z);
}
