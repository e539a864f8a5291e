// Shared set-up: every test starts from an empty stand-in world, and builds the game's objects as the example does.
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class World
{
    /// <summary>Empties the world, with saved state in a fresh folder and the game's statics as a new run has them.</summary>
    public static void Reset()
    {
        StandIn.Reset();
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        StandIn.SetPersistentDataPath(folder);
        SetStatic(typeof(WeaponInventory), "_hasPersistedWeaponData", false);
        SetStatic(typeof(SeekerBullet), "_waitingForBlend", false);
        SetStatic(typeof(IndicatorInstancier), "instance", null);
        SetStatic(typeof(LauncherData), "language", "en");
        ZoneDialogue.ResetAllPlayedDialogues();
        Gun.leGunPasEstActifAttentionLesFilles = false;
        PlayerRespawnHandler.isRespawning = false;
        SetStatic(typeof(ZoomWatch), "isZoomed", false);
        SetStatic(typeof(Inventory), "_persistedItems", null);
    }

    /// <summary>The floor, the GameManager and the player with a gun, as the example builds them; runs the first frames.</summary>
    public static PlayerController Player(out Gun gun)
    {
        gun = Program.BuildCore();
        StandIn.Run(0.5f);
        return GameManager.Instance.playerController;
    }

    public static void Set(object target, string field, object value) => Program.Set(target, field, value);

    public static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    static void SetStatic(System.Type type, string field, object value) =>
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
}
