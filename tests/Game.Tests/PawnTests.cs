/*
 * Plays levels built by LevelRig and checks how the player, minions, monsters, bosses, resources
 * and items behave. Input goes through InputSystem keys and the mouse, and time advances with
 * LevelRig.RunSeconds and RunUntil. Animation events are fired by hand with FireAnimationEvent,
 * and RunWorking does this for work clips while it waits. HUD widgets are found by child name
 * through small helpers. Some tests replace NavMesh.areaAt to give the ground areas, and Dispose
 * clears it so the override ends with that test. Kills and achievements are checked through the
 * stats and achievements SteamUserStats stores.
 */
using System;
using System.Linq;
using System.Threading;
using Example;
using Steamworks;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The player, minions, monsters, resources and items in a level, the player driven through its input actions.</summary>
    public class PawnTests : GameTest
    {
        /// <summary>
        /// Animator bool parameters RunWorking checks. If any of them is true, the pawn is playing
        /// a work clip that would fire ApplyInteractionHit.
        /// </summary>
        private static readonly string[] WorkClips = { "AxeHarvest", "PickaxeHarvest", "PickUp" };

        /// <summary>
        /// Read again on every use, so it always refers to the player of the last LevelRig.Build.
        /// </summary>
        private static PawnPlayer player => LevelRig.player;

        public override void Dispose()
        {
            // Cleared before base disposal so the area function set by one test does not reach the
            // next.
            NavMesh.areaAt = null;
            base.Dispose();
        }

        [Fact]
        public void ThePlayerWalksByAxisClickAndHeldCursorFasterOnRoadsAndOpensTheBuildPanel()
        {
            LevelRig.Build();
            // Ground past x = 6 reports area 3 and the rest reports 0. The speeds below show area
            // 3 is walked faster: 4 off it, 5 on it.
            NavMesh.areaAt = p => p.x > 6f ? 3 : 0;
            LevelRig.RunSeconds(0.5f);

            InputSystem.PressKey(Key.D);
            LevelRig.RunSeconds(1f);
            // After one second of D the player is still at x ≤ 6 and walks at 4. After 2.5 seconds
            // it has crossed onto area 3 at speed 5.
            Assert.Equal(4f, player.navMeshAgent.speed, 3);
            LevelRig.RunSeconds(1.5f);
            InputSystem.ReleaseKey(Key.D);
            Assert.Equal(5f, player.navMeshAgent.speed, 3);
            Assert.InRange(player.transform.position.x, 9f, 12f);
            // D moves the player along x only, so z keeps its starting value of 4.
            Assert.Equal(4f, player.transform.position.z, 3);

            var point = new Vector3(12f, 0f, -6f);
            ClickAt(point);
            Assert.True(LevelRig.RunUntil(() => Vector3.Distance(player.transform.position, point) <= 2f, 5f));

            var from = player.transform.position;
            // The cursor is held 8 units ahead in +z for 1.5 seconds. The player follows it mostly
            // in z, more than 3 units, with under half a unit of drift in x.
            InputSystem.SetValue(Mouse.current.position, (Vector2)player.playerCamera.WorldToScreenPoint(from + Vector3.forward * 8f));
            InputSystem.Press(Mouse.current.leftButton);
            LevelRig.RunSeconds(1.5f);
            InputSystem.Release(Mouse.current.leftButton);
            LevelRig.RunSeconds(0.1f);
            var held = player.transform.position;
            LevelRig.RunSeconds(0.5f);
            Assert.True(held.z > from.z + 3f && Mathf.Abs(held.x - from.x) < 0.5f);
            // Once the button is released, the player stops where it stood 0.1 seconds later and
            // does not drift on.
            Assert.Equal(held, player.transform.position);

            var panel = player.GetComponentInChildren<BuildPanel>().GetComponent<Animator>();
            // Deactivated and active again, the player and its build panel still answer the panel's key.
            var playerObject = player.gameObject;
            playerObject.SetActive(false);
            playerObject.SetActive(true);
            Tap(Key.Tab);
            Assert.Equal(PlayerPhase.BuildPanel, player.phase);
            Assert.Equal((int)BuildPanelState.InfoOff, panel.GetInteger("State"));
            // While the build panel is open, D does not move the player.
            Hold(Key.D, 0.5f);
            Assert.Equal(held, player.transform.position);
            Tap(Key.Tab);
            Assert.Equal(PlayerPhase.Default, player.phase);
            Assert.Equal((int)BuildPanelState.Off, panel.GetInteger("State"));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void TheNearestEntityShowsItsOptionsAndHeldOptionsFillThenCallTheWaveOrDestroyATower()
        {
            // Level 0, with build-detection boxes added to the tower prefab and the scene's tower
            // before the level runs.
            LevelRig.Build(0, r => r.extraScene = TowerDropAreas);
            // Deactivated and active again after its start, the player still highlights and answers its input.
            LevelRig.RunSeconds(0.05f);
            var playerObject = player.gameObject;
            playerObject.SetActive(false);
            playerObject.SetActive(true);
            LevelRig.RunSeconds(0.5f);
            var playerBase = LevelRig.playerBase;

            Assert.Same(playerBase, player.highlightedInteractable);
            // Highlighting is shown through the sprite material's "_Highlight" colour.
            Assert.Equal(new Color(0.7f, 0.7f, 0.7f, 0f), playerBase.GetComponentInChildren<SpriteRenderer>().material.GetColor("_Highlight"));
            var complete = Option(InteractOptionType.CompleteLevel);
            var wave = Option(InteractOptionType.InvokeWave);
            // The base offers exactly two options, and only the wave option can be used, bound to
            // Q, while completing the level, bound to E, cannot.
            Assert.Equal(2, Object.FindObjectOfType<InteractionsHUBContainer>().interactOptions.Count);
            Assert.False(complete.isOptionActive);
            Assert.True(wave.isOptionActive);
            Assert.Same(KeySprite(Key.E), Image(complete, "_inputImage").sprite);
            Assert.Same(KeySprite(Key.Q), Image(wave, "_inputImage").sprite);
            Tap(Key.E);

            InputSystem.PressKey(Key.Q);
            // After 0.2 seconds the hold is partly filled and the wave has not started yet.
            LevelRig.RunSeconds(0.2f);
            Assert.Equal(PlayerPhase.HoldingAction, player.phase);
            Assert.InRange(Image(wave, "_holdFillImage").fillAmount, 0.1f, 0.9f);
            Assert.False(LevelManager.isWaveInvoked);
            LevelRig.RunSeconds(0.4f);
            // The hold completes somewhere between 0.2 and 0.6 seconds, and releasing Q after it
            // leaves the wave invoked.
            InputSystem.ReleaseKey(Key.Q);
            Assert.True(LevelManager.isWaveInvoked);
            Assert.Equal(PlayerPhase.Default, player.phase);
            // Invoking the wave leaves a single slime item exactly 3 units from the base.
            var prize = Assert.Single(Item.all);
            Assert.Equal(ResourceType.Slime, prize.resourcePackage.type);
            Assert.Equal(3f, Vector3.Distance(prize.transform.position, playerBase.transform.position), 3);

            var tower = Tower.all.Single();
            // Clicking half a unit beside the tower brings the player near enough to highlight it.
            ClickAt(tower.transform.position + new Vector3(0.5f, 0f, 0f));
            Assert.True(LevelRig.RunUntil(() => player.highlightedInteractable == tower, 10f));
            Assert.True(Option(InteractOptionType.DestroyBuilding).isOptionActive);
            // The tower has taken no damage, and the repair option cannot be used.
            Assert.False(Option(InteractOptionType.SendMinionToRepair).isOptionActive);
            Hold(Key.Q, 0.6f);
            Assert.True(tower.isDestroyed);
            var refund = Item.all.Single(i => i != prize).resourcePackage;
            // Destroying the tower drops a refund of 3 wood, next to the earlier slime prize.
            Assert.Equal((ResourceType.Wood, 3), (refund.type, refund.count));

            // A point far from every entity, so once there nothing is highlighted.
            ClickAt(new Vector3(-30f, 0f, 34f));
            Assert.True(LevelRig.RunUntil(() => !player.highlightedInteractable, 10f));
            LevelRig.RunSeconds(0.1f);
            // 0.1 seconds after the highlight ends, no options container is left.
            Assert.Empty(Object.FindObjectsOfType<InteractionsHUBContainer>());
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void GatheredWoodIsCarriedSlowerIntoTheBaseItemsArePickedUpArtifactsGoStraightIn()
        {
            LevelRig.Build();
            LevelRig.RunSeconds(0.5f);
            var wood = LevelRig.Resource("wood-guid");
            var animator = player.GetComponent<Animator>();

            WalkTo(wood, new Vector3(-10f, 0f, 6f));
            // R makes the player work the highlighted wood itself, with the axe clip.
            Tap(Key.R);
            Assert.True(LevelRig.RunUntil(() => player.phase == PlayerPhase.IntaractionWithEntity, 5f));
            Assert.True(animator.GetBool("AxeHarvest"));
            Assert.True(wood.isLocked);
            // Each hit is fired by hand, as the clip's animation event would be. The first hit
            // only raises the resource's health to 10 and gives nothing.
            animator.FireAnimationEvent("ApplyInteractionHit");
            Assert.Equal((10, 0), (wood.health, wood.stageIndex));
            Assert.False(player.hasResources);
            animator.FireAnimationEvent("ApplyInteractionHit");
            // The second hit reaches 20 and the next stage. The resource hands out 5 wood and is
            // unlocked again, without being destroyed.
            Assert.Equal((20, 1), (wood.health, wood.stageIndex));
            Assert.False(wood.isDestroyed || wood.isLocked);
            Assert.Equal((ResourceType.Wood, 5), (player.resourcePackage.type, player.resourcePackage.count));
            LevelRig.RunSeconds(0.3f);
            // Carrying cuts the walk speed from 4 to 3.6, a factor of 0.9.
            Assert.Equal(3.6f, player.navMeshAgent.speed, 3);

            ClickAt(new Vector3(0f, 0f, 5f));
            // Walking into the base unloads the carried wood into the level's stock of 5 and sets
            // the base's "Interact" trigger.
            Assert.True(LevelRig.RunUntil(() => !player.hasResources, 10f));
            Assert.Equal(5, LevelManager.GetPlayerResource(ResourceType.Wood).count);
            Assert.True(LevelRig.playerBase.GetComponent<Animator>().GetTrigger("Interact"));

            var itemPoint = player.transform.position + new Vector3(0f, 0f, 3f);
            // Two slime in one item, and an artifact item 3 units to its side.
            LootManager.SpawnResourceLoot(GameManager.GetItemPrefab(ResourceType.Slime), itemPoint, 2);
            LootManager.SpawnResourceLoot(GameManager.GetItemPrefab(ResourceType.Artifact), itemPoint + new Vector3(3f, 0f, 0f));
            var slime = Item.all.Single(i => i.resourcePackage.type == ResourceType.Slime);
            WalkTo(slime, itemPoint);
            Tap(Key.R);
            Assert.True(RunWorking(() => player.hasResources, 5f));
            Assert.Equal((ResourceType.Slime, 2), (player.resourcePackage.type, player.resourcePackage.count));
            // Picking up the artifact adds it straight to the level's stock while the slime stays
            // carried.
            var artifact = Item.all.Single(i => i.resourcePackage.isArtifact);
            WalkTo(artifact, artifact.transform.position);
            Tap(Key.R);
            Assert.True(RunWorking(() => LevelManager.GetPlayerResource(ResourceType.Artifact).count > 0, 5f));
            Assert.Equal(1, LevelManager.GetPlayerResource(ResourceType.Artifact).count);
            Assert.Equal(ResourceType.Slime, player.resourcePackage.type);

            LevelRig.RunSeconds(0.2f);
            // Q is pressed a moment after the pickup and held long enough to fill the drop option,
            // as the wave hold above.
            InputSystem.PressKey(Key.Q);
            LevelRig.RunSeconds(0.2f);
            Assert.InRange(Image(Option(InteractOptionType.DropCarryResources), "_holdFillImage").fillAmount, 0.1f, 0.9f);
            LevelRig.RunSeconds(0.4f);
            InputSystem.ReleaseKey(Key.Q);
            Assert.False(player.hasResources);
            var dropped = Item.all.Single(i => !i.isDestroyed);
            Assert.Equal((ResourceType.Slime, 2), (dropped.resourcePackage.type, dropped.resourcePackage.count));
            // The dropped load keeps its type and count and lands on the player's ground position.
            Assert.Equal(player.groundPosition, dropped.transform.position);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void AChargedSlingShotFliesByItsChargeAndPickedUpAmmoLastsItsTimeOnThePanel()
        {
            var rig = LevelRig.Build();
            // Must be set up before the level runs, so every ammo type has a prefab to fire.
            PlayerProjectilePrefab(rig);
            LevelRig.RunSeconds(0.5f);
            var animator = player.GetComponent<Animator>();
            var camera = Object.FindObjectOfType<StrategyCamera>().transform;

            // The aim point is 10 units to the player's right, so the camera and the shot can be
            // checked for moving right.
            InputSystem.SetValue(Mouse.current.position, (Vector2)player.playerCamera.WorldToScreenPoint(player.transform.position + Vector3.right * 10f));
            InputSystem.Press(Mouse.current.rightButton);
            LevelRig.RunSeconds(0.3f);
            Assert.Equal(PlayerPhase.Attack, player.phase);
            Assert.Equal((int)AttackPhase.Charge, animator.GetInteger("Attack"));
            Assert.False(Cursor.visible);
            // Charging slows the walk from 4 by a factor of 0.85. The cursor is hidden and the
            // camera leads toward the aim.
            Assert.Equal(4f * 0.85f, player.navMeshAgent.speed, 3);
            Assert.True(camera.position.x > player.transform.position.x + 2f);
            InputSystem.Release(Mouse.current.rightButton);
            LevelRig.RunSeconds(0.1f);
            Assert.Equal((int)AttackPhase.Execute, animator.GetInteger("Attack"));

            // Both attack events are fired by hand: PerformAttack creates the shot and EndAttack
            // returns the player to Default.
            animator.FireAnimationEvent("PerformAttack");
            animator.FireAnimationEvent("EndAttack");
            var shot = Object.FindObjectOfType<Projectile>();
            Assert.Equal(player.firePoint.position, shot.transform.position);
            Assert.InRange(shot.speed, 1f, 19f);
            // The prefab sets speed 20 and lifetime 2, and a partial charge scales both by the
            // same fraction. For example, speed 10 gives a lifetime of 1.
            Assert.Equal(shot.speed / 20f, shot.lifeTime / 2f, 3);
            Assert.Equal(PlayerPhase.Default, player.phase);
            Assert.True(Cursor.visible);
            LevelRig.RunSeconds(0.2f);
            Assert.True(shot.transform.position.x > player.transform.position.x + 1f);
            var aimed = player.SpriteHolder.localScale.x;
            // Walking left afterwards flips the sprite from the side it was aimed to.
            Hold(Key.A, 0.5f);
            Assert.Equal(-aimed, player.SpriteHolder.localScale.x);

            var panel = player.GetComponentInChildren<AmmoPanel>().GetComponent<Animator>();
            Assert.Equal((int)AmmoPanelState.Off, panel.GetInteger("State"));
            // Freeze ammo is dropped 2 units to the right, close enough to be highlighted within a
            // second.
            LootManager.SpawnProjectileLoot(DebuffEffectType.Freeze, player.transform.position + Vector3.right * 2f);
            Assert.True(LevelRig.RunUntil(() => player.highlightedInteractable is Item, 1f));
            Tap(Key.R);
            // Picked-up ammo changes the projectile but is not carried as a resource, and the
            // panel turns on.
            Assert.True(RunWorking(() => player.playerProjectile.effectType == DebuffEffectType.Freeze, 5f));
            Assert.False(player.hasResources);
            Assert.Equal((int)AmmoPanelState.On, panel.GetInteger("State"));
            // After 16 seconds the ammo is in its last seconds, and within 5 more it goes back to
            // the default projectile with the panel off.
            LevelRig.RunSeconds(16f);
            Assert.Equal((int)AmmoPanelState.LastSeconds, panel.GetInteger("State"));
            Assert.True(LevelRig.RunUntil(() => player.playerProjectile.isDefault, 5f));
            Assert.Equal((int)AmmoPanelState.Off, panel.GetInteger("State"));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void APlayerKnockedOutWhileChargingDropsItsLoadAndRisesAfterItsTimeWithItsCursor()
        {
            LevelRig.Build();
            LevelRig.RunSeconds(0.5f);
            var wood = LevelRig.Resource("wood-guid");
            WalkTo(wood, new Vector3(-10f, 0f, 6f));
            Tap(Key.R);
            Assert.True(RunWorking(() => player.hasResources, 5f));
            InputSystem.Press(Mouse.current.rightButton);
            LevelRig.RunSeconds(0.3f);
            Assert.Equal(PlayerPhase.Attack, player.phase);
            // The carrying and charging factors multiply: 4 × 0.9 × 0.85 = 3.06.
            Assert.Equal(4f * 0.9f * 0.85f, player.navMeshAgent.speed, 3);

            // Enough damage to knock the player out. The right button is released only after this,
            // while the player is already stunned.
            player.ReceiveDamage(120);
            InputSystem.Release(Mouse.current.rightButton);
            float downAt = Time.time;
            Assert.Equal(PlayerPhase.Stunned, player.phase);
            Assert.False(player.hasResources);
            var dropped = Item.all.Single();
            Assert.Equal((ResourceType.Wood, 5), (dropped.resourcePackage.type, dropped.resourcePackage.count));
            Assert.Equal(player.groundPosition, dropped.transform.position);
            // A knockout loses the level's no-knockout achievement.
            Assert.False(Achieved(GameAchievementType.NoPlayerKnockout));
            var down = player.transform.position;
            Hold(Key.D, 1f);
            Assert.Equal(down, player.transform.position);

            Assert.True(LevelRig.RunUntil(() => player.phase == PlayerPhase.Default, 12f));
            // The player rises between 10 and 11 seconds after the knockout, at full health, with
            // the cursor shown and the crosshair off.
            Assert.InRange(Time.time - downAt, 10f, 11f);
            Assert.Equal(player.maxHealth, player.health);
            Assert.True(Cursor.visible);
            Assert.False(Image(player.GetComponentInChildren<AimRect>(), "_crosshairImage").enabled);
            Hold(Key.D, 0.5f);
            Assert.True(player.transform.position.x > down.x + 1f);
            var right = player.SpriteHolder.localScale.x;

            // Knocked out while its turn back is pending, it turns with its walk again once risen.
            var from = player.transform.position.x;
            InputSystem.PressKey(Key.A);
            // A walks the player left until it has moved, and a short run follows before the
            // second knockout.
            Assert.True(LevelRig.RunUntil(() => player.transform.position.x < from - 0.01f, 1f));
            LevelRig.RunSeconds(0.02f);
            player.ReceiveDamage(120);
            InputSystem.ReleaseKey(Key.A);
            Assert.True(LevelRig.RunUntil(() => player.phase == PlayerPhase.Default, 12f));
            Hold(Key.A, 0.5f);
            // After rising, walking left again turns the sprite away from its earlier right-facing
            // scale.
            Assert.Equal(-right, player.SpriteHolder.localScale.x);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ABusyMinionIsTakenOnlyForRepairsGathersStoneToItsLastStageAndRisesAfterAKnockout()
        {
            LevelRig.Build();
            LevelRig.RunSeconds(0.5f);
            var minion = PawnMinion.all.Single();
            var wood = LevelRig.Resource("wood-guid");
            var stone = LevelRig.Resource("stone-guid");
            var tower = Tower.all.Single();

            WalkTo(wood, new Vector3(-10f, 0f, 6f));
            // E sends the minion instead of the player. Its card shows sprite 1 while it works.
            Tap(Key.E);
            Assert.Equal(MinionState.MovingToResourceOrItem, minion.state);
            Assert.Equal(1, CardSprite(minion));
            WalkTo(stone, new Vector3(-10f, 0f, -6f));
            // With the only minion busy, the send-to-gather option cannot be used, and E neither
            // locks the stone nor moves the minion away from the wood.
            Assert.False(Option(InteractOptionType.SendMinionToGather).isOptionActive);
            Tap(Key.E);
            Assert.False(stone.isLocked);
            Assert.Same(wood, minion.interactedEntity);

            // The damage makes repairs available. Sending the minion to the tower takes it off the
            // wood and unlocks the wood.
            tower.ReceiveDamage(20);
            WalkTo(tower, tower.transform.position + new Vector3(0.5f, 0f, 0f));
            Assert.True(Option(InteractOptionType.SendMinionToRepair).isOptionActive);
            Tap(Key.E);
            Assert.Equal(MinionState.MovingToBuilding, minion.state);
            Assert.False(wood.isLocked);
            Assert.True(LevelRig.RunUntil(() => tower.isHealthFull && minion.isFree, 20f));

            WalkTo(stone, new Vector3(-10f, 0f, -6f));
            Tap(Key.E);
            // The minion carries the first 5 stone in and goes back for more.
            Assert.True(RunWorking(() => LevelManager.GetPlayerResource(ResourceType.Stone) != null, 30f));
            Assert.Equal(5, LevelManager.GetPlayerResource(ResourceType.Stone).count);
            Assert.Equal(MinionState.MovingToResourceOrItem, minion.state);
            Assert.True(RunWorking(() => stone.isDestroyed, 30f));
            Assert.DoesNotContain(stone, IngameResource.all);
            // The stone leaves IngameResource.all when it is destroyed, and its Animator was set
            // to its last stage.
            Assert.True(stone.GetComponent<Animator>().GetBool("LastStage"));
            Assert.True(RunWorking(() => minion.isFree, 30f));
            Assert.Equal(10, LevelManager.GetPlayerResource(ResourceType.Stone).count);
            // A 10-stone total means two trips. The card returns to sprite 0 once the minion is
            // free.
            Assert.Equal(0, CardSprite(minion));
            LevelRig.RunSeconds(4f);
            // After four idle seconds, the free minion stays within 8 units of the player.
            Assert.InRange(Vector3.Distance(minion.transform.position, player.transform.position), 0f, 8f);

            // A knockout shows card sprite 2 and loses the no-minion-knockout achievement. The
            // minion is free again within 12 seconds.
            minion.ReceiveDamage(150);
            Assert.True(minion.isStunned);
            Assert.Equal(2, CardSprite(minion));
            Assert.False(Achieved(GameAchievementType.NoMinionKnockout));
            Assert.True(LevelRig.RunUntil(() => minion.isFree, 12f));
            Assert.Equal(0, CardSprite(minion));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void AMonsterChasesAFleeingMinionKnocksThePlayerDownAndFliesAfterItsStageDrop()
        {
            var rig = LevelRig.Build();
            // Every point reports area 3, so the monster's speed does not depend on where it
            // walks.
            NavMesh.areaAt = p => 3;
            var prefab = rig.monsterPrefab.GetComponent<PawnMonster>();
            var stages = prefab.stages;
            // Patience and stages are changed on the prefab, so monsters spawned after this get
            // them.
            prefab.patience = 30f;
            var ornament = new GameObject("Ornament");
            ornament.transform.SetParent(rig.prefabs, false);
            // The first stage now ends on a health condition of 15 and drops an ornament.
            stages[0].condition = ConditionType.Health;
            stages[0].conditionValue = 15;
            stages[0].drop = ornament;
            // Adds a flying last stage, with its own condition of 10 and the same ornament drop.
            prefab.stages = stages.Append(new MonsterStage { type = MonsterStageType.Flying, terrainSpeed = 5f, debuffsImmunity = new DebuffImmunity[0], conditionValue = 10, drop = ornament }).ToArray();
            LevelRig.RunSeconds(0.5f);
            var minion = PawnMinion.all.Single();
            // The player is moved away so the monster reaches the minion first.
            player.navMeshAgent.Warp(new Vector3(30f, 0f, 16f));

            LevelManager.isWaveInvoked = true;
            Assert.True(LevelRig.RunUntil(() => LevelRig.monsters.Count > 0, 10f));
            var monster = LevelRig.monsters[0];
            Assert.Equal(5f, monster.navMeshAgent.speed, 3);
            Assert.True(LevelRig.RunUntil(() => minion.isRetreating, 20f));
            Assert.Same(minion, monster.target);
            // The minion flees while targeted and is free once it stops retreating. The monster
            // then knocks out the player.
            Assert.True(LevelRig.RunUntil(() => !minion.isRetreating, 5f));
            Assert.True(minion.isFree);
            Assert.True(LevelRig.RunUntil(() => player.phase == PlayerPhase.Stunned, 20f));

            // 15 damage meets the first stage's condition: the monster switches to flying, sets
            // Stage 1, drops one ornament and moves at 4.
            monster.ReceiveDamage(15);
            LevelRig.RunSeconds(0.5f);
            Assert.Equal(MonsterStageType.Flying, monster.stage.type);
            Assert.Equal(1, monster.GetComponent<Animator>().GetInteger("Stage"));
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Ornament(Clone)");
            Assert.Equal(4f, monster.navMeshAgent.speed, 3);
            // The last stage's own condition drops its loot once.
            monster.ReceiveDamage(5);
            LevelRig.RunSeconds(0.5f);
            Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Ornament(Clone)"));

            monster.ReceiveDamage(100);
            // Killing the monster adds one to the stored kill stat.
            Assert.Equal(1, SteamUserStats.storedStats["KILLED_MONSTERS_STAT"]);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ABerserkerOutOfPatienceBreaksTheTowerByItsPathAndThenHeadsForTheBase()
        {
            var rig = LevelRig.Build(0, setup => setup.extraScene = r =>
            {
                TowerDropAreas(r);
                // A second tower placed where the monster's path passes.
                Object.Instantiate(r.towerPrefab, new Vector3(40f, 0f, 16f), Quaternion.identity).name = "PathTower";
            });
            var berserker = rig.monsterPrefab.GetComponent<PawnMonster>();
            // With no patience, the berserker turns on the tower by its path.
            berserker.patience = 0f;
            berserker.stages[0].type = MonsterStageType.Berserker;
            LevelRig.RunSeconds(0.5f);
            var tower = Tower.all.Single(t => t.name == "PathTower");

            LevelManager.isWaveInvoked = true;
            Assert.True(LevelRig.RunUntil(() => LevelRig.monsters.Count > 0, 10f));
            var monster = LevelRig.monsters[0];
            Assert.True(LevelRig.RunUntil(() => monster.target == tower, 15f));
            Assert.True(LevelRig.RunUntil(() => tower.isDestroyed, 10f));
            var rubble = Item.all.Single().resourcePackage;
            // A tower broken by the monster drops the same 3-wood rubble that destroying it by
            // hand gives.
            Assert.Equal((ResourceType.Wood, 3), (rubble.type, rubble.count));
            Assert.True(LevelRig.RunUntil(() => monster.target == LevelRig.playerBase, 20f));
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void ABossShowsItsHealthOnTheTopBarAndItsKillUnlocksItsAchievement()
        {
            var rig = LevelRig.Build(2);
            rig.bossPrefab.GetComponent<PawnBoss>().achievementType = AchievementType.KILL_BOSS00;
            LevelRig.RunSeconds(0.5f);
            LevelManager.isWaveInvoked = true;
            // Level 2 sends six monsters before the boss. Each is killed as soon as it appears.
            for (int i = 0; i < 6; i++)
            {
                Assert.True(LevelRig.RunUntil(() => LevelRig.monsters.Count > 0, 10f));
                LevelRig.monsters[0].ReceiveDamage(1000);
            }
            Assert.True(LevelRig.RunUntil(() => !LevelManager.isWaveInvoked, 5f));
            LevelManager.isWaveInvoked = true;
            Assert.True(LevelRig.RunUntil(() => LevelRig.monsters.Count > 0, 10f));
            var boss = Assert.IsType<PawnBoss>(LevelRig.monsters.Single());
            // The boss's arrival opens a game popup, which Escape closes, returning to play.
            Assert.Equal(GameState.GamePopup, GameManager.currentGameState);
            Tap(Key.Escape);
            Assert.Equal(GameState.Play, GameManager.currentGameState);

            boss.ReceiveDamage(50);
            var bar = Image(Object.FindObjectOfType<LevelTopUI>(), "_bossBarFill");
            // The top bar shows the boss's remaining health as a fraction of its maximum.
            Assert.Equal(boss.health / (float)boss.maxHealth, bar.fillAmount, 3);
            boss.ReceiveDamage(1000);
            Assert.Equal(0f, bar.fillAmount);
            Assert.Contains("KILL_BOSS00", SteamUserStats.storedAchievements);
            // Seven kills: the six monsters of the first wave and the boss.
            Assert.Equal(7, SteamUserStats.storedStats["KILLED_MONSTERS_STAT"]);
            Assert.Empty(Engine.exceptions);
        }

        [Fact]
        public void AMinionSentToGatherConfirmsAfterItsDelayInsideAFrame()
        {
            LevelRig.Build();
            LevelRig.RunSeconds(0.5f);
            WalkTo(LevelRig.Resource("wood-guid"), new Vector3(-10f, 0f, 6f));
            // E is pressed and never released. Sending the minion happens during the press,
            // without a frame being run.
            InputSystem.PressKey(Key.E);
            Assert.Equal(MinionState.MovingToResourceOrItem, PawnMinion.all.Single().state);

            // The confirm waits half a second of real time, then comes back to the thread that runs the frames.
            Thread.Sleep(700);
            // Before any frame runs, no confirm sound plays, even though the delay has already
            // passed.
            Assert.DoesNotContain(AudioSourceHolder.all, IsConfirm);
            // Each check runs one frame, for up to 5000 ms, until a confirm clip is playing.
            Assert.True(SpinWait.SpinUntil(() => { Engine.RunFrame(); return AudioSourceHolder.all.Any(IsConfirm); }, 5000));
            Assert.Empty(Engine.exceptions);
        }

        // ------------------------------------------------------------------------ helpers

        /// <summary>A click on the ground point, seen through the player's camera.</summary>
        private static void ClickAt(Vector3 point)
        {
            // Time runs for 0.1 seconds before the cursor is moved to the point.
            LevelRig.RunSeconds(0.1f);
            // The screen point is taken as a Vector2, which drops the depth WorldToScreenPoint
            // returns.
            InputSystem.SetValue(Mouse.current.position, (Vector2)player.playerCamera.WorldToScreenPoint(point));
            InputSystem.PressAndRelease(Mouse.current.leftButton);
        }

        private static void WalkTo(EntityBase entity, Vector3 point)
        {
            ClickAt(point);
            // The walk is over when the entity is highlighted and the agent has no path left,
            // within 10 seconds.
            Assert.True(LevelRig.RunUntil(() => player.highlightedInteractable == entity && !player.navMeshAgent.hasPath, 10f));
        }

        /// <summary>
        /// Pressed for 0.1 seconds, then 0.1 seconds more with the key up.
        /// </summary>
        private static void Tap(Key key) => Hold(key, 0.1f, 0.1f);

        private static void Hold(Key key, float seconds, float after = 0f)
        {
            InputSystem.PressKey(key);
            LevelRig.RunSeconds(seconds);
            InputSystem.ReleaseKey(key);
            LevelRig.RunSeconds(after);
        }

        /// <summary>Runs frames and plays the work clips the code started: each calls ApplyInteractionHit every half second.</summary>
        private static bool RunWorking(Func<bool> condition, float seconds)
        {
            // Time is run in half-second slices. For 5 seconds that is up to 10 slices, each
            // followed by at most one hit per working pawn.
            for (float t = 0f; t < seconds; t += 0.5f)
            {
                if (LevelRig.RunUntil(condition, 0.5f))
                    return true;
                // The player is taken as PawnFriendly so that the minions can be appended to the
                // same sequence.
                foreach (var pawn in PawnPlayer.all.Cast<PawnFriendly>().Concat(PawnMinion.all).ToArray())
                {
                    var animator = pawn.GetComponent<Animator>();
                    if (WorkClips.Any(animator.GetBool))
                        animator.FireAnimationEvent("ApplyInteractionHit");
                }
            }
            // A last check after the final slice, which counts the hits fired in it.
            return condition();
        }

        private static bool IsConfirm(AudioSourceHolder holder) => holder.audioSource.isPlaying && holder.audioSource.clip.name.EndsWith("Confirm");

        /// <summary>
        /// Single throws unless exactly one options container is open, so the caller must have one
        /// entity highlighted.
        /// </summary>
        private static InteractOption Option(InteractOptionType type) =>
            Object.FindObjectsOfType<InteractionsHUBContainer>().Single().GetInteractOptionOfType(type);

        private static Image Image(Component holder, string field) => holder.transform.Find(field).GetComponent<Image>();

        private static bool Achieved(GameAchievementType type) => GameAchievementsManager.currentLevelAchievements.Single(a => a.type == type).unlocked;

        private static Sprite KeySprite(Key key) => GameOptions.GetCurrentKeyboardSprites().inputSprites.First(s => s.key == key).sprite;

        /// <summary>
        /// Gives the index of the card's displayed sprite in the minion's sprite array: 0 when
        /// free, 1 while working, 2 when stunned, as the tests show, and -1 for any other sprite.
        /// </summary>
        private static int CardSprite(PawnMinion minion) =>
            Array.IndexOf(minion.minionUISprites, Object.FindObjectsOfType<MinionCard>().Single(c => c.index == minion.minionIndex).GetComponentInChildren<Image>().sprite);

        /// <summary>The drop area of the tower prefab and the scene's tower: a child box on the BuildDetection layer.</summary>
        private static void TowerDropAreas(LevelRig rig)
        {
            // Both the prefab and the scene tower found by the name "Tower" get a box. Towers
            // spawned from the prefab later carry it too.
            foreach (var tower in new[] { rig.towerPrefab, GameObject.Find("Tower") })
            {
                var area = new GameObject("BuildDetection");
                area.transform.SetParent(tower.transform, false);
                area.layer = LayerMask.NameToLayer("BuildDetection");
                // A 2 × 1 × 2 box, kept at the tower's origin because SetParent is called with
                // worldPositionStays false.
                area.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);
            }
        }

        /// <summary>The sling's projectile prefab, set on each ammo type of the library as the inspector would.</summary>
        private static void PlayerProjectilePrefab(LevelRig rig)
        {
            var prefab = new GameObject("PlayerProjectile");
            prefab.transform.SetParent(rig.prefabs, false);
            var sprite = new GameObject("Sprite");
            sprite.transform.SetParent(prefab.transform, false);
            var projectile = prefab.AddComponent<Projectile>();
            SceneData.Set(projectile, "_type", ProjectileType.PlayerProjectile);
            // Speed 20 and lifetime 2 are the full-charge values that the sling test divides the
            // shot's values by.
            SceneData.Set(projectile, "_speed", 20f);
            SceneData.Set(projectile, "_lifeTime", 2f);
            SceneData.Set(projectile, "_animatedSprite", sprite.AddComponent<SpriteRenderer>());
            SceneData.Set(projectile, "_debuffsParameters", new DebuffParameters[0]);
            // Writes into the loaded library asset, so every ammo type in it spawns this prefab.
            foreach (var entry in Resources.Load<PlayerProjectilesLibrary>("Libraries/PlayerProjectilesLibrary").playerProjectiles)
                entry.projectilePrefab = prefab;
        }
    }
}
