/*
 * Builds fifteen mutant companion prefabs and one shared red beam projectile, and keeps them in
 * static fields alongside two GUID lists that split the mutants into walkers and fliers. Init
 * calls CompanionBuilder.BuildPrefab for each mutant and passes the result to BasicSetup.
 * BasicSetup adds a MutantController, flight settings, movement behaviours and a KnockbackDoer. It
 * then calls SetupAnimations, which registers idle, move and attack clips from sprite folders
 * derived from the mutant's sprite ID. Each GUID in the flying list belongs to a mutant set up
 * with flying true, and each walker GUID to one set up with false. The GameObject and Projectile
 * fields stay null until Init has run.
 */
using System.Collections.Generic;
using UnityEngine;

using Alexandria;
using Alexandria.ItemAPI;
using Alexandria.Misc;
using Alexandria.CharacterAPI;

namespace ScienceGunMad
{
    public class InitialiseMutants
    {
        /// <summary>
        /// GUIDs of the eight mutants that Init sets up with flying false; each matches the GUID
        /// passed to BuildPrefab for that mutant, and these are the mutants that also receive a
        /// "move" animation.
        /// </summary>
        public static List<string> walkingMutantGUIDS = new List<string>
        {
            "sgm:mutant_redholeguy",
            "sgm:mutant_leggy",
            "sgm:mutant_boneman",
            "sgm:mutant_augoore",
            "sgm:mutant_kopfhead",
            "sgm:mutant_terathomas",
            "sgm:mutant_fleshofage",
            "sgm:mutant_maggot"
        };
        /// <summary>
        /// GUIDs of the seven mutants set up with flying true; they can cross pits and get no
        /// "move" animation, because BasicSetup passes flying on as skipWalk.
        /// </summary>
        public static List<string> flyingMutantGUIDS = new List<string>
        {
            "sgm:mutant_snoz",
            "sgm:mutant_skullsquid",
            "sgm:mutant_meteorman",
            "sgm:mutant_fleeschwraith",
            "sgm:mutant_flyguy",
            "sgm:mutant_cardio",
            "sgm:mutant_habeusscorpus"
        };
        /// <summary>
        /// One prefab per GUID above, each assigned in Init right after BuildPrefab returns it.
        /// </summary>
        public static GameObject redHoleGuy;
        public static GameObject snoz;
        public static GameObject skullsquid;
        public static GameObject leggy;
        public static GameObject augoore;
        public static GameObject kopfhead;
        public static GameObject boneman;
        public static GameObject meteorman;
        public static GameObject fleeschwraith;
        public static GameObject flyguy;
        public static GameObject terathomas;
        public static GameObject cardio;
        public static GameObject habeusscorpus;
        public static GameObject fleshofage;
        public static GameObject maggot;

        /// <summary>
        /// Red beam template built at the end of Init from a cloned projectile and left inactive;
        /// null until Init runs.
        /// </summary>
        public static Projectile mutantLaser;

        /// <summary>
        /// Each BuildPrefab call must come before the BasicSetup call for the same object; the beam
        /// section at the end does not depend on any mutant.
        /// </summary>
        public static void Init()
        {
            // The spriteID passed to BasicSetup must match the prefix of the sprite path given to
            // BuildPrefab; "redholeguy" makes SetupAnimations read folders such as
            // ScienceGunMad/Resources/Mutants/redholeguy_idleright and redholeguy_attackleft.
            redHoleGuy = CompanionBuilder.BuildPrefab("Mutant RedHoleGuy", "sgm:mutant_redholeguy", "ScienceGunMad/Resources/Mutants/redholeguy_idleright_001", new IntVector2(14, 2), new IntVector2(6, 6));
            BasicSetup(redHoleGuy, "redholeguy");
            snoz = CompanionBuilder.BuildPrefab("Mutant Snoz", "sgm:mutant_snoz", "ScienceGunMad/Resources/Mutants/snoz_idleright_001", new IntVector2(21, 5), new IntVector2(6, 6));
            BasicSetup(snoz, "snoz", true);
            // Skullsquid is the only mutant set up four-way, so its first frame comes from
            // skullsquid_idlesouth rather than an _idleright folder; its offset argument is a zero
            // vector, so its shoot point offset stays at zero.
            skullsquid = CompanionBuilder.BuildPrefab("Mutant Skullsquid", "sgm:mutant_skullsquid", "ScienceGunMad/Resources/Mutants/skullsquid_idlesouth_001", new IntVector2(11, 7), new IntVector2(6, 6));
            BasicSetup(skullsquid, "skullsquid", true, 4, new Vector2(), true);
            leggy = CompanionBuilder.BuildPrefab("Mutant Leggy", "sgm:mutant_leggy", "ScienceGunMad/Resources/Mutants/leggy_idleright_001", new IntVector2(18, 2), new IntVector2(7, 7));
            BasicSetup(leggy, "leggy");
            meteorman = CompanionBuilder.BuildPrefab("Mutant MeteorMan", "sgm:mutant_meteorman", "ScienceGunMad/Resources/Mutants/meteorman_idleright_001", new IntVector2(10, 5), new IntVector2(7, 7));
            BasicSetup(meteorman, "meteorman", true);
            fleeschwraith = CompanionBuilder.BuildPrefab("Mutant FleeschWraith", "sgm:mutant_fleeschwraith", "ScienceGunMad/Resources/Mutants/fleeschwraith_idleright_001", new IntVector2(9, 2), new IntVector2(8, 8));
            BasicSetup(fleeschwraith, "fleeschwraith", true, 3);
            boneman = CompanionBuilder.BuildPrefab("Mutant BoneMan", "sgm:mutant_boneman", "ScienceGunMad/Resources/Mutants/boneman_idleright_001", new IntVector2(14, 2), new IntVector2(9, 9));
            // The custom offset (0,5) is divided by 16 in BasicSetup, giving a shootPointOffset of
            // (0, 0.3125).
            BasicSetup(boneman, "boneman", false, 4, new Vector2(0,5));
            augoore = CompanionBuilder.BuildPrefab("Mutant Augoore", "sgm:mutant_augoore", "ScienceGunMad/Resources/Mutants/augoore_idleright_001", new IntVector2(17, 3), new IntVector2(7, 7));
            BasicSetup(augoore, "augoore", false, 7);
            kopfhead = CompanionBuilder.BuildPrefab("Mutant Kopfhead", "sgm:mutant_kopfhead", "ScienceGunMad/Resources/Mutants/kopfhead_idleright_001", new IntVector2(13, 3), new IntVector2(9, 9));
            BasicSetup(kopfhead, "kopfhead", false, 3);
            flyguy = CompanionBuilder.BuildPrefab("Mutant FlyGuy", "sgm:mutant_flyguy", "ScienceGunMad/Resources/Mutants/flyguy_idleright_001", new IntVector2(7, 2), new IntVector2(8, 8));
            BasicSetup(flyguy, "flyguy", true, 3);
            terathomas = CompanionBuilder.BuildPrefab("Mutant Terathomas", "sgm:mutant_terathomas", "ScienceGunMad/Resources/Mutants/terathomas_idleright_001", new IntVector2(13, 1), new IntVector2(8, 8));
            BasicSetup(terathomas, "terathomas", false, 3, new Vector2(0,9));
            cardio = CompanionBuilder.BuildPrefab("Mutant Cardio", "sgm:mutant_cardio", "ScienceGunMad/Resources/Mutants/cardio_idleright_001", new IntVector2(15, 6), new IntVector2(8, 8));
            BasicSetup(cardio, "cardio", true, 1, new Vector2(0,2));
            habeusscorpus = CompanionBuilder.BuildPrefab("Mutant HabeusScorpus", "sgm:mutant_habeusscorpus", "ScienceGunMad/Resources/Mutants/habeusscorpus_idleright_001", new IntVector2(22, 6), new IntVector2(9, 9));
            // Here (0,-16) divided by 16 becomes a shootPointOffset of (0,-1), the largest offset
            // used by any mutant in this method.
            BasicSetup(habeusscorpus, "habeusscorpus", true, 1, new Vector2(0,-16));
            fleshofage = CompanionBuilder.BuildPrefab("Mutant FleshOfAge", "sgm:mutant_fleshofage", "ScienceGunMad/Resources/Mutants/fleshofage_idleright_001", new IntVector2(7, 2), new IntVector2(9, 10));
            BasicSetup(fleshofage, "fleshofage", false, 3);
            maggot = CompanionBuilder.BuildPrefab("Mutant Maggot", "sgm:mutant_maggot", "ScienceGunMad/Resources/Mutants/maggot_idleright_001", new IntVector2(13, 3), new IntVector2(7, 7));
            BasicSetup(maggot, "maggot", false, 3);

            // Four beam body frames and four impact frames, listed in numbered order, passed to
            // GenerateBeamPrefab together with their counts.
            List<string> beam = new List<string>
            {
                "ScienceGunMad/Resources/BeamSprites/redbeam_seg_001",
                "ScienceGunMad/Resources/BeamSprites/redbeam_seg_002",
                "ScienceGunMad/Resources/BeamSprites/redbeam_seg_003",
                "ScienceGunMad/Resources/BeamSprites/redbeam_seg_004"
            };

            List<string> impact = new List<string>
            {
                "ScienceGunMad/Resources/BeamSprites/redbeam_impact_001",
                "ScienceGunMad/Resources/BeamSprites/redbeam_impact_002",
                "ScienceGunMad/Resources/BeamSprites/redbeam_impact_003",
                "ScienceGunMad/Resources/BeamSprites/redbeam_impact_004"
            };
            // Clones the first projectile of the default module of the pickup registered under 86,
            // so the laser starts from that projectile's stats; the as-cast is dereferenced
            // directly, so that pickup must be a Gun.
            Projectile projectile = ProjectileUtility.InstantiateAndFakeprefab((PickupObjectDatabase.GetById(86) as Gun).DefaultModule.projectiles[0]);
            // Turns the clone into a beam from the segment and impact lists above and returns the
            // beam controller, which is tuned further below.
            BasicBeamController beamComp = BeamAPI.GenerateBeamPrefab(projectile, "ScienceGunMad/Resources/BeamSprites/redbeam_seg_001", new Vector2(18, 2), new Vector2(0, 8), beam, 8, impact, 13, new Vector2(4, 4), new Vector2(7, 7));
            // Deactivated so the stored template object does not run while it is kept as a prefab.
            projectile.gameObject.SetActive(false);
            // Scaling is relative to the cloned values: damage and speed are multiplied by 4 and
            // range by 2, so a base damage of 5 would become 20.
            projectile.baseData.damage *= 4;
            projectile.baseData.range *= 2;
            projectile.baseData.speed *= 4;
            beamComp.boneType = BasicBeamController.BeamBoneType.Straight;
            beamComp.interpolateStretchedBones = false;
            beamComp.ContinueBeamArtToWall = true;
            // Stored last, after all stat and beam tuning is done.
            mutantLaser = projectile;
        }

        /// <summary>
        /// Turns a freshly built companion prefab into a mutant. customOffset is divided by 16 into
        /// shootPointOffset, attackanimframeoffset goes to additionalFramesBeforeAttack, and flying
        /// both enables flight and leaves out the move animation. The prefab must already carry a
        /// BehaviorSpeculator, since that component is used without a null check.
        /// </summary>
        public static void BasicSetup(GameObject companionPrefab, string spriteID, bool flying = false, int attackanimframeoffset = 0, Vector2 customOffset = new Vector2(), bool fourway = false)
        {
            // The controller is added first because every later step goes through its aiActor.
            MutantController mutantController = companionPrefab.AddComponent<MutantController>();
            // Every mutant gets the same movement speed of 4 here; Init sets no per-mutant speed.
            mutantController.aiActor.MovementSpeed = 4f;
            mutantController.shootPointOffset = new Vector2(customOffset.x / 16, customOffset.y / 16);
            mutantController.additionalFramesBeforeAttack = attackanimframeoffset;

            // Reuses an AIAnimator already on the prefab or adds one, so all clips below land on a
            // single animator.
            AIAnimator animator = companionPrefab.GetOrAddComponent<AIAnimator>();

            if (flying)
            {
                // Fliers may cross pits, are marked as flying on the actor, and have their shadow
                // offset by -0.5 on the y axis.
                mutantController.CanCrossPits = true;
                mutantController.aiActor.SetIsFlying(true, "Flying Entity", false, true);
                mutantController.aiActor.ActorShadowOffset = new Vector3(0, -0.5f);
            }

            // flying is passed as skipWalk, so a flier ends up with only idle and attack clips.
            SetupAnimations(animator, spriteID, flying, fourway);

            BehaviorSpeculator behaviorSpeculator = companionPrefab.GetComponent<BehaviorSpeculator>();
            // Both behaviours are appended after any behaviours already listed: first an approach
            // at distance 5, then following the player; the follow behaviour's IdleAnimations
            // entry "idle" must match the name that SetupAnimations registers.
            behaviorSpeculator.MovementBehaviors.Add(new SimpleCompanionApproach() {
                DesiredDistance = 5f
            });
            behaviorSpeculator.MovementBehaviors.Add(new CompanionFollowPlayerBehavior()
            {
                IdleAnimations = new string[] { "idle" },
                CatchUpRadius = 6f,
                CatchUpMaxSpeed = 10f,
                CatchUpAccelTime = 1f,
                CatchUpSpeed = 7f
            });

            companionPrefab.AddComponent<KnockbackDoer>();

            mutantController.aiActor.SwitchShader();
        }

        /// <summary>
        /// Registers up to three named animations, "idle", "move" and "attack", from folders named
        /// {spriteID}_{action}{direction} under ScienceGunMad/Resources/Mutants. fourway selects
        /// north/east/south/west folders, otherwise right/left, and skipWalk leaves out "move".
        /// Idle and move loop and attack plays once, all at 9 fps. For example, "leggy" in two-way
        /// mode reads six folders, from leggy_idleright through leggy_attackleft.
        /// </summary>
        public static void SetupAnimations(AIAnimator animator, string spriteID, bool skipWalk = false, bool fourway = false)
        {
            if (fourway)
            {
                animator.AdvAddAnimation(
                    "idle",
                    DirectionalAnimation.DirectionType.FourWayCardinal,
                    CompanionBuilder.AnimationType.Idle,
                    new List<AnimationUtilityExtensions.DirectionalAnimationData>
                    {
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "idle_north", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_idlenorth" },
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "idle_east", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_idleeast" },
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "idle_south", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_idlesouth" },
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "idle_west", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_idlewest" },
                    }
                );
                // Four directional move clips are added only for walkers; with skipWalk true the
                // animator has no "move" entry at all.
                if (!skipWalk)
                {
                    animator.AdvAddAnimation(
                        "move",
                        DirectionalAnimation.DirectionType.FourWayCardinal,
                        CompanionBuilder.AnimationType.Move,
                        new List<AnimationUtilityExtensions.DirectionalAnimationData>
                        {
                            new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "move_north", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_movenorth" },
                            new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "move_east", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_moveeast" },
                            new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "move_south", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_movesouth" },
                            new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "move_west", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_movewest" },
                        }
                    );
                }

                // Attack clips use WrapMode.Once so they stop at their last frame, and they are
                // registered as AnimationType.Other rather than as idle or move.
                animator.AdvAddAnimation(
                    "attack",
                    DirectionalAnimation.DirectionType.FourWayCardinal,
                    CompanionBuilder.AnimationType.Other,
                    new List<AnimationUtilityExtensions.DirectionalAnimationData>
                    {
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "attack_north", wrapMode = tk2dSpriteAnimationClip.WrapMode.Once, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_attacknorth" },
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "attack_east", wrapMode = tk2dSpriteAnimationClip.WrapMode.Once, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_attackeast" },
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "attack_south", wrapMode = tk2dSpriteAnimationClip.WrapMode.Once, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_attacksouth" },
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "attack_west", wrapMode = tk2dSpriteAnimationClip.WrapMode.Once, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_attackwest" },
                    }
                );
            }
            else
            {
                // Two-way branch, used by every mutant in Init except skullsquid; the same idle,
                // optional move and attack sequence as the four-way branch, with right and left
                // folders.
                animator.AdvAddAnimation(
                    "idle",
                    DirectionalAnimation.DirectionType.TwoWayHorizontal,
                    CompanionBuilder.AnimationType.Idle,
                    new List<AnimationUtilityExtensions.DirectionalAnimationData>
                    {
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "idle_right", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_idleright" },
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "idle_left", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_idleleft" },
                    }
                );
                if (!skipWalk)
                {
                    animator.AdvAddAnimation(
                        "move",
                        DirectionalAnimation.DirectionType.TwoWayHorizontal,
                        CompanionBuilder.AnimationType.Move,
                        new List<AnimationUtilityExtensions.DirectionalAnimationData>
                        {
                            new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "move_right", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_moveright" },
                            new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "move_left", wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_moveleft" },
                        }
                    );
                }

                animator.AdvAddAnimation(
                    "attack",
                    DirectionalAnimation.DirectionType.TwoWayHorizontal,
                    CompanionBuilder.AnimationType.Other,
                    new List<AnimationUtilityExtensions.DirectionalAnimationData>
                    {
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "attack_right", wrapMode = tk2dSpriteAnimationClip.WrapMode.Once, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_attackright" },
                        new AnimationUtilityExtensions.DirectionalAnimationData { subAnimationName = "attack_left", wrapMode = tk2dSpriteAnimationClip.WrapMode.Once, fps = 9, pathDirectory = $"ScienceGunMad/Resources/Mutants/{spriteID}_attackleft" },
                    }
                );
            }
        }
    }
}
