/*
 * Fills and positions a weapon info panel from an item's gun data, optionally comparing it with a
 * second weapon. SetInfo writes the name, type, damage per second, damage, fire rate and magazine
 * size, then places the panel through SetPos. When a comparison weapon is given, each of four stat
 * icons shows a more, equal or less sprite via SetMoreLessImage. Otherwise ClearImageAlpha hides
 * those icons. HideInfo deactivates the panel, and isShowingInfo reports whether it is active.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UiInfoWeapon : MonoBehaviour
{
    [SerializeField] private GameObject panelInfo;
    [Header("HeaderInfo")]
    [SerializeField] private TextMeshProUGUI textName;
    [SerializeField] private TextMeshProUGUI textType;
    [SerializeField] private TextMeshProUGUI textDps;
    [SerializeField] private Image imageMoreLessDps;
    [SerializeField] private Image imageItem;

    [Header("WeaponValue")]
    [SerializeField] private TextMeshProUGUI textDamage;
    [SerializeField] private TextMeshProUGUI textFireRate;
    [SerializeField] private TextMeshProUGUI textMagazineSize;
    [SerializeField] private Image imageMoreLessDamage;
    [SerializeField] private Image imageMoreLessFireRate;
    [SerializeField] private Image imageMoreLessMagSize;
    [Header("Ref")]
    [SerializeField] private Sprite rifle;
    [SerializeField] private Sprite pistol;
    [SerializeField] private Sprite shotgun;
    [SerializeField] private Sprite moreStat;
    [SerializeField] private Sprite equalStat;
    [SerializeField] private Sprite lessStat;

    public bool isShowingInfo { get { return panelInfo.activeSelf; } }

    public void SetInfo(ItemData weaponData, ItemData compareWeaponData, Vector3 pos, bool directionRight = true, bool decal = true)
    {
        panelInfo.SetActive(true);

        textName.text = weaponData.itemName;
        textType.text = weaponData.weaponType.ToString();
        GunData data = weaponData.gunData;

        // DPS is damage times fire rate and ignores pellets per shot; damage 20 with fire rate 2.5
        // shows "50.0Dps".
        float dps = data.damage * data.fireRate;
        textDps.text = dps.ToString("0.0") + "Dps";
        if (compareWeaponData != null)
        {
            GunData compareData = compareWeaponData.gunData;
            float compareDps = compareData.damage * compareData.fireRate;
            SetMoreLessImage(imageMoreLessDps, dps, compareDps);
            Debug.Log("Comparing Damage: " + data.damage.ToString() + " vs " + compareData.damage.ToString());
            // Damage is compared per shot: damage times ammoShot, or plain damage when ammoShot is
            // 0. So 10 damage with 8 pellets compares as 80.
            SetMoreLessImage(imageMoreLessDamage, data.ammoShot == 0 ? data.damage : data.damage * data.ammoShot, compareData.ammoShot == 0 ? compareData.damage : compareData.damage * compareData.ammoShot);
            SetMoreLessImage(imageMoreLessFireRate, data.fireRate, compareData.fireRate);
            SetMoreLessImage(imageMoreLessMagSize, data.ammoMagazineMax, compareData.ammoMagazineMax);
        }
        else
        {
            ClearImageAlpha(imageMoreLessDps);
            ClearImageAlpha(imageMoreLessDamage);
            ClearImageAlpha(imageMoreLessFireRate);
            ClearImageAlpha(imageMoreLessMagSize);
        }
        imageItem.sprite = weaponData.itemIcon;
        // The icon is made opaque only when a sprite is set; with no sprite its alpha is left
        // unchanged.
        if (imageItem.sprite != null)
        {
            Color col = imageItem.color;
            col.a = 1f;
            imageItem.color = col;
        }
        // Multi-pellet weapons show the pellet count, so damage 10 with ammoShot 8 reads "10 x8";
        // an ammoShot of 0 or 1 shows the damage alone.
        textDamage.text = data.damage.ToString("0") + (data.ammoShot > 1 ? " x" + data.ammoShot.ToString() : "");
        textFireRate.text = data.fireRate.ToString("0.00");
        textMagazineSize.text = data.ammoMagazineMax.ToString();
        SetPos(pos, directionRight, decal);
    }


    /// <summary>
    /// Places the panel at pos. With decal on, it also shifts the panel by a fixed (740, -849)
    /// offset, and when directionRight is false it moves it left by the panel's own width so it
    /// sits on the other side of the point.
    /// </summary>
    void SetPos(Vector3 pos, bool directionRight, bool decal)
    {
        panelInfo.GetComponent<RectTransform>().anchoredPosition = pos;
        if (decal == true)
        {
            panelInfo.GetComponent<RectTransform>().anchoredPosition += new Vector2(740, -849);
            if (directionRight == false)
            {
                panelInfo.GetComponent<RectTransform>().anchoredPosition -= new Vector2(panelInfo.GetComponent<RectTransform>().rect.width, 0f);
            }
        }
    }

    /// <summary>
    /// Removes the sprite and zeroes the alpha, so the comparison icon disappears while its object
    /// stays active.
    /// </summary>
    void ClearImageAlpha(Image img)
    {
        img.sprite = null;
        Color imgColor = img.color;
        imgColor.a = 0f;
        img.color = imgColor;
    }

    /// <summary>
    /// Picks moreStat when value is higher, lessStat when lower and equalStat on a tie, swapping
    /// the first two when lessIsBetter, then makes the icon opaque. Every call in SetInfo uses the
    /// default, so a higher number shows as better.
    /// </summary>
    void SetMoreLessImage(Image image, float value, float compareValue, bool lessIsBetter = false)
    {
        if (value > compareValue)
        {
            image.sprite = lessIsBetter ? lessStat : moreStat;
        }
        else if (value < compareValue)
        {
            image.sprite = lessIsBetter ? moreStat : lessStat;
        }
        else
        {
            image.sprite = equalStat;
        }
        Color imgColor = image.color;
        imgColor.a = 1f;
        image.color = imgColor;
    }

    public void HideInfo()
    {
        panelInfo.SetActive(false);
    }
}
