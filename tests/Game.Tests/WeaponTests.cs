/*
 * Exercises the weapon layer end to end. It covers gun firing, fire modes and accuracy, shotgun
 * volleys, damage bonuses, reloads against the shared reserve, melee swings, slot switching,
 * pick-ups, scene reloads, random weapon rolls, bullet impacts, weapon movement and IK, the ammo
 * and info HUD, the crosshair and aim assist. Each test calls World.Reset and builds the core
 * scene through Player or Scene. It adds only the pieces it needs with the private helpers at the
 * bottom, then presses or holds input actions and advances time. Private fields are reached
 * through World.Get and World.Set, and StandIn.Exceptions must stay empty where it is checked.
 */
using System.Collections.Generic;
using System.Linq;
using Ennemis;
using UnityEngine;
using TMPro;
using UnityEngine.Animations.Rigging;
using UnityEngine.UI;
using Xunit;

// Issue: weapons. The gun fires and reloads, the melee swing, switching and keeping weapons, pick-ups and random weapons.
public class WeaponTests
{
    // Job 1: "Attack" fires the gun into the nearest collider; the enemy takes the damage, the camera kicks.
    [Fact]
    public void GunShotHitsTheNearestEnemyAndKicksTheCamera()
    {
        World.Reset();
        PlayerController player = Player(out Gun gun);
        // Enemy 6 m ahead; its head sphere spans y 1.4 to 2.0 above the capsule, so the head is
        // the first collider on the shot's line.
        EnemyBase enemy = Enemy(new Vector3(0f, 0f, 6f), out BodyPartHealth head);
        StandIn.Run(0.1f);
        Light muzzle = gun.transform.Find("FirePoint/Point Light").GetComponent<Light>();
        AudioSource audio = gun.GetComponentInParent<GunSoundManager>().GetComponent<AudioSource>();
        // A shell emitter is added after setup and put into GunFeedback so the ejection can be
        // counted.
        ParticleSystem shells = Program.Child("Shells", gun.transform).gameObject.AddComponent<ParticleSystem>();
        World.Set(gun.GetComponent<GunFeedback>(), "shellParticles", shells);

        // One press and one step fire a single round.
        StandIn.Press("Player/Attack");
        StandIn.Step();

        Assert.Equal(29, gun.AmmoMagazineCurrent);
        // Rifle damage 10 on the head is tripled: 100 - 30 = 70 on the enemy.
        Assert.Equal(100f - 10f * 3f, enemy.GetCurrentHealth(), 3);
        // The head part keeps its 50 while the enemy lives; the damage test shows parts lose
        // health only once the enemy is dead.
        Assert.Equal(50f, head.GetCurrentHp());
        // Each round costs 0.1 accuracy: 1.0 to 0.9 here, and six pellets take it to 0.4 in the
        // shotgun test.
        Assert.Equal(0.9f, gun.accuracy, 3);
        Assert.True(muzzle.enabled);
        Assert.True(audio.isPlaying);
        Assert.Equal(1, shells.particleCount);
        // Camera kick: 2 of applied recoil on X, a FOV kick offset of 2 and a running shake timer.
        Assert.Equal(2f, World.Get<float>(player, "appliedRecoilX"), 3);
        Assert.Equal(2f, World.Get<float>(player, "fovKickOffset"), 1);
        Assert.True(World.Get<float>(player, "shakeTimer") > 0f);
        // A pooled impact is activated and parented to the head it struck.
        Assert.Contains(Objects("Impact(Clone)"), o => o.activeSelf && o.transform.parent == head.transform);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void FireRateBurstAndAutoPaceTheShotsAndAccuracyRecovers()
    {
        World.Reset();
        Player(out Gun gun);
        StandIn.Press("Player/Attack");
        StandIn.Step();
        // A second press on the very next step is refused: at 2 shots per second the gun waits 0.5
        // s, so the magazine stays at 29.
        StandIn.Press("Player/Attack");
        StandIn.Step();
        Assert.Equal(29, gun.AmmoMagazineCurrent);
        Assert.False(gun.GetCanShoot());
        // After 0.7 s the muzzle light is off and accuracy has fully recovered.
        StandIn.Run(0.7f);
        Assert.False(gun.transform.Find("FirePoint/Point Light").GetComponent<Light>().enabled);
        Assert.Equal(1f, gun.accuracy, 3);
        StandIn.Press("Player/Attack");
        StandIn.Step();
        Assert.Equal(28, gun.AmmoMagazineCurrent);

        StandIn.Run(0.7f);
        // Burst of 3 at 0.1 s apart: the first round leaves on the press and the other two within
        // 0.25 s, taking the magazine from 28 to 25.
        gun.itemData.gunData.fireMode = FireMode.Burst;
        gun.itemData.gunData.burstInfo = new BurstSettings { shotsPerBurst = 3, timeBetweenShots = 0.1f };
        StandIn.Press("Player/Attack");
        StandIn.Step();
        Assert.Equal(27, gun.AmmoMagazineCurrent);
        StandIn.Run(0.25f);
        Assert.Equal(25, gun.AmmoMagazineCurrent);

        StandIn.Run(0.7f);
        // Auto at 10 rounds per second held 0.5 s fires 5 or 6 rounds from 25, and accuracy drops
        // by 0.1 a round to about 0.5.
        gun.itemData.gunData.fireMode = FireMode.Auto;
        gun.itemData.gunData.fireRate = 10f;
        StandIn.Hold("Player/Attack");
        StandIn.Run(0.5f);
        StandIn.Release("Player/Attack");
        Assert.InRange(gun.AmmoMagazineCurrent, 19, 20);
        Assert.Equal(0.5f, gun.accuracy, 1);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ShotgunVolleyCostsOneRoundAndTheFirstColliderBlocksTheShot()
    {
        World.Reset();
        Player(out Gun gun);
        // Shotgun family with 6 pellets per shot.
        gun.itemData.weaponType = WeaponType.ShotGun;
        gun.itemData.gunData.ammoShot = 6;
        EnemyBase enemy = Enemy(new Vector3(0f, 0f, 8f), out _);
        // Wall 4 m ahead, between the camera and the enemy at 8 m.
        var wall = new GameObject("Wall");
        wall.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.2f);
        wall.transform.position = new Vector3(0f, 1.5f, 4f);
        StandIn.Run(0.1f);

        StandIn.Press("Player/Attack");
        StandIn.Step();

        // The volley spends one round, every pellet stops in the wall, and 6 pellets cut accuracy
        // from 1 to 0.4.
        Assert.Equal(29, gun.AmmoMagazineCurrent);
        Assert.Equal(100f, enemy.GetCurrentHealth());
        Assert.Equal(0.4f, gun.accuracy, 3);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void DamageTakesTheSkillBonusBerserkerAndBodyPartOnceDead()
    {
        World.Reset();
        PlayerController player = Player(out Gun gun);
        EnemyBase enemy = Enemy(new Vector3(0f, 0f, 6f), out BodyPartHealth head);
        // Gun and all-damage bonuses each add 0.5; the berserker component exists but is off, so
        // its factor is 1.
        WeaponInventory.Instance.AddIncreasedDamage(IncreaseType.GunDamage, 0.5f);
        WeaponInventory.Instance.AddIncreasedDamage(IncreaseType.AllDamage, 0.5f);
        var berserker = player.gameObject.AddComponent<BerserkerManager>();
        berserker.isBerserkerActive = false;
        // 100 damage first takes the enemy from 100 to 0, so the shot lands on a dead enemy: the
        // head part goes from 50 to 30, and the enemy total is 0 - 60 = -60.
        enemy.TakeDamage(100f);
        StandIn.Run(0.1f);

        StandIn.Press("Player/Attack");
        StandIn.Step();

        // 10 x (1 + 0.5 + 0.5) x 1 (berserker off) = 20 on the head part; the enemy takes it x 3.
        Assert.Equal(30f, head.GetCurrentHp(), 3);
        Assert.Equal(-60f, enemy.GetCurrentHealth(), 3);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ShotsReachBarrelsTargetBallsAndMeshBodies()
    {
        World.Reset();
        Player(out Gun gun);
        // Fire rate 100 so a shot at one target is not held back by the wait after the previous
        // target's shot.
        gun.itemData.gunData.fireRate = 100f;
        // Barrel box at camera height 5 m ahead; after one shot its currentHealth reads 40.
        BarrelHealth barrel = Target<BarrelHealth>(new Vector3(0f, 1.7f, 5f));
        StandIn.Run(0.1f);
        StandIn.Press("Player/Attack");
        StandIn.Run(0.1f);
        Assert.Equal(40f, World.Get<float>(barrel, "currentHealth"), 3);
        // Each target is destroyed before the next is placed at the same spot.
        Object.Destroy(barrel.gameObject);

        // The hit sets aEteTiree and pushes the ball along +z; gravity is off so only the shot
        // moves it.
        BalleCible ball = Target<BalleCible>(new Vector3(0f, 1.7f, 5f));
        ball.GetComponent<Rigidbody>().useGravity = false;
        StandIn.Run(0.1f);
        StandIn.Press("Player/Attack");
        StandIn.Run(0.1f);
        Assert.True(ball.aEteTiree);
        Assert.True(ball.GetComponent<Rigidbody>().linearVelocity.z > 0f);
        Object.Destroy(ball.gameObject);

        var crate = new GameObject("Crate");
        crate.transform.position = new Vector3(0f, 1.7f, 5f);
        var body = crate.AddComponent<Rigidbody>();
        body.useGravity = false;
        // The MeshCollider sits on a child while the Rigidbody is on the parent; the +z push is
        // checked on the parent's body.
        Program.Child("Mesh", crate.transform).gameObject.AddComponent<MeshCollider>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
        StandIn.Run(0.1f);
        StandIn.Press("Player/Attack");
        StandIn.Run(0.1f);
        Assert.True(body.linearVelocity.z > 0f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void EjectedShellKicksRightAndUpAndGoesAfterItsLifetime()
    {
        World.Reset();
        var go = new GameObject("Shell");
        var body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        // Within two steps the shell moves right faster than 2 and upward; within 3 s the object
        // is destroyed, which Unity's == null reports.
        go.AddComponent<Shell>();
        StandIn.Step();
        StandIn.Step();
        Assert.True(body.linearVelocity.x > 2f);
        Assert.True(body.linearVelocity.y > 0f);
        StandIn.Run(3f);
        Assert.True(go == null);
        Assert.Empty(StandIn.Exceptions);
    }

    // "Seen when reading": the impacts of the pool destroy themselves, and the gun must go on shooting and marking.
    [Fact]
    public void PooledImpactsDestroyedByTheirLifetimeAreRemadeAndShootingGoesOn()
    {
        World.Reset();
        Player(out Gun gun);
        // A 1 m box at camera height; each of two shots is followed by 6 s, so both pooled impacts
        // end their lifetime and none stays active.
        Target<BoxCollider>(new Vector3(0f, 1.7f, 5f));
        for (int i = 0; i < 2; i++)
        {
            StandIn.Press("Player/Attack");
            StandIn.Run(6f);
        }
        Assert.Empty(Objects("Impact(Clone)").Where(o => o.activeSelf));

        // A third shot still fires, leaving 27, and exactly one active impact marks the box's
        // front face at z 4.5.
        StandIn.Press("Player/Attack");
        StandIn.Run(0.1f);
        Assert.Equal(27, gun.AmmoMagazineCurrent);
        Assert.Equal(4.5f, Assert.Single(Objects("Impact(Clone)"), o => o.activeSelf).transform.position.z, 2);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 2: "Reload" refills the magazine from the reserve of its weapon type after reloadTime.
    [Fact]
    public void ReloadRefillsTheMagazineFromTheReserveAfterReloadTime()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory inventory = WeaponInventory.Instance;
        // 50 rifle rounds in reserve, with a max of 100 in every family.
        inventory.ammoInfos = Reserve(rifle: 50);
        var heard = new List<string>();
        // The handlers record the static ammo events in order; they are removed before the asserts
        // so later tests do not add to this list.
        System.Action<int, int> magazine = (current, max) => heard.Add($"magazine {current}/{max}");
        System.Action<int, int> total = (current, max) => heard.Add($"total {current}/{max}");
        Weapon.OnMagazineAmmoChanged += magazine;
        WeaponInventory.OnTotalAmmoChanged += total;
        // The shot sends the first event, magazine 29/30.
        StandIn.Press("Player/Attack");
        StandIn.Run(0.2f);

        StandIn.Press("Player/Reload");
        // 1 s into the reload nothing has changed yet; by 1.6 s it has finished.
        StandIn.Run(1f);
        Assert.True(gun.IsReloading());
        Assert.Equal(29, gun.AmmoMagazineCurrent);
        StandIn.Run(0.6f);
        Weapon.OnMagazineAmmoChanged -= magazine;
        WeaponInventory.OnTotalAmmoChanged -= total;

        Assert.False(gun.IsReloading());
        Assert.Equal(30, gun.AmmoMagazineCurrent);
        // One round moves from reserve to magazine, and the reserve's 49/100 is announced before
        // the magazine's 30/30.
        Assert.Equal(49, inventory.ammoInfos[(int)WeaponType.Rifle].currentAmmo);
        Assert.Equal(new[] { "magazine 29/30", "total 49/100", "magazine 30/30" }, heard);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AttackOnAnEmptyMagazineReloadsWhatTheReserveHoldsAndNothingWhenItIsEmpty()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory inventory = WeaponInventory.Instance;
        // Magazine emptied with 12 in reserve.
        inventory.ammoInfos = Reserve(rifle: 12);
        gun.ammoMagazineCurrent = 0;

        // Attack on an empty magazine starts a reload instead of firing; it moves all 12 left,
        // short of the 30 capacity.
        StandIn.Press("Player/Attack");
        StandIn.Step();
        Assert.True(gun.IsReloading());
        StandIn.Run(1.6f);
        Assert.Equal(12, gun.AmmoMagazineCurrent);
        Assert.Equal(0, inventory.GetCurrentAmmo(WeaponType.Rifle));

        // With both empty, Attack neither fires nor reloads.
        gun.ammoMagazineCurrent = 0;
        StandIn.Press("Player/Attack");
        StandIn.Step();
        Assert.False(gun.IsReloading());
        Assert.Equal(0, gun.AmmoMagazineCurrent);

        // A full magazine refuses Reload even with rounds in reserve.
        inventory.ammoInfos = Reserve(rifle: 12);
        gun.ammoMagazineCurrent = 30;
        StandIn.Press("Player/Reload");
        StandIn.Step();
        Assert.False(gun.IsReloading());
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 3: "MeleeAttack" swings; the enemy in the melee collider takes the melee damage with its bonus.
    [Fact]
    public void MeleeSwingDamagesTheEnemyInTheColliderAndWaitsItsDelay()
    {
        World.Reset();
        Player(out Gun gun);
        Collider melee = MeleeCollider(WeaponInventory.Instance);
        // Damage 20, timed by a 0.3 s wait before the hit and 0.5 s between swings, as the steps
        // below show; the 0.5 melee bonus makes the hit 30.
        gun.itemData.meleeData = new MeleeData(20, 0.3f, 0.5f);
        WeaponInventory.Instance.AddIncreasedDamage(IncreaseType.MeleeDamage, 0.5f);
        // Enemy 1.2 m ahead, inside the melee box that reaches from 0.5 to 1.5 m in front of the
        // holder.
        EnemyBase enemy = Enemy(new Vector3(0f, 0f, 1.2f), out _);
        BloodFX();
        StandIn.Run(0.1f);

        StandIn.Press("Player/MeleeAttack");
        StandIn.Step();
        // The collider is on right after the press and off after 0.35 s, past the 0.3 s wait; the
        // hit spawns one blood effect and clears the recorded enemy.
        Assert.True(melee.gameObject.activeSelf);
        StandIn.Run(0.35f);

        Assert.Empty(StandIn.Exceptions);
        Assert.Equal(100f - 20f * 1.5f, enemy.GetCurrentHealth(), 3);
        Assert.False(melee.gameObject.activeSelf);
        Assert.Single(Objects("Blood(Clone)"));
        Assert.Null(WeaponInventory.Instance.currentEnemyInMeleeCollider);

        // Pressed 0.35 s after the first swing, inside the 0.5 s delay, so it is refused and
        // health stays 70.
        StandIn.Press("Player/MeleeAttack");
        StandIn.Run(0.5f);
        Assert.Equal(70f, enemy.GetCurrentHealth(), 3);
        // About 0.85 s after the first swing a new swing is allowed: 70 - 30 = 40.
        StandIn.Press("Player/MeleeAttack");
        StandIn.Run(0.4f);
        Assert.Equal(40f, enemy.GetCurrentHealth(), 3);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void MeleeWeaponSwingsOnAttackAndFindsTheEnemyByOverlap()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory inventory = WeaponInventory.Instance;
        Collider melee = MeleeCollider(inventory);
        MeleeWeapon knife = Knife(inventory, 0);
        // The knife in slot 0 becomes the held weapon in place of the gun.
        gun.gameObject.SetActive(false);
        knife.gameObject.SetActive(true);
        EnemyBase enemy = Enemy(new Vector3(0f, 0f, 1.2f), out _);
        // The trigger never reports this enemy (its layer is left out of the collider's contacts): only the overlap finds it.
        melee.excludeLayers = LayerMask.GetMask("Enemy");
        StandIn.Run(0.1f);

        // With a melee weapon held, Attack swings it; knife damage 20 with no melee bonus leaves
        // 80.
        StandIn.Press("Player/Attack");
        StandIn.Run(0.35f);

        Assert.Empty(StandIn.Exceptions);
        Assert.Equal(80f, enemy.GetCurrentHealth(), 3);
    }

    // A swing at nothing must not leave the collider on to record an enemy for a later swing.
    [Fact]
    public void ASwingAtNothingLeavesNoEnemyForTheNextSwing()
    {
        World.Reset();
        Player(out Gun gun);
        MeleeCollider(WeaponInventory.Instance);
        gun.itemData.meleeData = new MeleeData(20, 0.3f, 0.5f);
        StandIn.Run(0.1f);
        // The first swing meets no one and runs its whole course.
        StandIn.Press("Player/MeleeAttack");
        StandIn.Run(1f);

        // The enemy stands in the swing's reach for 0.1 s between swings and is then moved 8 m
        // away, so the next swing lands on nothing and health stays 100.
        EnemyBase enemy = Enemy(new Vector3(0f, 0f, 1.2f), out _);
        StandIn.Run(0.1f);
        enemy.transform.position = new Vector3(0f, 0f, 8f);
        StandIn.Press("Player/MeleeAttack");
        StandIn.Run(0.35f);
        Assert.Equal(100f, enemy.GetCurrentHealth(), 3);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AWeaponHiddenMidSwingSwingsAgainOnceShown()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory inventory = WeaponInventory.Instance;
        MeleeCollider(inventory);
        gun.itemData.meleeData = new MeleeData(20, 0.3f, 0.5f);
        EnemyBase enemy = Enemy(new Vector3(0f, 0f, 1.2f), out _);
        StandIn.Run(0.1f);

        // Hiding all weapons one step in cuts the swing off before its 0.3 s hit, and they stay
        // hidden for 1 s.
        StandIn.Press("Player/MeleeAttack");
        StandIn.Step();
        inventory.DisableAllWeapon();
        StandIn.Run(1f);
        inventory.EnableCurrentWeapon();
        StandIn.Step();
        // Once shown again, the next press swings and hits for the full 20.
        StandIn.Press("Player/MeleeAttack");
        StandIn.Run(0.35f);
        Assert.Equal(80f, enemy.GetCurrentHealth(), 3);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 4: "SwitchWeapon" up and down; only the current slot is active, the hands, aim and HUD follow it.
    [Fact]
    public void SwitchingShowsOnlyTheCurrentWeaponAndMovesHandsAimAndAmmoHud()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory inventory = WeaponInventory.Instance;
        MeleeWeapon knife = Knife(inventory, 1);
        TwoBoneIKConstraint rightArm = Hands(inventory);
        var hud = Hud(out GameObject ammoHud, out GameObject meleeHud);
        WeaponMovement movement = inventory.GetComponent<WeaponMovement>();
        StandIn.Run(0.1f);

        // +1 on the switch axis moves from slot 0 to the knife in slot 1: the right arm targets
        // the knife's grip, aiming is disabled and the HUD shows the melee panel.
        StandIn.Press("Player/SwitchWeapon", new Vector2(0f, 1f));
        StandIn.Step();
        Assert.False(gun.gameObject.activeSelf);
        Assert.True(knife.gameObject.activeSelf);
        Assert.Same(knife.transform.Find("ForRig/TR Arm"), rightArm.data.target);
        Assert.False(movement.canAim);
        Assert.False(ammoHud.activeSelf);
        Assert.True(meleeHud.activeSelf);

        // -1 returns to the gun in slot 0, and the hands, aim and HUD follow back.
        StandIn.Press("Player/SwitchWeapon", new Vector2(0f, -1f));
        StandIn.Step();
        Assert.True(gun.gameObject.activeSelf);
        Assert.False(knife.gameObject.activeSelf);
        Assert.Same(gun.transform.Find("ForRig/TR Arm"), rightArm.data.target);
        Assert.True(movement.canAim);
        Assert.True(ammoHud.activeSelf);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void SwitchingSkipsEmptySlotsAndWaitsForTheReloadToEnd()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory inventory = WeaponInventory.Instance;
        // The knife in slot 2 leaves slot 1 empty.
        MeleeWeapon knife = Knife(inventory, 2);
        Hands(inventory);
        Hud(out _, out _);
        inventory.ammoInfos = Reserve(rifle: 50);
        gun.ammoMagazineCurrent = 10;
        StandIn.Run(0.1f);

        // A switch asked for during the reload is ignored, and the gun stays out.
        StandIn.Press("Player/Reload");
        StandIn.Step();
        StandIn.Press("Player/SwitchWeapon", new Vector2(0f, -1f));
        StandIn.Step();
        Assert.True(gun.gameObject.activeSelf);

        // After the reload, switching down lands on the knife at index 2 and never on empty slot
        // 1.
        StandIn.Run(1.6f);
        StandIn.Press("Player/SwitchWeapon", new Vector2(0f, -1f));
        StandIn.Step();
        Assert.True(knife.gameObject.activeSelf);
        Assert.Equal(2, World.Get<int>(inventory, "currentWeaponIndex"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void DroppingTheWeaponOfAnotherSlotKeepsTheHeldOne()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory inventory = WeaponInventory.Instance;
        MeleeWeapon knife = Knife(inventory, 1);
        Knife(inventory, 2);
        Hud(out _, out _);
        // Holding the knife in slot 1, removing slot 2 leaves slot 1 held, the gun hidden and the
        // current item data the knife's.
        StandIn.Press("Player/SwitchWeapon", new Vector2(0f, 1f));
        StandIn.Step();

        inventory.RemoveWeapon(2);
        StandIn.Step();
        Assert.True(knife.gameObject.activeSelf);
        Assert.False(gun.gameObject.activeSelf);
        Assert.Same(knife.itemData, inventory.GetItemDataCurrentWeapon());
        Assert.Empty(StandIn.Exceptions);
    }

    // Diving, a grab or the workshop hide the weapons mid-reload: the reload is not done, and the gun comes back usable.
    [Fact]
    public void AGunHiddenMidReloadComesBackAbleToFireAndReload()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory inventory = WeaponInventory.Instance;
        inventory.ammoInfos = Reserve(rifle: 50);
        gun.ammoMagazineCurrent = 10;
        StandIn.Run(0.1f);

        // Hidden 0.5 s into the reload and kept hidden 2 s, longer than the reload, the magazine
        // stays at 10.
        StandIn.Press("Player/Reload");
        StandIn.Run(0.5f);
        inventory.DisableAllWeapon();
        StandIn.Run(2f);
        inventory.EnableCurrentWeapon();
        StandIn.Step();
        Assert.Equal(10, gun.AmmoMagazineCurrent);

        // Shown again, the gun fires (9 left) and a fresh reload fills it to 30 from the 50 in
        // reserve.
        StandIn.Press("Player/Attack");
        StandIn.Run(0.2f);
        Assert.Equal(9, gun.AmmoMagazineCurrent);
        StandIn.Press("Player/Reload");
        StandIn.Run(2f);
        Assert.Equal(30, gun.AmmoMagazineCurrent);
    }

    // With a melee weapon in hand the player does not aim, even if Aim was held when the gun went away.
    [Fact]
    public void SwitchingToAMeleeWeaponWhileAimingEndsTheAim()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory inventory = WeaponInventory.Instance;
        Knife(inventory, 1);
        Hud(out _, out _);
        WeaponMovement movement = inventory.GetComponent<WeaponMovement>();
        // Aim is held before the switch; after switching to the knife and releasing, isAiming is
        // false.
        StandIn.Hold("Player/Aim");
        StandIn.Run(0.2f);
        Assert.True(movement.isAiming);

        StandIn.Press("Player/SwitchWeapon", new Vector2(0f, 1f));
        StandIn.Step();
        StandIn.Release("Player/Aim");
        StandIn.Run(0.2f);
        Assert.False(movement.isAiming);
    }

    [Fact]
    public void WeaponsAndReserveSurviveASceneLoad()
    {
        World.Reset();
        // First scene load: a reserve of 40 and a world model for the rifle item are set before
        // the second load.
        Gun gun = Scene();
        StandIn.Run(0.5f);
        WeaponInventory.Instance.ammoInfos = Reserve(rifle: 40);
        ItemData rifle = gun.itemData;
        rifle.model = RifleModel();

        gun = Scene();
        StandIn.Run(0.5f);

        WeaponInventory inventory = WeaponInventory.Instance;
        // The kept item is the same instance. The held weapon is a new object rather than the
        // model: active, without the pickup and collider the model carries, and with a full
        // magazine. The reserve of 40 survives.
        Assert.Same(rifle, inventory.GetItemDataCurrentWeapon());
        Assert.NotSame(rifle.model, gun.gameObject);
        Assert.Equal(40, inventory.GetCurrentAmmo(WeaponType.Rifle));
        Weapon held = inventory.weapons[0];
        Assert.True(held.gameObject.activeInHierarchy);
        Assert.Null(held.GetComponent<WeaponPickup>());
        Assert.Null(held.GetComponent<Collider>());
        Assert.Equal(30, held.AmmoMagazineCurrent);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AnInventoryGoneWithItsSceneNoLongerHearsSwitchWeapon()
    {
        World.Reset();
        // The first scene's inventory is kept to check that it stays at index 0 after the switch,
        // so only the new one responds.
        Scene().itemData.model = RifleModel();
        StandIn.Run(0.5f);
        WeaponInventory old = WeaponInventory.Instance;
        Scene();
        StandIn.Run(0.5f);

        StandIn.Press("Player/SwitchWeapon", new Vector2(0f, 1f));
        StandIn.Step();
        Assert.Equal(0, World.Get<int>(old, "currentWeaponIndex"));
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 5 (the free-slot case runs through PlayerInteract below): with the slots full the weapon goes into the
    // Inventory, and with that full too the pickup stays.
    [Fact]
    public void WeaponPickupWithFullSlotsGoesToTheInventoryThenStays()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory inventory = WeaponInventory.Instance;
        // Slots 1 and 2 both point at the gun, leaving no free weapon slot.
        inventory.weapons[1] = inventory.weapons[2] = gun;
        var bag = new GameObject("Inventory").AddComponent<Inventory>();

        // The first pickup goes into bag slot 0 and its object is destroyed.
        WeaponPickup first = Pickup(gun.itemData);
        first.Interact(bag);
        StandIn.Step();
        Assert.Same(gun.itemData, bag.GetItem(0));
        Assert.True(first == null);

        // The bag is filled to capacity from slot 1 on; the second pickup has nowhere to go and
        // stays.
        for (int i = 1; i < bag.GetCapacity(); i++) bag.AddItem(gun.itemData);
        WeaponPickup second = Pickup(gun.itemData);
        second.Interact(bag);
        StandIn.Step();
        Assert.True(second != null);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AmmoBoxFillsEachReserveUpToItsMaxAndGoesOnceEmpty()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory inventory = WeaponInventory.Instance;
        // Rifle reserve 80 of 100 and a box holding 30, 5 and 0 rounds; root is the object
        // destroyed once the box is spent.
        inventory.ammoInfos = Reserve(rifle: 80);
        var box = new GameObject("AmmoBox");
        var pickup = box.AddComponent<AmmoPickup>();
        World.Set(pickup, "ammo", new[] { 30, 5, 0 });
        World.Set(pickup, "root", box);

        // The 30 tops the rifle up by 20 to its max, leaving 10; the 5 goes whole to the pistol;
        // the box remains.
        pickup.Interact(null);
        StandIn.Step();
        Assert.Equal(100, inventory.GetCurrentAmmo(WeaponType.Rifle));
        Assert.Equal(5, inventory.GetCurrentAmmo(WeaponType.Pistol));
        Assert.Equal(new[] { 10, 0, 0 }, World.Get<int[]>(pickup, "ammo"));
        Assert.True(box != null);

        // With the rifle empty, the last 10 go in and the emptied box is destroyed.
        inventory.ammoInfos[(int)WeaponType.Rifle].currentAmmo = 0;
        pickup.Interact(null);
        StandIn.Step();
        Assert.Equal(10, inventory.GetCurrentAmmo(WeaponType.Rifle));
        Assert.True(box == null);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 6: GenerateRandom(type) copies a template of that family and rolls its stats within the ranges.
    [Fact]
    public void RandomWeaponRollsItsStatsWithinTheTemplateRanges()
    {
        World.Reset();
        var generator = new GameObject("Generator").AddComponent<GenerateRandomWeapon>();
        // Template with fixed data plus the ranges every rolled stat must fall in.
        ItemData template = ScriptableObject.CreateInstance<ItemData>();
        template.itemName = "Rifle";
        template.weaponType = WeaponType.Rifle;
        template.gunData = new GunData(10f, FireMode.Single, new BurstSettings(), 1.5f, 5f, 30);
        template.gunDataRange = new GunDataRange
        {
            rangeDamage = new RandomRangeStat(20f, 30f),
            rangeFireMode = new[] { FireMode.Burst },
            rangeBurstInfo = new BurstSettings { rangeShotsPerBurst = new RandomRangeStat(3f, 3.9f), rangeTimeBetweenShots = new RandomRangeStat(0.1f, 0.2f) },
            rangeFireRate = new RandomRangeStat(4f, 8f),
            rangeAmmoMagazineMax = new RandomRangeStat(20f, 40f),
            rangeAmmoShot = new RandomRangeStat(1f, 1.9f),
        };
        template.meleeData = new MeleeData(5, 0.2f, 0.4f);
        template.meleeDataRange = new MeleeDataRange { rangeMeleeDamage = new RandomRangeStat(10f, 15f), rangeDurationBeforeDoDamage = new RandomRangeStat(0.1f, 0.3f), rangeDelayBetweenSwings = new RandomRangeStat(0.5f, 1f) };
        generator.rifleWeapon = new[] { template };

        // Index 1 selects rifleWeapon; 5 matches no family and returns null.
        ItemData data = generator.GenerateRandom(1);

        // The result is a copy, and the template keeps damage 10 and melee damage 5. Damage rolls
        // a whole number. Rolls of 3 to 3.9 for shotsPerBurst and 1 to 1.9 for ammoShot end as 3
        // and 1. reloadTime is kept. The burst magazine comes out a multiple of 3 between 18 and
        // 42, just past the 20 to 40 range as rounding to threes allows.
        Assert.NotSame(template, data);
        Assert.Equal("Rifle", data.itemName);
        Assert.Equal(WeaponType.Rifle, data.weaponType);
        Assert.Equal(FireMode.Burst, data.gunData.fireMode);
        Assert.InRange(data.gunData.damage, 20f, 30f);
        Assert.Equal(0f, data.gunData.damage % 1f);
        Assert.Equal(3, data.gunData.burstInfo.shotsPerBurst);
        Assert.InRange(data.gunData.burstInfo.timeBetweenShots, 0.1f, 0.2f);
        Assert.InRange(data.gunData.fireRate, 4f, 8f);
        Assert.Equal(1, data.gunData.ammoShot);
        Assert.InRange(data.gunData.ammoMagazineMax, 18, 42);
        Assert.Equal(0, data.gunData.ammoMagazineMax % 3);
        Assert.Equal(1.5f, data.gunData.reloadTime);
        Assert.InRange(data.meleeData.meleeDamage, 10, 15);
        Assert.InRange(data.meleeData.delayBetweenSwings, 0.5f, 1f);
        Assert.Equal(10f, template.gunData.damage);
        Assert.Equal(5, template.meleeData.meleeDamage);
        Assert.Null(generator.GenerateRandom(5));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void RandomAutoMagazineRoundsToFivesAndAMeleeRollsOnlyMeleeValues()
    {
        World.Reset();
        var generator = new GameObject("Generator").AddComponent<GenerateRandomWeapon>();
        ItemData template = ScriptableObject.CreateInstance<ItemData>();
        // A bare template: only the fire mode, magazine range and melee damage range are set, and
        // the same template serves every family.
        template.gunData = new GunData(10f, FireMode.Single, new BurstSettings(), 1.5f, 5f, 30);
        template.gunDataRange.rangeFireMode = new[] { FireMode.Auto };
        template.gunDataRange.rangeAmmoMagazineMax = new RandomRangeStat(23f, 23.5f);
        template.meleeDataRange.rangeMeleeDamage = new RandomRangeStat(10f, 10f);
        generator.meleeWeapon = generator.rifleWeapon = generator.pistolWeapon = generator.shotGunWeapon = new[] { template };

        // Auto fire: a magazine rolled between 23 and 23.5 ends at 25, the nearest multiple of
        // five.
        Assert.Equal(25, generator.GenerateRandom(3).gunData.ammoMagazineMax);
        // Family 0 keeps the template's magazine of 30 and rolls only melee damage, 10 from a 10
        // to 10 range.
        ItemData melee = generator.GenerateRandom(0);
        Assert.Equal(30, melee.gunData.ammoMagazineMax);
        Assert.Equal(10, melee.meleeData.meleeDamage);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 8: a bullet impact snaps to the surface behind it and spawns the effects of that surface.
    [Fact]
    public void BulletImpactSnapsToTheSurfaceAndSpawnsItsEffects()
    {
        World.Reset();
        // Steel plate 1 m thick at z 5, front face at z 4.5; the impact starts 0.3 m before it,
        // facing back toward the shooter.
        var plate = new GameObject("Plate") { tag = "Steel" };
        plate.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 1f);
        plate.transform.position = new Vector3(0f, 1f, 5f);
        BulletImpact impact = Impact(new Vector3(0f, 1f, 4.2f), Quaternion.LookRotation(Vector3.back));

        StandIn.Step();

        // It snaps to 0.001 in front of the face and turns to face into the surface.
        Assert.Equal(4.499f, impact.transform.position.z, 3);
        Assert.Equal(Vector3.forward, impact.transform.forward);
        // The Steel tag selects metal: a decal parented to the plate, sparks and a playing audio
        // source, and no dust.
        GameObject decal = Assert.Single(Objects("Metal Decal(Clone)"));
        Assert.Same(plate.transform, decal.transform.parent);
        Assert.Single(Objects("Metal Sparks(Clone)"));
        Assert.True(Assert.Single(Objects("ImpactAudio")).GetComponent<AudioSource>().isPlaying);
        Assert.Empty(Objects("Dust(Clone)"));

        // After 5.1 s the impact and its decal are gone.
        StandIn.Run(5.1f);
        Assert.True(impact == null);
        Assert.Empty(Objects("Metal Decal(Clone)"));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void BulletImpactReadsTheMaterialRipplesWaterAndGoesAtOnceWithNoSurface()
    {
        World.Reset();
        var pool = new GameObject("Pool");
        pool.AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 10f);
        // Water is recognised by a material named Water_Surface on the renderer.
        pool.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Water_Surface" };
        ParticleSystem ripples = Program.Child("Ripples", pool.transform).gameObject.AddComponent<ParticleSystem>();
        World.Set(pool.AddComponent<EmitWaterParticle>(), "ripple", ripples);
        // One impact 0.2 m above the pool's 0.5 top face, another high above with no surface
        // within reach.
        BulletImpact splash = Impact(new Vector3(0f, 0.7f, 0f), Quaternion.LookRotation(Vector3.up));
        BulletImpact lost = Impact(new Vector3(0f, 30f, 0f), Quaternion.LookRotation(Vector3.up));

        StandIn.Step();

        // The water impact snaps 0.001 above the top face and spawns a splash and one ripple
        // through the pool's emitter; the lost impact is destroyed at once.
        Assert.Equal(0.501f, splash.transform.position.y, 3);
        Assert.Single(Objects("Splash(Clone)"));
        Assert.Equal(1, ripples.particleCount);
        Assert.True(lost == null);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 9: "Aim" held and the player's state move the weapon; the hands' IK goals follow their targets.
    [Fact]
    public void AimingEasesTheWeaponToTheGunsAimPoseAndRecoilAddsOnTop()
    {
        World.Reset();
        PlayerController player = Player(out Gun gun);
        WeaponMovement movement = WeaponInventory.Instance.GetComponent<WeaponMovement>();
        // Rest pose, captured after Player's 0.5 s start.
        Vector3 rest = movement.weaponParent.localPosition;

        StandIn.Hold("Player/Aim");
        // One second of holding Aim eases the weapon to within 1 cm of the gun's aimPosition; one
        // second after release it is back at rest.
        StandIn.Run(1f);
        Assert.True(movement.isAiming);
        Assert.True(Vector3.Distance(gun.aimPosition, movement.weaponParent.localPosition) < 0.01f);
        StandIn.Release("Player/Aim");
        StandIn.Run(1f);
        Assert.False(movement.isAiming);
        Assert.True(Vector3.Distance(rest, movement.weaponParent.localPosition) < 0.01f);

        // Crouching eases it to crouchPosition the same way.
        StandIn.Hold("Player/Crouch");
        StandIn.Run(1f);
        Assert.True(player.isCrouched);
        Assert.True(Vector3.Distance(movement.crouchPosition, movement.weaponParent.localPosition) < 0.01f);
        StandIn.Release("Player/Crouch");
        StandIn.Run(1f);

        // Recoil pulls the weapon more than 5 mm back along z within one step.
        movement.ApplyWeaponRecoil(0.1f, 5f);
        StandIn.Step();
        Assert.True(movement.weaponParent.localPosition.z < rest.z - 0.005f);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void ReloadStopsAimingAndWalkingBobsTheWeapon()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponMovement movement = WeaponInventory.Instance.GetComponent<WeaponMovement>();
        WeaponInventory.Instance.ammoInfos = Reserve(rifle: 50);
        gun.ammoMagazineCurrent = 10;
        Vector3 rest = movement.weaponParent.localPosition;

        // Reload with Aim held: aiming is off during the reload and comes back after it, about 1.7
        // s in, without a new press.
        StandIn.Hold("Player/Aim");
        StandIn.Press("Player/Reload");
        StandIn.Run(0.5f);
        Assert.False(movement.isAiming);
        StandIn.Run(1.2f);
        Assert.True(movement.isAiming);
        StandIn.Release("Player/Aim");

        // Walking bobs the weapon: its sideways offset differs between two samples 0.3 s apart.
        StandIn.Hold("Player/Move", new Vector2(0f, 1f));
        StandIn.Run(1f);
        float side = movement.weaponParent.localPosition.x - rest.x;
        StandIn.Run(0.3f);
        Assert.NotEqual(side, movement.weaponParent.localPosition.x - rest.x, 3);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void WeaponIkSetsTheHandGoalsOnTheTargetsEachFrame()
    {
        World.Reset();
        var body = new GameObject("Body");
        Animator animator = body.AddComponent<Animator>();
        // WeaponIK sits beside the Animator, so its IK pass writes that animator's goals.
        var ik = body.AddComponent<WeaponIK>();
        ik.leftHandTarget = Program.Child("Left", body.transform);
        ik.rightHandTarget = Program.Child("Right", body.transform);
        ik.ikWeight = 0.5f;
        StandIn.Step();

        // The right-hand goal takes the target's new position on the next step, and each goal's
        // weight is the ikWeight of 0.5.
        ik.rightHandTarget.position = new Vector3(1f, 2f, 3f);
        StandIn.Step();

        Assert.Equal(new Vector3(1f, 2f, 3f), World.Get<Vector3[]>(animator, "ikPositions")[(int)AvatarIKGoal.RightHand]);
        Assert.Equal(0.5f, World.Get<float[]>(animator, "ikPositionWeights")[(int)AvatarIKGoal.LeftHand]);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 7: the ammo events drive the magazine ("D2") and reserve ("D3") counters.
    [Fact]
    public void AmmoHudShowsTheMagazineAndTheReserveOfTheHeldWeapon()
    {
        World.Reset();
        Player(out Gun gun);
        WeaponInventory.Instance.ammoInfos = Reserve(rifle: 50);
        // Magazine shown with two digits and reserve with three: 30 and 050.
        TextMeshProUGUI magazine = AmmoText(AmmoType.Magazine);
        TextMeshProUGUI reserve = AmmoText(AmmoType.Total);
        StandIn.Step();
        Assert.Equal("30", magazine.text);
        Assert.Equal("050", reserve.text);

        StandIn.Press("Player/Attack");
        StandIn.Step();
        Assert.Equal("29", magazine.text);
        // With the magazine forced to 7, the reload takes 23 from the 50, showing 30 and 027.
        gun.ammoMagazineCurrent = 7;
        StandIn.Press("Player/Reload");
        StandIn.Run(1.6f);
        Assert.Equal("30", magazine.text);
        Assert.Equal("027", reserve.text);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AmmoHudStartsAtZeroWithNoWeaponHeld()
    {
        World.Reset();
        Player(out _);
        // With slot 0 emptied, the counters read zero in their own widths.
        WeaponInventory.Instance.weapons[0] = null;
        TextMeshProUGUI magazine = AmmoText(AmmoType.Magazine);
        TextMeshProUGUI reserve = AmmoText(AmmoType.Total);
        StandIn.Step();
        Assert.Equal("00", magazine.text);
        Assert.Equal("000", reserve.text);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 7 with job 5: looking at a weapon pickup shows its info against the held weapon; Interact takes it.
    [Fact]
    public void LookingAtAPickupShowsItsInfoAndInteractTakesItIntoAFreeSlot()
    {
        World.Reset();
        PlayerController player = Player(out Gun gun);
        PlayerUI hud = Hud(out _, out _);
        UiInfoWeapon info = InfoPanel(hud);
        // PlayerInteract on the camera, hitting every layer, with its own bag.
        var interact = player.cameraTransform.gameObject.AddComponent<PlayerInteract>();
        interact.interactableLayerMask = ~0;
        World.Set(interact, "Inventory", new GameObject("Inventory").AddComponent<Inventory>());
        ItemData shotgun = ScriptableObject.CreateInstance<ItemData>();
        shotgun.itemName = "Shotgun";
        shotgun.weaponType = WeaponType.ShotGun;
        // Damage 8, reload 2 s, fire rate 1.5, magazine 30 and 6 pellets.
        shotgun.gunData = new GunData(8f, FireMode.Single, new BurstSettings(), 2f, 1.5f, 30) { ammoShot = 6 };
        shotgun.model = RifleModel();
        // Pickup 2 m ahead at camera height, with a collider for the look ray.
        WeaponPickup pickup = Pickup(shotgun);
        pickup.transform.position = new Vector3(0f, 1.7f, 2f);
        pickup.gameObject.AddComponent<BoxCollider>();
        StandIn.Run(0.1f);

        Assert.True(info.isShowingInfo);
        // DPS is 8 x 1.5 = 12.0, without the pellets; damage shows as 8 x6; fire rate is given to
        // two decimals.
        Assert.Equal(new[] { "Shotgun", "ShotGun", "12.0Dps", "8 x6", "1.50", "30" }, Texts(info));
        // Against the held rifle (damage 10, fire rate 2): DPS 12 against 20 is less, 8 x 6 = 48
        // against 10 is more, 1.5 against 2 is less, and 30 against 30 is equal.
        Assert.Equal(new[] { "less", "more", "less", "equal" }, Marks(info));

        // Interact stores the shotgun in free slot 1, inactive behind the held gun, destroys the
        // pickup and hides the panel.
        StandIn.Press("Player/Interact");
        StandIn.Run(0.1f);
        Assert.Same(shotgun, WeaponInventory.Instance.weapons[1].itemData);
        Assert.False(WeaponInventory.Instance.weapons[1].gameObject.activeSelf);
        Assert.True(pickup == null);
        Assert.False(info.isShowingInfo);

        // With null in place of the compared weapon, every mark is made fully transparent.
        info.SetInfo(shotgun, null, Vector3.zero);
        Assert.All(new[] { "imageMoreLessDps", "imageMoreLessDamage", "imageMoreLessFireRate", "imageMoreLessMagSize" }, name => Assert.Equal(0f, World.Get<Image>(info, name).color.a));
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 7: the crosshair's branches spread as the gun's accuracy drops and close as it recovers.
    [Fact]
    public void CrosshairBranchesSpreadWithInaccuracyAndClose()
    {
        World.Reset();
        Player(out Gun gun);
        // Fire rate 100 lets three presses 0.05 s apart each fire.
        gun.itemData.gunData.fireRate = 100f;
        var crossHair = new GameObject("CrossHair").AddComponent<CrossHair>();
        RectTransform left = Program.Child("Left", crossHair.transform).gameObject.AddComponent<RectTransform>();
        World.Set(crossHair, "left", left);
        World.Set(crossHair, "canvaGroup", crossHair.gameObject.AddComponent<CanvasGroup>());
        // At full accuracy the left branch rests at -8 and the group is invisible.
        StandIn.Run(0.2f);
        Assert.Equal(-8f, left.anchoredPosition.x, 1);
        Assert.Equal(0f, crossHair.GetComponent<CanvasGroup>().alpha, 2);

        // Three rounds take accuracy to about 0.7: -8 - 40 x 0.3 = -20, within -21 to -17, and the
        // crosshair fades in.
        for (int i = 0; i < 3; i++)
        {
            StandIn.Press("Player/Attack");
            StandIn.Run(0.05f);
        }
        StandIn.Run(0.1f);
        Assert.InRange(left.anchoredPosition.x, -21f, -17f);
        Assert.True(crossHair.GetComponent<CanvasGroup>().alpha > 0.3f);

        // 1.5 s later accuracy is back and the branch rests at -8 again.
        StandIn.Run(1.5f);
        Assert.Equal(-8f, left.anchoredPosition.x, 1);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void CrosshairFollowsTheGunOfAPlayerWithNoSwimming()
    {
        World.Reset();
        // World.Player adds no SwimmingController, yet the branch still follows the gun's accuracy
        // as -8 - 40 x (1 - accuracy).
        World.Player(out Gun gun);
        var crossHair = new GameObject("CrossHair").AddComponent<CrossHair>();
        RectTransform left = Program.Child("Left", crossHair.transform).gameObject.AddComponent<RectTransform>();
        World.Set(crossHair, "left", left);
        World.Set(crossHair, "canvaGroup", crossHair.gameObject.AddComponent<CanvasGroup>());
        StandIn.Run(1f);
        Assert.Equal(-8f - 40f * (1f - gun.accuracy), left.anchoredPosition.x, 1);
        Assert.Empty(StandIn.Exceptions);
    }

    // Job 10: aim assist zooms in slow motion on a detected enemy; the seeker bullet flies to the chosen part.
    [Fact]
    public void AimAssistZoomsOnTheTargetAndTheSeekerBulletHitsTheChosenPart()
    {
        World.Reset();
        PlayerController player = Player(out Gun gun);
        Hud(out _, out _);
        // Two enemies, 6 m ahead and at (3, 0, 9), both detected; the near one's body and head are
        // listed for cycling.
        EnemyBase near = Enemy(new Vector3(0f, 0f, 6f), out BodyPartHealth head);
        EnemyBase far = Enemy(new Vector3(3f, 0f, 9f), out _);
        TargetingSystem targeting = player.GetComponent<TargetingSystem>();
        targeting.bodyParts = new List<Transform> { near.GetBody(), near.GetHead() };
        StandIn.Run(0.1f);
        Assert.Equal(2, player.GetComponent<CameraDetection>().detectedTargets.Count);

        // Aim assist starts the zoom: time runs at ZoomTimeScale, the zoom camera replaces the
        // player's, the player UI hides and the body is tracked first.
        StandIn.Press("Player/AimAssist");
        StandIn.Step();
        Assert.True(targeting.isZooming);
        Assert.Equal(TargetingSystem.ZoomTimeScale, Time.timeScale);
        Assert.True(targeting.newCam.gameObject.activeSelf);
        Assert.False(player.vCam.gameObject.activeSelf);
        Assert.False(GameManager.Instance.playerUI.activeSelf);
        Assert.Same(near.GetBody(), targeting.newCam.Target.TrackingTarget);

        // After SwitchWatchMenu, SwapBodyParts +1 moves the tracked part from body to head.
        StandIn.Press("Player/SwitchWatchMenu", new Vector2(0f, 1f));
        StandIn.Step();
        StandIn.Press("Player/SwapBodyParts", new Vector2(0f, 1f));
        StandIn.Step();
        Assert.Same(near.GetHead(), targeting.newCam.Target.TrackingTarget);

        // Attack in the zoom fires the seeker bullet: the near enemy dies, the far one is
        // untouched, time returns to 1 and the magazine is not used.
        StandIn.Press("Player/Attack");
        StandIn.Run(0.5f);
        Assert.False(near.IsAlive());
        Assert.Equal(100f, far.GetCurrentHealth());
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(30, gun.AmmoMagazineCurrent);

        // A second later the zoom is fully undone: cameras and hands restored, no seeker bullet
        // left and no QTE.
        StandIn.Run(1f);
        Assert.False(targeting.isZooming);
        Assert.False(targeting.isActive);
        Assert.False(targeting.newCam.gameObject.activeSelf);
        Assert.True(player.vCam.gameObject.activeSelf);
        Assert.True(player.cameraTransform.Find("Hands").gameObject.activeSelf);
        Assert.Empty(Objects("Seeker Bullet(Clone)"));
        Assert.False(player.IsInQTE());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AimAssistPressedAgainEndsTheZoomOnceTheEnemyHasLeftTheView()
    {
        World.Reset();
        PlayerController player = Player(out _);
        Hud(out _, out _);
        EnemyBase enemy = Enemy(new Vector3(0f, 0f, 6f), out _);
        TargetingSystem targeting = player.GetComponent<TargetingSystem>();
        StandIn.Run(0.1f);
        StandIn.Press("Player/AimAssist");
        StandIn.Step();
        Assert.True(targeting.isZooming);

        // With the target moved behind the player, a second AimAssist press ends the zoom and
        // restores time and camera.
        enemy.transform.position = new Vector3(0f, 0f, -6f);
        StandIn.Step();
        StandIn.Press("Player/AimAssist");
        StandIn.Step();
        Assert.False(targeting.isZooming);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(player.vCam.gameObject.activeSelf);
        Assert.False(player.IsInQTE());
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void AimAssistTracksTheOtherEnemysHeadWhenTheTargetLeavesTheView()
    {
        World.Reset();
        PlayerController player = Player(out _);
        Hud(out _, out _);
        EnemyBase a = Enemy(new Vector3(-1.5f, 0f, 6f), out _);
        EnemyBase b = Enemy(new Vector3(1.5f, 0f, 6f), out _);
        TargetingSystem targeting = player.GetComponent<TargetingSystem>();
        StandIn.Run(0.1f);
        StandIn.Press("Player/AimAssist");
        StandIn.Step();
        // With no bodyParts set, the zoom tracks a head; other is whichever enemy it is not
        // tracking.
        EnemyBase other = targeting.newCam.Target.TrackingTarget == a.GetHead() ? b : a;

        (other == a ? b : a).transform.position = new Vector3(0f, 0f, -6f);
        // Once the tracked enemy is moved behind, the zoom switches to the other enemy's head.
        StandIn.Step();
        Assert.Same(other.GetHead(), targeting.newCam.Target.TrackingTarget);
        Assert.Empty(StandIn.Exceptions);
    }

    // The scene's player, whose gun shoots every layer at full accuracy twice a second, with a shot sound and two pooled impacts.
    private static PlayerController Player(out Gun gun)
    {
        gun = Scene();
        // All layers are shootable, so any collider on the line of fire is hit.
        World.Set(gun, "shootableLayers", (LayerMask)~0);
        World.Set(gun.GetComponent<GunFeedback>(), "shootSound", AudioClip.Create("Shot", 4410, 1, 44100, false));
        // An impact prefab carrying a BulletImpact, pooled two at a time.
        GameObject impact = StandIn.Prefab("Impact");
        impact.AddComponent<BulletImpact>();
        World.Set(gun, "bulletImpactPrefab", impact);
        World.Set(gun, "impactPoolSize", 2);
        // Full starting accuracy and 2 rounds per second, a 0.5 s wait between shots.
        gun.maxAccuracy = 1f;
        gun.itemData.gunData.fireRate = 2f;
        // 0.5 s lets the scene start before tests act; the player is then read from the
        // GameManager.
        StandIn.Run(0.5f);
        return GameManager.Instance.playerController;
    }

    // The core scene as the example builds it (Program.BuildCore), with what the game's scene holds beside it before the
    // player wakes: the player's SwimmingController, the inventory's weapon store (a scene load restores the kept weapons
    // into it) and the hands' rig.
    private static Gun Scene() => Program.BuildCore(gun =>
    {
        // Runs on the gun BuildCore made; true lets GetComponentInParent find the player while it
        // is still inactive.
        GameObject player = gun.GetComponentInParent<PlayerController>(true).gameObject;
        Transform holder = gun.transform.parent;
        holder.name = "Weapons";
        var inventory = holder.GetComponent<WeaponInventory>();
        player.AddComponent<SwimmingController>().anim = player.AddComponent<Animator>();
        // laOuYaLesArmesDeStocker is set to the holder itself.
        World.Set(inventory, "laOuYaLesArmesDeStocker", holder.gameObject);
        Hands(inventory);
        inventory.ammoInfos = Reserve();
        Seeker(player, holder.parent, gun.transform);
    });

    // The aim assist: the zoom camera beside the player's camera, the brain, and the seeker bullet fired from the camera,
    // which hides the hands and copies the held weapon's torch.
    private static void Seeker(GameObject player, Transform camera, Transform gun)
    {
        var targeting = player.GetComponent<TargetingSystem>();
        // The zoom camera is created inactive; oldCam is the player's vCam, which the zoom
        // switches away from.
        var zoom = Program.Child("Zoom Camera", player.transform).gameObject.AddComponent<Unity.Cinemachine.CinemachineCamera>();
        zoom.gameObject.SetActive(false);
        World.Set(targeting, "oldCam", player.GetComponent<PlayerController>().vCam);
        targeting.newCam = zoom;
        World.Set(targeting, "brain", camera.gameObject.AddComponent<Unity.Cinemachine.CinemachineBrain>());
        targeting.audioSource = player.AddComponent<AudioSource>();

        // The seeker bullet prefab has its own camera and mesh; the manager fires it from the
        // player camera and hides the Hands object while it flies.
        GameObject bullet = StandIn.Prefab("Seeker Bullet");
        bullet.AddComponent<AudioSource>();
        var seeker = bullet.AddComponent<SeekerBullet>();
        Program.Child("Seeker Camera", bullet.transform).gameObject.AddComponent<Unity.Cinemachine.CinemachineCamera>();
        World.Set(seeker, "seekerMesh", Program.Child("Mesh", bullet.transform));
        var seekers = player.AddComponent<SeekerBulletManager>();
        World.Set(seekers, "seekerBulletPrefab", bullet);
        World.Set(seekers, "objects", new[] { camera.Find("Hands").gameObject });
        World.Set(seekers, "cameraHolder", camera.gameObject);
        World.Set(seekers, "firePoint", camera);
        // The torch child under the gun, kept inactive.
        Program.Child("Center", Program.Child("Torche light", gun)).gameObject.SetActive(false);
    }

    // Reserve of every family (max 100), indexed by WeaponType as the scene's inventory holds it.
    private static AmmoInfo[] Reserve(int rifle = 0, int pistol = 0)
    {
        // Four entries, one per WeaponType value, all at zero with a max of 100.
        var reserve = new AmmoInfo[4];
        for (int i = 0; i < reserve.Length; i++) reserve[i].maxAmmo = 100;
        reserve[(int)WeaponType.Rifle].currentAmmo = rifle;
        reserve[(int)WeaponType.Pistol].currentAmmo = pistol;
        return reserve;
    }

    // An enemy standing on the floor, with a head collider at the camera's height.
    private static EnemyBase Enemy(Vector3 position, out BodyPartHealth head)
    {
        var go = new GameObject("Enemy") { tag = "Enemy", layer = LayerMask.NameToLayer("Enemy") };
        // Inactive while wired, so the controller wakes with its skeleton, parts and collider set.
        go.SetActive(false);
        go.transform.position = position;
        var enemy = go.AddComponent<InfectedCadaverController>();
        // The capsule comes with the controller; 1.4 m high from the feet, it ends below the head
        // sphere (1.4 to 2.0), so shots at 1.7 reach the head part.
        go.GetComponent<CapsuleCollider>().height = 1.4f;
        go.GetComponent<CapsuleCollider>().center = new Vector3(0f, 0.7f, 0f);
        Transform skeleton = Program.Child("Skeleton", go.transform);
        var headObject = Program.Child("Head", skeleton).gameObject;
        headObject.transform.localPosition = new Vector3(0f, 1.7f, 0f);
        headObject.AddComponent<SphereCollider>().radius = 0.3f;
        head = headObject.AddComponent<BodyPartHealth>();
        World.Set(head, "partType", BodyPartType.Head);
        var torso = Program.Child("Torso", skeleton).gameObject;
        torso.transform.localPosition = new Vector3(0f, 1f, 0f);
        // The torso part has no collider of its own.
        World.Set(torso.AddComponent<BodyPartHealth>(), "partType", BodyPartType.Torso);
        go.AddComponent<AutoHighlight>();
        World.Set(enemy, "skeletonRoot", skeleton);
        World.Set(enemy, "head", headObject.transform);
        World.Set(enemy, "body", torso.transform);
        World.Set(enemy, "mainCollider", go.GetComponent<CapsuleCollider>());
        go.SetActive(true);
        return enemy;
    }

    // A box in the line of fire carrying the component that reacts to the shot.
    private static T Target<T>(Vector3 position) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 1f);
        // Reuses the component when T is the BoxCollider just added, and adds T otherwise.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // The melee collider under the weapon holder, inactive until a swing.
    private static Collider MeleeCollider(WeaponInventory inventory)
    {
        var go = Program.Child("MeleeCollider", inventory.transform).gameObject;
        go.SetActive(false);
        // Trigger box 1 x 1.5 x 1 centred 1 m ahead of the holder, reaching 0.5 to 1.5 m in front.
        go.transform.localPosition = new Vector3(0f, 0f, 1f);
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(1f, 1.5f, 1f);
        go.AddComponent<MeleeCollider>();
        inventory.meleeCollider = box;
        return box;
    }

    // A knife held in the given slot, inactive as the inventory leaves the other slots.
    private static MeleeWeapon Knife(WeaponInventory inventory, int slot)
    {
        var go = Program.Child("Knife", inventory.transform).gameObject;
        go.SetActive(false);
        Rig(go.transform);
        var knife = go.AddComponent<MeleeWeapon>();
        knife.itemData = ScriptableObject.CreateInstance<ItemData>();
        knife.itemData.weaponType = WeaponType.Melee;
        knife.itemData.meleeData = new MeleeData(20, 0.3f, 0.5f);
        inventory.weapons[slot] = knife;
        // Also registered in go_Weapons, the objects the inventory turns on and off.
        World.Get<GameObject[]>(inventory, "go_Weapons")[slot] = go;
        // Melee weapons need the collider; it is created only once.
        if (inventory.meleeCollider == null) MeleeCollider(inventory);
        return knife;
    }

    // The hands' rig: two arm constraints, the rig builder, and the grips on the gun. Returns the right arm.
    private static TwoBoneIKConstraint Hands(WeaponInventory inventory)
    {
        FPSHandsIK hands = World.Get<FPSHandsIK>(inventory, "handIk");
        // Already built, because Scene calls this first: the existing right arm is returned
        // instead of a second rig.
        if (hands.GetComponent<RigBuilder>() != null) return hands.transform.Find("Mesh et Rig/Rig Arm").GetComponent<TwoBoneIKConstraint>();
        hands.gameObject.AddComponent<RigBuilder>();
        var right = Program.Child("Rig Arm", Program.Child("Mesh et Rig", hands.transform)).gameObject.AddComponent<TwoBoneIKConstraint>();
        Program.Child("Rig Arm 2", hands.transform.Find("Mesh et Rig")).gameObject.AddComponent<TwoBoneIKConstraint>();
        Rig(inventory.weapons[0].transform);
        return right;
    }

    private static void Rig(Transform weapon)
    {
        Transform grips = Program.Child("ForRig", weapon);
        // The grip and hint children the arm constraints take as targets.
        foreach (string name in new[] { "TR Arm", "TL Arm", "Hint_Gauche", "Hint_Droit" }) Program.Child(name, grips);
    }

    // The player's HUD: the ammo counters (element 0) and the melee panel (element 1).
    private static PlayerUI Hud(out GameObject ammoHud, out GameObject meleeHud)
    {
        var ui = new GameObject("PlayerUI").AddComponent<PlayerUI>();
        ammoHud = Program.Child("Ammo", ui.transform).gameObject;
        meleeHud = Program.Child("Melee", ui.transform).gameObject;
        // Order matters: element 0 shows for guns and element 1 for melee weapons, as the
        // switching test checks.
        ui.UIElements = new[] { ammoHud, meleeHud };
        return ui;
    }

    private static void BloodFX()
    {
        var fx = new GameObject("BloodFX").AddComponent<BloodFXManager>();
        // Blood(Clone) objects spawned from this prefab are what the melee test counts.
        World.Set(fx, "bloodHitPrefab", StandIn.Prefab("Blood"));
    }

    // The rifle's world model: a Gun with its collider and pickup, as ItemData.model holds it.
    private static GameObject RifleModel()
    {
        GameObject model = StandIn.Prefab("Rifle");
        // The same FirePoint light and grips as the held gun, plus the collider and pickup the
        // held copy must not keep.
        Program.Child("Point Light", Program.Child("FirePoint", model.transform)).gameObject.AddComponent<Light>();
        model.AddComponent<BoxCollider>();
        model.AddComponent<WeaponPickup>();
        model.AddComponent<Gun>();
        Rig(model.transform);
        return model;
    }

    private static WeaponPickup Pickup(ItemData item)
    {
        var go = new GameObject("Pickup");
        var pickup = go.AddComponent<WeaponPickup>();
        pickup.itemData = item;
        // root is the object destroyed when the pickup is taken.
        pickup.root = go;
        return pickup;
    }

    // A bullet impact as the gun's pool holds it, with a decal, particles and a sound for metal, dust by default and a splash on water.
    private static BulletImpact Impact(Vector3 position, Quaternion rotation)
    {
        var go = new GameObject("Impact");
        // Inactive while the prefabs and sound are set, so its start-up snap and effects use them.
        go.SetActive(false);
        go.transform.SetPositionAndRotation(position, rotation);
        var impact = go.AddComponent<BulletImpact>();
        World.Set(impact, "metalDecalPrefab", StandIn.Prefab("Metal Decal"));
        World.Set(impact, "metalParticles", StandIn.Prefab("Metal Sparks").AddComponent<ParticleSystem>());
        World.Set(impact, "defaultDustParticles", StandIn.Prefab("Dust").AddComponent<ParticleSystem>());
        World.Set(impact, "waterParticles", StandIn.Prefab("Splash").AddComponent<ParticleSystem>());
        World.Set(impact, "metalImpactSound", AudioClip.Create("Ping", 22050, 1, 44100, false));
        go.SetActive(true);
        return impact;
    }

    // A counter of the ammo HUD showing the held weapon's magazine or reserve.
    private static TextMeshProUGUI AmmoText(AmmoType type)
    {
        var go = new GameObject(type + " Ammo");
        var text = go.AddComponent<TextMeshProUGUI>();
        var ammo = go.AddComponent<UiAmmo>();
        // Wired before the first step, which fills the counter.
        World.Set(ammo, "tmp_uiAmmo", text);
        World.Set(ammo, "ammoType", type);
        return text;
    }

    // The weapon info panel of the player's HUD, with its texts, more/equal/less marks and their sprites.
    private static UiInfoWeapon InfoPanel(PlayerUI hud)
    {
        hud.interactText = Program.Child("Interact", hud.transform).gameObject;
        // The info panel sits in the UI that GameManager holds as playerUI.
        GameManager.Instance.playerUI = hud.gameObject;
        var info = Program.Child("Info", hud.transform).gameObject.AddComponent<UiInfoWeapon>();
        var panel = Program.Child("Panel", info.transform).gameObject;
        panel.AddComponent<RectTransform>();
        panel.SetActive(false);
        World.Set(info, "panelInfo", panel);
        foreach (string name in new[] { "textName", "textType", "textDps", "textDamage", "textFireRate", "textMagazineSize" })
            World.Set(info, name, Program.Child(name, panel.transform).gameObject.AddComponent<TextMeshProUGUI>());
        foreach (string name in new[] { "imageMoreLessDps", "imageItem", "imageMoreLessDamage", "imageMoreLessFireRate", "imageMoreLessMagSize" })
            World.Set(info, name, Program.Child(name, panel.transform).gameObject.AddComponent<Image>());
        foreach (string name in new[] { "moreStat", "equalStat", "lessStat" })
            World.Set(info, name, new Sprite { name = name.Replace("Stat", "") });
        return info;
    }

    private static string[] Texts(UiInfoWeapon info) =>
        new[] { "textName", "textType", "textDps", "textDamage", "textFireRate", "textMagazineSize" }.Select(name => World.Get<TextMeshProUGUI>(info, name).text).ToArray();

    private static string[] Marks(UiInfoWeapon info) =>
        new[] { "imageMoreLessDps", "imageMoreLessDamage", "imageMoreLessFireRate", "imageMoreLessMagSize" }.Select(name => World.Get<Image>(info, name).sprite.name).ToArray();

    /// <summary>
    /// FindObjectsByType without an inactive option skips inactive objects, so only active objects
    /// with exactly this name are returned.
    /// </summary>
    private static List<GameObject> Objects(string name) =>
        Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Select(t => t.gameObject).Where(o => o.name == name).ToList();

}
