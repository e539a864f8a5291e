/*
 * Debug shortcuts read from the current keyboard every frame. F1 to F6 load scenes by name. F7
 * sets the watch flag on the shared GameManager, and numpad plus adds 100 XP to it. Holding numpad
 * 1 in "Sous L'ocean" moves the player to the object named "prout tp". F9 to F12 spawn a randomly
 * generated weapon pickup in front of the main camera. Each check is independent, so several keys
 * pressed in the same frame all take effect in order, and a LoadScene call does not stop the later
 * checks in this Update.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class CheatCode : MonoBehaviour
{
    void Update()
    {
        // wasPressedThisFrame is true only on the frame the key goes down, so holding a key
        // triggers its action once.
        if (Keyboard.current.f1Key.wasPressedThisFrame)
        {
            SceneManager.LoadScene("MenuRescale");
        }
        if (Keyboard.current.f2Key.wasPressedThisFrame)
        {
            SceneManager.LoadScene("Merge");
        }
        if (Keyboard.current.f3Key.wasPressedThisFrame)
        {
            SceneManager.LoadScene("Zone Prof");
        }
        if (Keyboard.current.f4Key.wasPressedThisFrame)
        {
            SceneManager.LoadScene("Zone Obj1");
        }
        if (Keyboard.current.f5Key.wasPressedThisFrame)
        {
            SceneManager.LoadScene("Zone Parcours qui va faire quoi mtn");
        }
        if (Keyboard.current.f6Key.wasPressedThisFrame)
        {
            SceneManager.LoadScene("Sous L'ocean");
        }
        if (Keyboard.current.f7Key.wasPressedThisFrame)
        {
            // Sets the flag directly; nothing here clears it again.
            GameManager.Instance.hasWatch = true;
        }

        if (Keyboard.current.numpadPlusKey.wasPressedThisFrame)
        {
            // Each press adds exactly 100, so three presses add 300.
            GameManager.Instance.currentXP += 100;
        }

        // This uses isPressed rather than wasPressedThisFrame, so the player is moved every frame
        // while the key is held. The scene name must match exactly.
        if (SceneManager.GetActiveScene().name == "Sous L'ocean" && Keyboard.current.numpad1Key.isPressed)
        {
            Transform teleportPoint = GameObject.Find("prout tp")?.transform;
            // Moves the transform of the PlayerController that GameManager keeps, not a tagged
            // player object.
            GameManager.Instance.playerController.transform.position = teleportPoint.position;
        }

        if (Keyboard.current.f9Key.wasPressedThisFrame)
        {
            // F9 to F12 pass 0, 1, 2 and 3 to GenerateRandom. What the number selects is decided
            // inside that method.
            ItemData weaponData = GenerateRandomWeapon.instance.GenerateRandom(0);

            // Two units along the camera's forward axis: a camera at (0, 1, 0) looking along +z
            // gives a spawn point of (0, 1, 2).
            Vector3 spawnPosition = Camera.main.transform.position + (Camera.main.transform.forward * 2.0f);

            // This overload takes a world position, so the pickup stays at the spawn point while
            // being parented under the generator's transform.
            GameObject weaponObj = Instantiate(
                weaponData.pickupPrefab,
                spawnPosition,
                Quaternion.identity,
                GenerateRandomWeapon.instance.transform
            );

            // GetComponentInChildren also checks the root, so the WeaponPickup may sit on the
            // prefab root or on any child.
            WeaponPickup pickup = weaponObj.GetComponentInChildren<WeaponPickup>();
            // The same ItemData that chose the prefab is handed to the pickup, so what gets picked
            // up matches what was spawned.
            pickup.itemData = weaponData;
        }
        if (Keyboard.current.f10Key.wasPressedThisFrame)
        {
            // Same steps as F9, with 1 passed to the generator.
            ItemData weaponData = GenerateRandomWeapon.instance.GenerateRandom(1);

            Vector3 spawnPosition = Camera.main.transform.position + (Camera.main.transform.forward * 2.0f);

            GameObject weaponObj = Instantiate(
                weaponData.pickupPrefab,
                spawnPosition,
                Quaternion.identity,
                GenerateRandomWeapon.instance.transform
            );

            WeaponPickup pickup = weaponObj.GetComponentInChildren<WeaponPickup>();
            pickup.itemData = weaponData;
        }
        if (Keyboard.current.f11Key.wasPressedThisFrame)
        {
            // Same steps as F9, with 2 passed to the generator.
            ItemData weaponData = GenerateRandomWeapon.instance.GenerateRandom(2);

            Vector3 spawnPosition = Camera.main.transform.position + (Camera.main.transform.forward * 2.0f);

            GameObject weaponObj = Instantiate(
                weaponData.pickupPrefab,
                spawnPosition,
                Quaternion.identity,
                GenerateRandomWeapon.instance.transform
            );

            WeaponPickup pickup = weaponObj.GetComponentInChildren<WeaponPickup>();
            pickup.itemData = weaponData;
        }
        if (Keyboard.current.f12Key.wasPressedThisFrame)
        {
            // Same steps as F9, with 3 passed to the generator.
            ItemData weaponData = GenerateRandomWeapon.instance.GenerateRandom(3);

            Vector3 spawnPosition = Camera.main.transform.position + (Camera.main.transform.forward * 2.0f);

            GameObject weaponObj = Instantiate(
                weaponData.pickupPrefab,
                spawnPosition,
                Quaternion.identity,
                GenerateRandomWeapon.instance.transform
            );

            WeaponPickup pickup = weaponObj.GetComponentInChildren<WeaponPickup>();
            pickup.itemData = weaponData;
        }
    }
}
