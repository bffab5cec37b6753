// Stand-in for the game's content: only the vanilla items, enemies and resources that the plugin reads
// by ID, console name, GUID or path, under those same keys, each built with just the parts it reads.
using System;
using System.Collections.Generic;
using Gungeon;
using UnityEngine;

internal static class VanillaContent
{
    private static bool s_built;
    private static readonly Dictionary<string, UnityEngine.Object> s_resources = new Dictionary<string, UnityEngine.Object>();
    internal static readonly SharedDungeonSettings SharedSettings = new SharedDungeonSettings { DefaultExplosionData = new ExplosionData() };

    /// <summary>
    /// Content is built once, on the first lookup through the item pool, the enemy database or a
    /// resource path. The game loads its content from its own assets instead.
    /// </summary>
    internal static void EnsureBuilt()
    {
        if (s_built)
        {
            return;
        }
        s_built = true;
        Build();
    }

    internal static UnityEngine.Object Resource(string resourceName)
    {
        EnsureBuilt();
        return s_resources.TryGetValue(resourceName, out UnityEngine.Object resource) ? resource : null;
    }

    private static void Build()
    {
        foreach (int id in new[] { 56, 86, 520 })
        {
            AddGun(id, null, NewProjectile("Bullet " + id, 5f, 20f));
        }
        AddGun(12, null, NewProjectile("Bullet 12", 5f, 20f)).gunSwitchGroup = "Pistol";
        AddGun(49, null, NewProjectile("Bullet 49", 20f, 40f)).gunSwitchGroup = "Sniper";
        foreach (int id in new[] { 12, 59, 145, 176, 207 })
        {
            Gun gun = (Gun)PickupObjectDatabase.GetById(id) ?? AddGun(id, null, NewProjectile("Bullet " + id, 5f, 20f));
            gun.muzzleFlashEffects = Pool("Muzzle Flash " + id);
        }
        foreach (int id in new[] { 61, 345, 504 })
        {
            Projectile projectile = NewProjectile("Bullet " + id, 5f, 20f);
            projectile.hitEffects.enemy = Pool("Enemy Impact " + id);
            AddGun(id, null, projectile);
        }
        Projectile midair = NewProjectile("Bullet 228", 5f, 20f);
        midair.hitEffects.overrideMidairDeathVFX = Effect("Midair Death 228");
        AddGun(228, null, midair);

        Gun burstGun = AddGun(178, null, NewProjectile("Bullet 178", 5f, 20f));
        Projectile burst = NewProjectile("Reload Burst 178", 5f, 20f);
        burst.hitEffects.tileMapHorizontal = Pool("Wall Impact 178");
        burstGun.gameObject.AddComponent<FireOnReloadSynergyProcessor>().DirectedBurstSettings = new DirectedBurstSettings { ProjectileInterface = new ProjectileInterface { SpecifiedProjectile = burst } };

        Gun finalGun = AddGun(199, null, NewProjectile("Bullet 199", 5f, 20f));
        finalGun.DefaultModule.finalProjectile = NewProjectile("Final Bullet 199", 10f, 20f);
        finalGun.DefaultModule.finalProjectile.hitEffects.enemy = Pool("Enemy Impact 199");

        Projectile slowBolt = NewProjectile("Bolt 381", 10f, 25f);
        slowBolt.speedEffect = new GameActorSpeedEffect { effectIdentifier = "crossbow slow", duration = 4f, SpeedMultiplier = 0.5f, TintColor = new Color(0.5f, 0.5f, 1f), DeathTintColor = new Color(0.3f, 0.3f, 1f), OutlineTintColor = new Color(0f, 0f, 1f) };
        AddGun(381, "triple_crossbow", slowBolt);
        AddGun(483, "tetrominator", NewProjectile("Block 483", 8f, 18f));
        AddGun(516, "triple_gun", NewProjectile("Bullet 516", 6f, 22f));

        Projectile tether = NewProjectile("Tether 383", 3f, 30f);
        tether.gameObject.AddComponent<BounceProjModifier>().numberOfBounces = 3;
        tether.gameObject.AddComponent<PierceProjModifier>().penetration = 2;
        AddGun(383, null, tether);

        Gun evaporator = AddGun(519, null, NewProjectile("Bullet 519", 5f, 20f));
        Projectile evaporating = NewProjectile("Evaporating Bullet 519", 5f, 20f);
        GameObject particles = Effect("Evaporate Particles");
        particles.AddComponent<ParticleSystem>();
        evaporating.gameObject.AddComponent<CombineEvaporateEffect>().ParticleSystemToSpawn = particles;
        ProjectileModule alternateModule = new ProjectileModule();
        alternateModule.projectiles.Add(evaporating);
        evaporator.alternateVolley = new ProjectileVolleyData();
        evaporator.alternateVolley.projectiles.Add(alternateModule);

        AddItem<BulletStatusEffectItem>(295, "hot_lead").FireModifierEffect = new GameActorFireEffect { effectIdentifier = "fire" };
        AddItem<BulletStatusEffectItem>(204, "irradiated_lead").HealthModifierEffect = new GameActorHealthEffect { effectIdentifier = "poison" };
        AddItem<BulletStatusEffectItem>(278, "frost_bullets").FreezeModifierEffect = new GameActorFreezeEffect { effectIdentifier = "freeze" };
        AddItem<BulletStatusEffectItem>(569, "chaos_bullets").FreezeModifierEffect = new GameActorFreezeEffect { effectIdentifier = "chaos freeze" };
        foreach (KeyValuePair<int, string> effectGun in new Dictionary<int, string> { { 722, "green fire" }, { 200, "charm" }, { 626, "cheese" }, { 748, "sunlight burn" }, { 572, "wolf debuff" } })
        {
            Projectile projectile = NewProjectile("Bullet " + effectGun.Key, 5f, 20f);
            projectile.statusEffectsToApply.Add(new GameActorEffect { effectIdentifier = effectGun.Value });
            AddGun(effectGun.Key, null, projectile);
        }

        AddItem<ComplexProjectileModifier>(304, "explosive_rounds").ExplosionData = new ExplosionData { damage = 20f, damageRadius = 2.5f };
        AddItem<ComplexProjectileModifier>(-1, "flak_bullets").CollisionSpawnProjectile = NewProjectile("Flak Shard", 3f, 15f);
        GameObject healthBar = Effect("Health Bar");
        healthBar.AddComponent<SimpleHealthBarController>();
        AddItem<RatchetScouterItem>(821, "scouter").VFXHealthBar = healthBar;
        foreach (string consoleName in new[] { "alpha_bullets", "shotgun_coffee", "shotga_cola", "magic_sweet", "helix_bullets", "scattershot",
            "poison_vial", "monster_blood", "plunger", "plague_pistol", "poxcannon", "weird_egg", "the_scrambler", "turtle_problem", "eyepatch",
            "crutch", "mutation", "bionic_leg", "lichy_trigger_finger", "orange", "broccoli", "ration", "meatbun", "double_vision", "gungeon_pepper" })
        {
            AddItem<PassiveItem>(-1, consoleName);
        }

        AIActor merger = NewEnemy("High Priest", "6c43fddfd401456c916089fdd1c99b1c");
        AIAnimator animator = merger.gameObject.AddComponent<AIAnimator>();
        animator.OtherVFX.Add(new AIAnimator.NamedVFXPool { name = "teleport", vfxPool = Pool("Teleport") });
        animator.OtherVFX.Add(new AIAnimator.NamedVFXPool { name = "mergo", vfxPool = Pool("Implosion Ring") });

        AIActor dealer = NewEnemy("Arms Dealer", "56fb939a434140308b8f257f0f447829");
        Projectile rogue = NewProjectile("Rogue Bullet", 10f, 12f);
        TeleportProjModifier teleport = rogue.gameObject.AddComponent<TeleportProjModifier>();
        teleport.teleportVfx = Pool("Rogue Teleport");
        teleport.teleportCooldown = 0.5f;
        teleport.teleportPauseTime = 0.25f;
        teleport.distToTeleport = 4f;
        teleport.behindTargetDistance = 3f;
        teleport.leadAmount = 0.5f;
        teleport.minAngleToTeleport = 60f;
        dealer.gameObject.AddComponent<AIBulletBank>().Bullets.Add(new AIBulletBank.Entry { Name = "rogue", BulletObject = rogue.gameObject });

        s_resources["Global VFX/VFX_Item_Spawn_Poof"] = Effect("VFX_Item_Spawn_Poof");
    }

    private static Gun AddGun(int id, string consoleName, Projectile projectile)
    {
        Gun gun = Gun.Build("Gun " + id);
        gun.DefaultModule.projectiles.Add(projectile);
        Register(gun, id, consoleName);
        return gun;
    }

    private static T AddItem<T>(int id, string consoleName) where T : PickupObject
    {
        GameObject gameObject = new GameObject(consoleName);
        T item = gameObject.AddComponent<T>();
        gameObject.AddComponent<EncounterTrackable>();
        Register(item, id, consoleName);
        return item;
    }

    private static void Register(PickupObject item, int id, string consoleName)
    {
        Engine.MarkAsFakePrefab(item.gameObject);
        PickupObjectDatabase.Add(item, id);
        if (consoleName != null)
        {
            Game.Items.Add(consoleName, item);
        }
    }

    private static Projectile NewProjectile(string name, float damage, float speed)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.AddComponent<tk2dSprite>().SetSpriteByName(name);
        gameObject.AddComponent<SpeculativeRigidbody>();
        Projectile projectile = gameObject.AddComponent<Projectile>();
        projectile.baseData.damage = damage;
        projectile.baseData.speed = speed;
        Engine.MarkAsFakePrefab(gameObject);
        return projectile;
    }

    private static AIActor NewEnemy(string name, string guid)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.AddComponent<tk2dSprite>().SetSpriteByName(name);
        gameObject.AddComponent<SpeculativeRigidbody>();
        gameObject.AddComponent<HealthHaver>();
        AIActor actor = gameObject.AddComponent<AIActor>();
        Engine.MarkAsFakePrefab(gameObject);
        EnemyDatabase.Register(guid, actor);
        return actor;
    }

    private static GameObject Effect(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.AddComponent<tk2dSprite>().SetSpriteByName(name);
        Engine.MarkAsFakePrefab(gameObject);
        return gameObject;
    }

    private static VFXPool Pool(string name)
    {
        return new VFXPool { effects = new[] { new VFXComplex { effects = new[] { new VFXObject { effect = Effect(name) } } } } };
    }
}
