/*
 * Shows either magazine or total ammo in a TextMeshPro label, chosen by ammoType. Start subscribes
 * to the matching static event and shows the current weapon's value, or 0 when there is no current
 * weapon; the event handlers refresh it later. Both events are unsubscribed on destroy.
 */
using UnityEngine;
using TMPro;

public class UiAmmo : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI tmp_uiAmmo;
    [SerializeField] AmmoType ammoType;

    [SerializeField] private string displayFormat = "{0}/{1}";

    void Start()
    {
        int ammo = 0;

        if (ammoType == AmmoType.Magazine)
        {
            Weapon.OnMagazineAmmoChanged += OnMagazineAmmoChanged;
            if (WeaponInventory.Instance.GetItemDataCurrentWeapon() != null)
            {
                // The second item of GetWeaponType's result serves as the starting magazine count.
                ammo = WeaponInventory.Instance.GetWeaponType().Item2;
            }
        }
        else if (ammoType == AmmoType.Total)
        {
            WeaponInventory.OnTotalAmmoChanged += OnTotalAmmoChanged;
            // Indexes ammoInfos by weapon type cast to int. As in the Magazine branch, no current
            // weapon shows 0.
            if (WeaponInventory.Instance.GetItemDataCurrentWeapon() != null)
            {
                ammo = WeaponInventory.Instance.ammoInfos[(int)WeaponInventory.Instance.GetItemDataCurrentWeapon().weaponType].currentAmmo;
            }
        }

        UpdateAmmoDisplay("", ammo, 0);
    }

    private void OnDestroy()
    {
        // The events are static and outlive the scene.
        Weapon.OnMagazineAmmoChanged -= OnMagazineAmmoChanged;
        WeaponInventory.OnTotalAmmoChanged -= OnTotalAmmoChanged;
    }

    /// <summary>
    /// Each handler checks ammoType again, so a label only reacts to its own kind of ammo.
    /// </summary>
    private void OnMagazineAmmoChanged(int current, int max)
    {
        if (ammoType == AmmoType.Magazine)
        {
            UpdateAmmoDisplay("", current, max);
        }

    }

    private void OnTotalAmmoChanged(int current, int max)
    {
        if (ammoType == AmmoType.Total)
        {
            UpdateAmmoDisplay("", current, max);
        }
    }

    private void UpdateAmmoDisplay(string text, int current, int max)
    {
        if (tmp_uiAmmo != null)
        {
            if (ammoType == AmmoType.Magazine)
            {
                // Magazine ammo is padded to two digits, so 7 shows as 07, and total ammo to
                // three, so 7 shows as 007; only current is displayed.
                tmp_uiAmmo.text = current.ToString("D2");
            }
            else if (ammoType == AmmoType.Total)
            {
                tmp_uiAmmo.text = current.ToString("D3");
            }
        }
    }
}
