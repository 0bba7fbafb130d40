/*
 * Exercises building placement, tower combat, debuffs and loot on level 0 as LevelRig builds it,
 * with Scene adding the build shadow, site, upgrade tier, poison puddle and sling stone while the
 * scene is built. Every test starts with Level(), which also stores the rig in _rig; the template
 * helpers (TowerPrefab, Projectile, Monster) read _rig, so they only work after it. Input goes
 * through the InputSystem key and mouse calls and time through Engine.RunFrame and
 * LevelRig.RunUntil, and the animation events the game waits on are fired by hand on each
 * Animator. Dispose fails a test during which the engine recorded any exception.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Example;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Building, towers, projectiles, debuffs and loot. The player starts at (10, 0, 10); fights are in front of the
    /// camera (looking towards +z), as projectiles hit what is drawn under them.
    /// </summary>
    public class BuildingTests : GameTest
    {
        /// <summary>
        /// Set by Scene while Level() loads the scene and null until then, so TowerPrefab,
        /// Projectile and Monster must only run after Level().
        /// </summary>
        private LevelRig _rig;

        /// <summary>
        /// Read fresh on each use as the first spawned player; it is null before the level has
        /// loaded.
        /// </summary>
        private static PawnPlayer player => LevelRig.player;

        /// <summary>
        /// Five wood covers the first card's cost of 3, leaving 2 once the site is placed, but the
        /// Boomer's stone is missing.
        /// </summary>
        [Fact]
        public void BuildPanelListsCostsAndPlacingTakesThemAndLeavesASite()
        {
            Level();
            Give(ResourceType.Wood, 5);
            var panel = player.GetComponentInChildren<BuildPanel>();
            var animator = panel.GetComponent<Animator>();
            // The button's onClick is invoked directly rather than clicked, and one frame lets the
            // player switch to the build panel phase.
            Object.FindObjectOfType<BuildButton>().GetComponent<Button>().onClick.Invoke();
            Frame();
            Assert.Equal(PlayerPhase.BuildPanel, player.phase);
            Assert.Equal((int)BuildPanelState.InfoOff, animator.GetInteger("State"));
            var card = panel.GetComponentInChildren<BuildingCostCard>();
            Assert.True(card.active);
            Assert.Equal("3", card.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

            // The next card is the Boomer: its wood is there, its stone is not.
            Press(Key.RightArrow);
            // The card swap happens in an animation event, so each arrow press is followed by
            // firing it by hand; without it the label and cost cards would still show the previous
            // building.
            animator.FireAnimationEvent("SwapBuildingCardGraphics");
            Frame();
            Assert.Equal(new[] { true, false }, panel.GetComponentsInChildren<BuildingCostCard>().Select(c => c.active));
            var label = panel.transform.Find("_label").GetComponent<TMPro.TextMeshProUGUI>();
            Assert.Equal("Boomer", label.text);
            // Back past the first card to the last: the Dragon and Tesla Dome are blocked in this level.
            Press(Key.LeftArrow);
            Press(Key.LeftArrow);
            animator.FireAnimationEvent("SwapBuildingCardGraphics");
            Assert.Equal("Quake Hammer", label.text);
            Press(Key.RightArrow);
            animator.FireAnimationEvent("SwapBuildingCardGraphics");

            // The shadow appears at the player's TowerShadowPoint: the player at (10, 0, 10) plus
            // that point's (0, 0, 3) from LevelRig gives (10, 0, 13).
            Press(Key.E);
            Assert.Equal(PlayerPhase.Building, player.phase);
            var shadow = Object.FindObjectOfType<BuildingShadow>();
            Assert.Equal(At(10f, 13f), shadow.transform.position);
            // The shadow moves at 10 a second (set in Scene), so one second of D takes x from 10
            // to 20; the check allows one decimal place as time runs in frames of 1/20 s.
            Hold(Key.D, 1f);
            Assert.Equal(20f, shadow.transform.position.x, 1);
            Press(Key.E);
            var site = BuildingSite.all.Single();
            Assert.Equal(shadow.groundPosition, site.transform.position);
            // The 5 wood less the Pricker's cost of 3.
            Assert.Equal(2, Count(ResourceType.Wood));
            // The level's only minion is sent to the new site at once.
            Assert.Equal(MinionState.MovingToBuilding, PawnMinion.all.Single().state);
        }

        /// <summary>
        /// The tower at (10, 0, 13) stands exactly where the shadow appears, and its 2 by 2
        /// BuildDetection box overlaps the shadow's 2 by 2 trigger.
        /// </summary>
        [Fact]
        public void PlacementIsRefusedWhenUnaffordableOrBlocked()
        {
            Level();
            Spawn(BuildingType.Pricker, At(10f, 13f));
            // Two wood is one short of the cost, so E on the panel opens no shadow and the player
            // stays in the panel phase.
            Give(ResourceType.Wood, 2);
            Press(Key.Tab);
            Press(Key.E);
            Assert.Equal(PlayerPhase.BuildPanel, player.phase);
            Assert.False(Object.FindObjectOfType<BuildingShadow>());

            Give(ResourceType.Wood, 1);
            Press(Key.E);
            var shadow = Object.FindObjectOfType<BuildingShadow>();
            Assert.True(shadow.isBlocked);
            Assert.True(shadow.obstructedShadow.activeSelf);
            // E on a blocked shadow places nothing and takes nothing, so the wood stays at 3.
            Press(Key.E);
            Assert.Empty(BuildingSite.all);
            Assert.Equal(3, Count(ResourceType.Wood));

            // Half a second at 10 a second moves the shadow to x = 15, so its box spans 14 to 16
            // and no longer meets the tower's 9 to 11.
            Hold(Key.D, 0.5f);
            Assert.False(shadow.isBlocked);
            Press(Key.E);
            Assert.Single(BuildingSite.all);
        }

        /// <summary>
        /// The click sends the shadow towards (10, 0, 20); holding D for 60 frames of 1/120 s, half
        /// a second, should then carry it about 5 to the right, past x = 14, instead of leaving it
        /// on the click's course.
        /// </summary>
        [Fact]
        public void TheStickTakesOverAShadowSentByAClickAtAHighFrameRate()
        {
            Level();
            Give(ResourceType.Wood, 3);
            Press(Key.Tab);
            Press(Key.E);
            var shadow = Object.FindObjectOfType<BuildingShadow>();
            // The mouse position is set in screen space by projecting the world point through the
            // main camera, the one LevelRig tags MainCamera.
            InputSystem.SetValue(Mouse.current.position, (Vector2)Camera.main.WorldToScreenPoint(At(10f, 20f)));
            InputSystem.PressAndRelease(Mouse.current.leftButton);
            Frame();
            // At 120 frames a second the shadow covers under 0.1 a frame, while the stick is pushed fully.
            InputSystem.PressKey(Key.D);
            for (int i = 0; i < 60; i++)
                Engine.RunFrame(1f / 120f);
            InputSystem.ReleaseKey(Key.D);
            Assert.True(shadow.transform.position.x > 14f);
        }

        [Fact]
        public void AShadowsRangeRingGoesRoundOnceAndCloses()
        {
            Level();
            // The minimum range is set on the config's tower prefab before the shadow opens; the
            // maximum is the 10 that LevelRig gives that same prefab.
            Resources.Load<BuildingConfigObject>("BuildingConfigs/Pricker").buildingConfig.buildingPrefab.GetComponent<Building>().minAttackRange = 4f;
            Give(ResourceType.Wood, 3);
            Press(Key.Tab);
            Press(Key.E);
            var circle = Object.FindObjectOfType<RangeCircle>().transform;
            // 80 points 4.5° apart: the 20th is a quarter of the way round, on +x.
            Assert.True(Vector3.Distance(At(4f, 0f), circle.Find("Min").GetComponent<LineRenderer>().GetPosition(20)) < 1e-4f);
            // The max ring shares the 80 points, so its 20th also lies on +x, at radius 10; the
            // 1e-4 tolerance absorbs rounding in the computed angles.
            Assert.True(Vector3.Distance(At(10f, 0f), circle.Find("Max").GetComponent<LineRenderer>().GetPosition(20)) < 1e-4f);
            // The filled band between the rings takes two triangles per segment, 3 indices each:
            // 80 × 6 = 480 indices.
            Assert.Equal(80 * 6, circle.GetComponent<MeshFilter>().mesh.triangles.Length);
        }

        /// <summary>
        /// Scene gives the site a complexity of 30 and room for one working minion.
        /// </summary>
        [Fact]
        public void AMinionWorksTheSiteUpIntoATower()
        {
            Level();
            Give(ResourceType.Wood, 3);
            Press(Key.Tab);
            Press(Key.E);
            Press(Key.E);
            var site = BuildingSite.all.Single();
            var position = site.transform.position;
            var minion = PawnMinion.all.Single();
            // The first work tick adds the minion's efficiency once, which the next two lines
            // check against the site.
            Until(() => site.complexity > 0, 10f);
            Assert.Equal(MinionState.Building, minion.state);
            Assert.Equal(minion.efficiency, site.complexity);
            var animator = site.GetComponent<Animator>();
            // The site's End trigger is set once complexity is full; its ExecuteBuild event is
            // then fired by hand, and a little over a second runs before the site is gone and the
            // tower stands in its place.
            Until(() => animator.GetTrigger("End"), 5f);
            Assert.True(site.isComplexityFull);

            animator.FireAnimationEvent("ExecuteBuild");
            LevelRig.RunSeconds(1.1f);
            Assert.False(site);
            var tower = Tower.all.Single(t => t.transform.position == position);
            Assert.Equal(BuildingType.Pricker, tower.buildingConfig.buildingType);
            // Finishing the build frees the minion and records the Pricker achievement and the
            // built towers stat.
            Assert.True(minion.isFree);
            Assert.Contains("BUILD_PRICKER", SteamUserStats.storedAchievements);
            Assert.Equal(1, SteamUserStats.storedStats["BUILT_TOWERS_STAT"]);
        }

        /// <summary>
        /// From the tower at (20, 0, 25) the flying monster is nearest at 3, near at about 4.1 and
        /// far at about 6.7, all within the range of 10; the flying one is left untouched and near
        /// is hit.
        /// </summary>
        [Fact]
        public void ATowerShootsTheClosestMonsterOfTheStagesItHitsArmorFirst()
        {
            Level();
            var tower = Pricker(At(20f, 25f));
            var flying = Monster(At(20f, 22f), MonsterStageType.Flying);
            var near = Monster(At(24f, 26f));
            var far = Monster(At(17f, 19f));
            // Giving near 2 armor makes the split between armor and flesh damage visible.
            near.maxArmor = 2;
            Shoot(tower);
            // 5 armor and 10 flesh damage, times 1.2 while the towers' field value is 10: armor takes 2 of the 6,
            // so 4/6 of the 12 flesh damage gets through.
            Assert.Equal(new[] { 0, 22, 30, 30 }, new[] { near.armor, near.health, flying.health, far.health });
        }

        /// <summary>
        /// The monster at about 1.8 from the tower is closer than the berserker at 2, yet the tower
        /// shoots the berserker that hit it.
        /// </summary>
        [Fact]
        public void AMonsterHittingAThornedTowerTakesThornsAndDrawsItsFire()
        {
            Level();
            var tower = Pricker(At(20f, 25f));
            tower.thornDamage = 5;
            var near = Monster(At(21.5f, 24f));
            var berserker = Monster(At(20f, 27f), MonsterStageType.Berserker);
            // Patience 0 lets the berserker, 2 away and so within its attack range of 3, attack at
            // once; LevelRig.PlayClips fires its hit.
            berserker.patience = 0f;
            Until(() => tower.health < tower.maxHealth, 3f);
            // The thorns leave the berserker at 24 of its 30.
            Assert.Equal(24, berserker.health);
            Shoot(tower);
            Assert.Equal(30, near.health);
            // At most 12: the arrow's 12 taken from 24, or less if further thorns landed in the
            // meantime.
            Assert.True(berserker.health <= 12);
        }

        /// <summary>
        /// near at about 2.8 is the closest, yet the forced target decides; the second force,
        /// coming within the switch time, is ignored until that time has passed.
        /// </summary>
        [Fact]
        public void ForcedTargetsSwitchOnlyAfterTheSwitchTime()
        {
            Level();
            var tower = Pricker(At(20f, 25f));
            var near = Monster(At(22f, 23f));
            var second = Monster(At(18f, 28f));
            var third = Monster(At(23f, 29f));
            LevelManager.ForceTowersToAttackMonster(second);
            LevelManager.ForceTowersToAttackMonster(third);
            Shoot(tower);
            // Only second took the arrow's 12.
            Assert.Equal(new[] { 30, 18, 30 }, new[] { near.health, second.health, third.health });
            // Once the switch time has run, forcing third again moves the tower onto it.
            LevelRig.RunSeconds(GameManager.gameSettings.towerTargetSwitchTime);
            LevelManager.ForceTowersToAttackMonster(third);
            Shoot(tower);
            Assert.Equal(new[] { 30, 18, 18 }, new[] { near.health, second.health, third.health });
        }

        [Fact]
        public void TeslaHopsWithHalfDamageAndTheBoomerBurstReachesTwoMonsters()
        {
            Level();
            // The tesla takes a Lightning object with a LineRenderer as its projectile prefab;
            // with two targets it reaches first at 3 and second at 5 from (20, 0, 25).
            var tesla = Spawn(BuildingType.TeslaDome, At(20f, 25f), LevelRig.Child("Lightning", _rig.prefabs).AddComponent<LineRenderer>().gameObject);
            tesla.teslaMaxTargetsCount = 2;
            var first = Monster(At(23f, 25f));
            var second = Monster(At(25f, 25f));
            Attack(tesla);
            LevelRig.RunSeconds(1f);
            // The hop deals half: 2 armor and 5 flesh damage, times 1.2.
            Assert.Equal(new[] { 18, 24 }, new[] { first.health, second.health });

            var grenade = Projectile(ProjectileType.BoomerGrenade);
            SceneData.Set(grenade.GetComponent<Projectile>(), "_range", 3f);
            var boomer = Spawn(BuildingType.Boomer, At(20f, 22f), grenade);
            // The grenade's body rolls on the ground from the fire point; the muzzle gives its sprite's height.
            boomer.firePoint = boomer.transform;
            boomer.boomerMuzzlePoint = boomer.transform.Find("FirePoint");
            // The tesla is destroyed so that only the boomer attacks: its grenade lands on first,
            // about 4.2 from (20, 0, 22), and second, 2 further on, lies within the burst's range
            // of 3.
            Object.Destroy(tesla.gameObject);
            Shoot(boomer);
            // Each takes 12 more: 18 to 6 and 24 to 12.
            Assert.Equal(new[] { 6, 12 }, new[] { first.health, second.health });
        }

        /// <summary>
        /// Both monsters stand 2 from the hammer at (20, 0, 25).
        /// </summary>
        [Fact]
        public void AQuakeHammerStunsFreezesAndBurnsTheMonstersInRangeUntilDeathRemovesIt()
        {
            Level();
            var burn = Debuff(DebuffEffectType.Burn, 3f);
            // Burn damage is set after Debuff, which leaves every field it does not set at zero.
            burn.armorDamagePerSecond = burn.fleshDamagePerSecond = 5;
            var quake = Quake(Debuff(DebuffEffectType.Stun, 1.5f), Debuff(DebuffEffectType.Freeze, 3f, 50, 0.5f), burn);
            // A cooldown of 0.5 lets the second Attack follow soon after the first.
            quake.attackCooldown = 0.5f;
            var monsters = new[] { Monster(At(22f, 25f)), Monster(At(18f, 25f)) };
            Attack(quake);
            Attack(quake);
            // The second hit renewed the effects on both: stunned past the first stun's end, one burn tick.
            LevelRig.RunSeconds(1.2f);
            foreach (var monster in monsters)
            {
                Assert.True(monster.isFrozenMovement);
                Assert.Equal(0.5f, Speed(monster));
                Assert.Equal(24, monster.health);
            }
            // Killing monsters[0] empties its active effects at once.
            monsters[0].ReceiveDamage(100);
            Assert.Empty(monsters[0].activeEffects);
            // Two more seconds end the freeze on the other monster, so speed is back to 1, while
            // the burn has taken it from 24 to 12.
            LevelRig.RunSeconds(2f);
            Assert.False(monsters[1].isFrozenMovement);
            Assert.Equal(1f, Speed(monsters[1]));
            Assert.Equal(12, monsters[1].health);
        }

        /// <summary>
        /// Each tower has only its own monster within its range of 10: hit is about 3.2 from the
        /// bursting tower and poisoned about 7.1 from the poisoning one, while every other pair is
        /// more than 12 apart.
        /// </summary>
        [Fact]
        public void ArrowsBurstIntoAreaDamageAndLeavePoisonPuddles()
        {
            Level();
            var area = Debuff(DebuffEffectType.Area, 0f);
            // A burst of range 3 around hit reaches beside, about 1.8 away.
            area.explosionRange = 3f;
            area.areaArmorDamage = area.areaFleshDamage = 5;
            var poison = Debuff(DebuffEffectType.Poison, 2f);
            poison.armorDamagePerSecond = poison.fleshDamagePerSecond = 5;
            // The puddle lasts 1 second and covers 2 around the point where it lands.
            poison.poisionPuddleLifeTime = 1f;
            poison.poisionPuddleRange = 2f;
            var bursting = Pricker(At(20f, 25f), area);
            var poisoning = Pricker(At(3f, 32f), poison);
            var hit = Monster(At(23f, 26f));
            var beside = Monster(At(24.5f, 27f));
            var poisoned = Monster(At(10f, 33f));
            Shoot(bursting);
            // The arrow's 12 and the burst's 6 on the monster hit, the burst's 6 beside it.
            Assert.Equal(new[] { 12, 24 }, new[] { hit.health, beside.health });

            Shoot(poisoning);
            var puddle = Object.FindObjectOfType<PoisonPuddle>();
            // The puddle lies at the poisoned monster's ground position, and the poison is among
            // its effects.
            Assert.Equal(poisoned.groundPosition, puddle.transform.position);
            Assert.Contains(poisoned.activeEffects, e => e.debuffParameters.type == DebuffEffectType.Poison);
            var animator = puddle.GetComponent<Animator>();
            // The End trigger marks the puddle's end; its DestroyPoisonPuddle event is then fired
            // by hand.
            Until(() => animator.GetTrigger("End"), 2f);
            animator.FireAnimationEvent("DestroyPoisonPuddle");
            // Once the puddle no longer renews it, the poison ticks twice.
            LevelRig.RunSeconds(2.1f);
            Assert.False(puddle);
            // 30 less the arrow's 12 and two ticks of 6 leaves 6.
            Assert.Equal(6, poisoned.health);
        }

        [Fact]
        public void AnArrowsTrailStartsItsSparksOnlyAboveTheirSpeed()
        {
            Level();
            var arrow = Projectile(ProjectileType.PrickerArrow);
            var trail = arrow.AddComponent<LineTrail>();
            // The sparks are a child of the arrow and are kept from playing on awake, so they only
            // run if the trail starts them.
            var sparks = LevelRig.Child("Sparks", arrow.transform).AddComponent<ParticleSystem>();
            SceneData.Set(sparks, "m_PlayOnAwake", false);
            SceneData.Set(trail, "_particles", sparks);
            // The arrow flies at 20 a second, from a fire point far from the origin; its sparks need 25.
            SceneData.Set(trail, "_velocityForParticlesActivation", 25f);
            var tower = Spawn(BuildingType.Pricker, At(20f, 25f), arrow);
            // The monster 5 ahead of the tower is its target.
            Monster(At(20f, 30f));
            Attack(tower);
            Frame();
            Frame();
            // Two frames into the flight the projectile's sparks are still stopped, as its speed
            // of 20 stays under the threshold of 25.
            Assert.True(Object.FindObjectOfType<Projectile>().GetComponentInChildren<ParticleSystem>().isStopped);
        }

        [Fact]
        public void ALowerPriorityEffectLeavesTheActiveOneAndImmuneStagesIgnoreEffects()
        {
            Level();
            // All three hammers stand at (20, 0, 25), with the two monsters 2 to either side.
            var weak = Quake(Debuff(DebuffEffectType.Freeze, 5f, 30, 0.9f));
            var strong = Quake(Debuff(DebuffEffectType.Freeze, 5f, 70, 0.2f));
            var strongest = Quake(Debuff(DebuffEffectType.Freeze, 5f, 90, 0.6f));
            var monster = Monster(At(22f, 25f));
            var immune = Monster(At(18f, 25f));
            // Freeze immunity of priority 80 blocks the freezes of 30 and 70 but not the one of
            // 90.
            immune.stages[0].debuffsImmunity = new[] { new DebuffImmunity { type = DebuffEffectType.Freeze, priority = 80 } };
            Attack(strong);
            // The weak freeze, priority 30, does not replace the strong one of 70, so speed stays
            // 0.2, while the immune monster keeps 1.
            Attack(weak);
            Assert.Equal(0.2f, Speed(monster));
            Assert.Equal(1f, Speed(immune));
            // Priority 90 beats both the active 70 and the immunity's 80, so both monsters drop to
            // 0.6.
            Attack(strongest);
            Assert.Equal(0.6f, Speed(monster));
            Assert.Equal(0.6f, Speed(immune));
        }

        [Fact]
        public void APlayersStoneStunsShorterEachTimeUntilItNoLongerStuns()
        {
            Level();
            // The monster stands 6 in front of the player; Scene gives the stone a 2 second stun
            // and a decrease factor of 0.5.
            var monster = Monster(At(10f, 16f));
            Sling(monster);
            Assert.True(monster.isFrozenMovement);
            // Each stun lasts half the one before (the scene's decrease factor), even when it lands on a running one.
            Sling(monster);
            Until(() => !monster.isFrozenMovement, 1.2f);
            Sling(monster);
            Assert.True(monster.isFrozenMovement);
            Until(() => !monster.isFrozenMovement, 0.6f);
            // Halving again gives 0.25; this sling no longer freezes the monster, and 0.25 is the
            // stun time it keeps.
            Sling(monster);
            Assert.False(monster.isFrozenMovement);
            Assert.Equal(0.25f, monster.playerStunTime);
        }

        [Fact]
        public void ATowerIsRepairedByAMinionUpgradedAndDismantledForAFullRefund()
        {
            Level();
            // The tower at (12, 0, 11) lies within the player's detection distance of 5 from (10,
            // 0, 10), so it becomes the highlighted interactable.
            var tower = Spawn(BuildingType.Pricker, At(12f, 11f));
            // 20 of its 50 health, for the minion to repair after E.
            tower.ReceiveDamage(20);
            Until(() => player.highlightedInteractable == tower, 1f);
            Press(Key.E);
            Until(() => tower.isHealthFull, 10f);
            Assert.True(PawnMinion.all.Single().isFree);

            // Two slime is the upgrade's cost, all of it spent on F.
            Give(ResourceType.Slime, 2);
            Until(() => player.highlightedInteractable == tower, 1f);
            Frame();
            // F upgrades: the old tower is destroyed and a tower marked Pricker_V2 (set up in
            // Scene) stands in its place.
            Press(Key.F);
            Assert.False(tower);
            var upgraded = Tower.all.Single(t => t.upgradeType == BuildingUpgradeType.Pricker_V2);
            Assert.Equal(At(12f, 11f), upgraded.transform.position);
            Assert.Equal(0, Count(ResourceType.Slime));
            Assert.Contains("UPGRADE_TOWER", SteamUserStats.storedAchievements);

            Until(() => player.highlightedInteractable == upgraded, 1f);
            // Holding Q for half a second dismantles the upgraded tower.
            Hold(Key.Q, 0.5f);
            Assert.True(upgraded.isDestroyed);
            // The base tier's cost, in one piece.
            var item = Item.all.Single();
            Assert.Equal(ResourceType.Wood, item.resourcePackage.type);
            Assert.Equal(3, item.resourcePackage.count);
        }

        [Fact]
        public void ABuildingDestroyedByMonstersDropsItsCostInPacksOfFiveOnce()
        {
            Level();
            // The berserker, 2 from the tesla and with patience 0, attacks at once until the tesla
            // is destroyed within 5 seconds.
            var tesla = Spawn(BuildingType.TeslaDome, At(20f, 25f));
            var berserker = Monster(At(20f, 27f), MonsterStageType.Berserker);
            berserker.patience = 0f;
            Until(() => tesla.isDestroyed, 5f);
            // 4 wood and 6 stone: the wood whole, the stone as 5 and 1.
            Assert.Equal(new[] { 1, 4, 5 }, Item.all.Select(i => i.resourcePackage.count).OrderBy(c => c));
            // Damage after destruction drops nothing more, so there are still 3 items.
            tesla.ReceiveDamage(10);
            Assert.Equal(3, Item.all.Count);
        }

        [Fact]
        public void MonstersDropTheirWavesLootAndBossesMore()
        {
            Level();
            // Slime for two monsters of the first wave and three of the second, freeze ammo for one.
            Assert.True(LevelRig.RunUntil(() =>
            {
                LevelManager.isWaveInvoked = true;
                // The monsters are copied to an array first so the kills can change
                // PawnMonster.all while the loop walks it.
                PawnMonster.all.ToArray().ForEach(m => m.ReceiveDamage(100));
                return LevelManager.currentWaveIndex == 2 && PawnMonster.all.Count == 0;
            }, 40f));
            Assert.Equal(5, Item.all.Count(i => i.resourcePackage.type == ResourceType.Slime));
            Assert.Single(Item.all, i => i.isProjectile && i.projectileEffectType == DebuffEffectType.Freeze);

            // A boss spawned by hand and initialized with the slime item prefab; 1000 damage
            // exceeds its health of 200.
            var boss = Object.Instantiate(_rig.bossPrefab, At(20f, 25f), Quaternion.identity).GetComponent<PawnBoss>();
            boss.Initialize(-1, null, DebuffEffectType.Unspecified, _rig.itemPrefabs[ResourceType.Slime]);
            boss.ReceiveDamage(1000);
            // The boss's drop is the last item, its count the settings' boss loot multiplier.
            Assert.Equal(GameManager.gameSettings.bossLootMultipier, Item.all.Last().resourcePackage.count);
        }

        // ------------------------------------------------------------------------ the level

        private void Level()
        {
            // Builds level 0 with Scene as its extra scene, so Scene runs inside each build of the
            // scene, before the level's first frame.
            LevelRig.Build(0, r => r.extraScene = Scene);
        }

        private void Scene(LevelRig rig)
        {
            _rig = rig;
            // Moves the player's spawn point to (10, 0, 10), the start every test counts from.
            GameObject.Find("PlayerPoint").transform.position = At(10f, 10f);
            // The BuildButton reads its Button from the _button field; the first test invokes that
            // Button's onClick.
            var button = SceneData.Add<BuildButton>("BuildButton");
            SceneData.Set(button, "_button", button.gameObject.AddComponent<Button>());

            // The Pricker's shadow template: speed 10, the clear and obstructed children it
            // switches between, and a range circle with a mesh and two line renderers.
            var shadow = rig.Prefab<BuildingShadow>("PrickerShadow");
            shadow.movementSpeed = 10f;
            shadow.clearShadow = LevelRig.Child("Clear", shadow.transform);
            shadow.obstructedShadow = LevelRig.Child("Obstructed", shadow.transform);
            var circle = LevelRig.Child("RangeCircle", shadow.transform);
            circle.AddComponent<MeshFilter>();
            SceneData.Set(circle.AddComponent<RangeCircle>(), "_minRangeLine", LevelRig.Child("Min", circle.transform).AddComponent<LineRenderer>());
            SceneData.Set(circle.GetComponent<RangeCircle>(), "_maxRangeLine", LevelRig.Child("Max", circle.transform).AddComponent<LineRenderer>());
            // A 2 by 2 trigger with a kinematic rigidbody, since Unity reports trigger overlaps
            // only when one side has a rigidbody, to meet the towers' BuildDetection boxes.
            shadow.GetComponentInChildren<BoxCollider>(true).isTrigger = true;
            shadow.GetComponentInChildren<BoxCollider>(true).size = new Vector3(2f, 1f, 2f);
            shadow.gameObject.AddComponent<Rigidbody>().isKinematic = true;

            // The site template: 30 complexity, room for one minion, a noMinionIndicator child and
            // a colour for its complexity bar.
            var site = rig.Prefab<BuildingSite>("PrickerSite");
            site.buildingType = BuildingType.BuildingSite;
            site.maxComplexity = 30;
            site.workingMinionsLimit = 1;
            site.noMinionIndicator = LevelRig.Child("NoMinion", site.transform);
            SceneData.Set(site.GetComponentInChildren<EntityUI>(true), "_barColorConfigs", new[] { new BarColorConfig { barColor = BarColor.Complexity, color = Color.yellow } });

            // The Pricker config places through this shadow and this site.
            var pricker = Resources.Load<BuildingConfigObject>("BuildingConfigs/Pricker").buildingConfig;
            pricker.shadowPrefab = shadow.gameObject;
            pricker.buildingSitePrefab = site.gameObject;

            // The upgrade tier is made available and given a fresh Pricker tower marked
            // Pricker_V2, the mark the upgrade test finds it by.
            var upgrade = Resources.Load<BuildingConfigObject>("BuildingConfigs/Pricker_V2").buildingConfig;
            upgrade.available = true;
            upgrade.buildingPrefab = TowerPrefab(BuildingType.Pricker, null);
            upgrade.buildingPrefab.GetComponent<Tower>().upgradeType = BuildingUpgradeType.Pricker_V2;

            SceneData.Set(GameManager.instance, "_upgradeEffectPrefab", LevelRig.Child("UpgradeEffect", rig.prefabs));
            // The poison puddle template needs an Animator for its End trigger and its
            // DestroyPoisonPuddle event.
            var puddle = LevelRig.Child("PoisonPuddle", rig.prefabs);
            puddle.AddComponent<Animator>();
            puddle.AddComponent<PoisonPuddle>();
            var debuffs = Object.FindObjectOfType<DebuffManager>();
            SceneData.Set(debuffs, "_poisionPuddlePrefab", puddle);
            // Each player stun lasts half the one before.
            SceneData.Set(debuffs, "_playerStunDecreaseFactor", 0.5f);

            // Every player projectile entry gets the same stone, carrying a 2 second stun.
            var stone = Projectile(ProjectileType.PlayerProjectile, Debuff(DebuffEffectType.Stun, 2f));
            foreach (var entry in Resources.Load<PlayerProjectilesLibrary>("Libraries/PlayerProjectilesLibrary").playerProjectiles)
                entry.projectilePrefab = stone;

            // The monster's collider goes on the ProjectileMonster layer, and its target point
            // sits 0.5 above it.
            rig.monsterPrefab.transform.Find("Collider").gameObject.layer = LayerMask.NameToLayer("ProjectileMonster");
            rig.monsterPrefab.GetComponent<PawnMonster>().targetPoint = LevelRig.Child("Target", rig.monsterPrefab.transform, Vector3.up * 0.5f).transform;
        }

        /// <summary>
        /// Each call builds a new template under the prefabs holder and instantiates it, so changes
        /// to one template reach only that tower; Initialize is run by hand on the instance.
        /// </summary>
        private Tower Spawn(BuildingType type, Vector3 position, GameObject projectile = null, params DebuffParameters[] debuffs)
        {
            var instance = Object.Instantiate(TowerPrefab(type, projectile, debuffs), position, Quaternion.identity).GetComponent<Tower>();
            instance.Initialize();
            return instance;
        }

        /// <summary>
        /// A Pricker whose arrows carry the given debuffs.
        /// </summary>
        private Tower Pricker(Vector3 position, params DebuffParameters[] arrowDebuffs) =>
            Spawn(BuildingType.Pricker, position, Projectile(ProjectileType.PrickerArrow, arrowDebuffs));

        /// <summary>A quake hammer that deals no damage of its own, by the monsters at (22, 0, 25) and (18, 0, 25).</summary>
        private Tower Quake(params DebuffParameters[] debuffs)
        {
            var quake = Spawn(BuildingType.QuakeHammer, At(20f, 25f), null, debuffs);
            quake.armorDamage = 0;
            return quake;
        }

        /// <summary>
        /// Every test tower has 50 health, range 10, 5 armor and 10 flesh damage, one attack a
        /// second and field value 0.
        /// </summary>
        private GameObject TowerPrefab(BuildingType type, GameObject projectile, params DebuffParameters[] debuffs)
        {
            var tower = _rig.Prefab<Tower>(type.ToString());
            tower.buildingType = type;
            tower.maxHealth = 50;
            tower.maxAttackRange = 10f;
            tower.armorDamage = 5;
            tower.fleshDamage = 10;
            tower.attackCooldown = 1f;
            tower.fieldValue = 0f;
            // The fire point sits 2 above the tower.
            tower.firePoint = LevelRig.Child("FirePoint", tower.transform, Vector3.up * 2f).transform;
            tower.projectilePrefab = projectile;
            tower.debuffsParameters = debuffs;
            // The BuildDetection box is what the shadow's trigger meets during placement.
            var detection = LevelRig.Child("BuildDetection", tower.transform);
            detection.layer = LayerMask.NameToLayer("BuildDetection");
            detection.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);
            return tower.gameObject;
        }

        private GameObject Projectile(ProjectileType type, params DebuffParameters[] debuffs)
        {
            // Projectile templates sit under the prefabs holder on the ProjectilePlayer layer and
            // fly at 20 a second; their private fields are written through SceneData.Set.
            var projectile = LevelRig.Child(type.ToString(), _rig.prefabs);
            projectile.layer = LayerMask.NameToLayer("ProjectilePlayer");
            var component = projectile.AddComponent<Projectile>();
            SceneData.Set(component, "_type", type);
            SceneData.Set(component, "_speed", 20f);
            SceneData.Set(component, "_debuffsParameters", debuffs);
            SceneData.Set(component, "_animatedSprite", LevelRig.Child("Sprite", projectile.transform).AddComponent<SpriteRenderer>());
            return projectile;
        }

        /// <summary>A monster of the prefab that stays where it is put.</summary>
        private PawnMonster Monster(Vector3 position, MonsterStageType stage = MonsterStageType.Melee)
        {
            var monster = Object.Instantiate(_rig.monsterPrefab, position, Quaternion.identity).GetComponent<PawnMonster>();
            monster.stages[0].type = stage;
            // Terrain speed 0 keeps the monster where it was put.
            monster.stages[0].terrainSpeed = 0f;
            return monster;
        }

        private static DebuffParameters Debuff(DebuffEffectType type, float duration, int priority = 50, float freezingFactor = 0f)
        {
            // GetUninitializedObject skips every constructor and field initializer, so each field
            // not set below starts at zero or null.
            var debuff = (DebuffParameters)RuntimeHelpers.GetUninitializedObject(typeof(DebuffParameters));
            debuff.type = type;
            debuff.effectDuration = duration;
            debuff.priority = priority;
            debuff.freezingFactor = freezingFactor;
            return debuff;
        }

        /// <summary>Waits for the tower's Attack trigger and plays the attack clip's event.</summary>
        private static void Attack(Tower tower)
        {
            var animator = tower.GetComponent<Animator>();
            Until(() => animator.GetTrigger("Attack"), 5f);
            // The trigger is reset after the wait so the next Attack waits for a new one;
            // StartAttack is then fired as the clip's event.
            animator.ResetTrigger("Attack");
            animator.FireAnimationEvent("StartAttack");
        }

        private static void Shoot(Tower tower)
        {
            // Attacks, then waits until every projectile has landed.
            Attack(tower);
            Landed();
        }

        /// <summary>
        /// Fails when a projectile still exists after 3 seconds, and passes at once when none
        /// exists.
        /// </summary>
        private static void Landed() => Until(() => !Object.FindObjectOfType<Projectile>(), 3f);

        /// <summary>The player's sling, aimed with the mouse at the target, fully charged, and its clip's events.</summary>
        private static void Sling(EntityBase target)
        {
            // The mouse aims at the target's screen point; the right button held for 0.6 s charges
            // the sling fully before release.
            InputSystem.SetValue(Mouse.current.position, (Vector2)Camera.main.WorldToScreenPoint(target.transform.position));
            InputSystem.Press(Mouse.current.rightButton);
            LevelRig.RunSeconds(0.6f);
            InputSystem.Release(Mouse.current.rightButton);
            Frame();
            var animator = player.GetComponent<Animator>();
            // The attack must be in its Execute phase; PerformAttack throws the stone and
            // EndAttack closes the attack, both fired by hand.
            Assert.Equal((int)AttackPhase.Execute, animator.GetInteger("Attack"));
            animator.FireAnimationEvent("PerformAttack");
            animator.FireAnimationEvent("EndAttack");
            Landed();
        }

        /// <summary>
        /// Fails the test when the condition does not hold within the time.
        /// </summary>
        private static void Until(System.Func<bool> condition, float seconds) => Assert.True(LevelRig.RunUntil(condition, seconds));

        /// <summary>
        /// A freeze shows as the monster animator's speed: 1 when not slowed, the freezing factor
        /// while frozen.
        /// </summary>
        private static float Speed(PawnMonster monster) => monster.GetComponent<Animator>().speed;

        public override void Dispose()
        {
            // Up to four engine exceptions are read before base.Dispose resets the engine; the
            // joined text is empty when there were none.
            var exceptions = string.Join("\n----\n", Engine.exceptions.Take(4));
            base.Dispose();
            // Fails only after cleanup, so the data folder is removed either way.
            Assert.True(exceptions.Length == 0, exceptions);
        }

        private static void Give(ResourceType type, int count) => LevelManager.AddResourceToInventory(new ResourcePackage(type, count));

        /// <summary>
        /// The player's stock of that resource, from the level manager's inventory.
        /// </summary>
        private static int Count(ResourceType type) => LevelManager.GetPlayerResource(type).count;

        /// <summary>
        /// One frame of LevelRig.Frame, 1/20 s.
        /// </summary>
        private static void Frame() => Engine.RunFrame(LevelRig.Frame);

        private static void Press(Key key)
        {
            // The key is down for one frame and up for another.
            InputSystem.PressKey(key);
            Frame();
            InputSystem.ReleaseKey(key);
            Frame();
        }

        private static void Hold(Key key, float seconds)
        {
            // RunSeconds plays the clips while the key is down.
            InputSystem.PressKey(key);
            LevelRig.RunSeconds(seconds);
            InputSystem.ReleaseKey(key);
            Frame();
        }

        /// <summary>
        /// A point on the ground plane, with y always 0.
        /// </summary>
        private static Vector3 At(float x, float z) => new Vector3(x, 0f, z);
    }
}
