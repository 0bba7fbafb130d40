/*
 * Static helpers and constants used across the game: tag and layer names, path and Bezier math,
 * value remapping, Unity component shortcuts, input-path matching and a CSV parser for enemy
 * waves. Most members are independent extension methods. A few work together: GeneratePoints
 * samples spline segments through GetPoint, and GetWavesFromCSV fills loot through
 * AddResourceLootFromCSV. The InputName and IsGamepadButton overloads all reduce a control path to
 * its last lowercase segment before comparing. No member keeps mutable state between calls;
 * TranslatePlanes only reads the fixed planesOffsets table by plane index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.U2D;

public static class Extensions
{
    public const string PlayerTag = "Player";
    public const string MinionTag = "Minion";
    public const string CloudTag = "Cloud";
    public const string EffectsTag = "Effects";
    public const string PlayerPointTag = "PlayerPoint";
    public const string PlayerBaseTag = "PlayerBase";
    public const string MonsterBaseTag = "MonsterBase";
    public const string PlayerBasePathTag = "PlayerBasePath";
    public const string StrategyBoundariesTag = "StrategyBoundaries";
    public const string MinimapBoundariesTag = "MinimapBoundaries";
    public const string MapCamera = "MapCamera";
    public const string MarketCamera = "MarketCamera";

    /// <summary>
    /// Layer indices as plain numbers; RoadMask is the bit mask for layer 3 (1 &lt;&lt; 3 = 8),
    /// ready for mask-based physics queries.
    /// </summary>
    public const int WalkableLayer = 0;
    public const int NotWalkableLayer = 1;
    public const int RoadLayer = 3;
    public const int RoadMask = 1 << RoadLayer;

    public const string BuildDetectionLayer = "BuildDetection";
    public const string HighlightDetectionLayer = "HighlightDetection";
    public const string ProjectilePlayerLayer = "ProjectilePlayer";
    public const string ProjectileMonsterLayer = "ProjectileMonster";
    public const string ProjectileAllLayer = "ProjectileAll";
    public const string GroundPatchLayer = "GroundPatch";
    public const string MinimapAndGameLayer = "MinimapAndGame";
    public const string MinimapOnlyLayer = "MinimapOnly";

    /// <summary>
    /// Folder under Resources that GetWavesFromCSV loads every MonsterObject from.
    /// </summary>
    private const string MonsterConfigsDirectory = "Monsters";
    /// <summary>
    /// One offset per plane index, read by TranslatePlanes; the last two entries are zero, so those
    /// planes keep their distance.
    /// </summary>
    private static readonly float[] planesOffsets = { -5f, -5f, -15f, -5f, 0f, 0f };
    
    /// <summary>
    /// Builds one entry for every value of the enum, all holding the same value; for a
    /// reference-type TValue every key shares that one instance.
    /// </summary>
    public static Dictionary<TKey, TValue> CreateEnumDictionary<TKey, TValue>(TValue value) where TKey : Enum
    {
        Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();
        
        var array = Enum.GetValues(typeof(TKey));

        for (int i = 0; i < array.Length; i++)
        {
            var key = (TKey) array.GetValue(i);
            dictionary.Add(key, value);
        }

        return dictionary;
    }

    /// <summary>
    /// Sums the straight segment lengths between consecutive points; fewer than two points gives 0.
    /// </summary>
    public static float GetPathDistance(this Vector3[] path)
    {
        if (path.Length < 2) return 0;

        float distance = 0;

        for (int i = 1; i < path.Length; i++)
        {
            distance += Vector3.Distance(path[i - 1], path[i]);
        }

        return distance;
    }

    // ReSharper disable once InconsistentNaming
    // ReSharper disable once IdentifierTypo
    public static float Remap(this float value, Range inputRange, Range outputRange)
    {
        // Input outside the range is clamped first, so the result never leaves the output range;
        // e.g. 15 in 10..20 mapped to 0..100 gives 0.5 then 50, and 25 clamps to 20 and gives 100.
        value = Mathf.Clamp(value, inputRange.from, inputRange.to);

        var rangedValue = (value - inputRange.from) / (inputRange.to - inputRange.from);
        var remapValue = rangedValue * (outputRange.to - outputRange.from) + outputRange.from;

        return remapValue;
    }

    public static string GetNiceString(this float value)
    {
        return value.ToString("0.0");
    }
    
    
    /// <summary>
    /// Turns a sprite-shape spline into evenly spaced points with facing rotations. Each pair of
    /// neighbouring spline points becomes a cubic Bezier segment, which is oversampled and then
    /// thinned so that kept points are at least distanceBetweenPoints apart. Both out arrays have
    /// the same length; with no spline points both are empty.
    /// </summary>
    public static void GeneratePoints(Spline spline, float distanceBetweenPoints, out Vector3[] positions, out Quaternion[] rotations)
    {
        List<Vector3> points = new List<Vector3>();
        
        int pointCount = spline.GetPointCount();
                
        for (int i = 0; i < pointCount; i++)
        {
            // The last spline point has no following segment, so it is added exactly instead of
            // being sampled.
            if (i.Equals(pointCount - 1))
            {
                points.Add(spline.GetPosition(i));
                continue;
            }
            Vector3 p0 = spline.GetPosition(i);
            // Spline tangents are stored relative to their point, so they are offset by the point
            // to get absolute Bezier control points.
            Vector3 p1 = spline.GetRightTangent(i) + p0;
            Vector3 p3 = spline.GetPosition(i + 1);
            Vector3 p2 = spline.GetLeftTangent(i + 1) + p3;
            // Sample count comes from the control polygon length, an upper bound on curve length,
            // rounded and then multiplied by ten; e.g. length 7 with spacing 2 rounds 3.5 to 4 and
            // gives 40 samples, t stepping by 0.025. A rounded count of zero adds no samples for
            // that segment.
            int subDivisions = Mathf.RoundToInt((Vector3.Distance(p0, p1) +
                                                 Vector3.Distance(p1, p2) +
                                                 Vector3.Distance(p2, p3)) / distanceBetweenPoints) * 10;
            for (int s = 0; s < subDivisions; s++)
            {
                // t runs from 0 up to but not including 1, so a segment's end point is not
                // duplicated by the next segment's start.
                float t = 1f / subDivisions * s;
                points.Add(GetPoint(p0, p1, p2, p3, t));
            }
        }

        int j = 0;
        // Thinning pass: a following point closer than the spacing to the current kept point is
        // removed and the same j is checked again; only a point far enough away advances j.
        while (j < points.Count - 1)
        {
            if (Vector3.Distance(points[j], points[j + 1]) < distanceBetweenPoints)
            {
                points.RemoveAt(j + 1);
                continue;
            }
            ++j;
        }

        positions = points.ToArray();
        rotations = new Quaternion[points.Count];  

        // A single point has no neighbour to face, so it gets the identity rotation.
        if (points.Count.Equals(1))
        {
            rotations[0] = Quaternion.identity;
        }

        if (points.Count <= 1) return;
        
        for (int i = 0; i < points.Count; i++)
        {
            if (i.Equals(points.Count - 1))
            {
                // The last point copies its predecessor's rotation and ends the method.
                rotations[i] = rotations[i - 1];
                return;
            }
                
            // The first point faces its next neighbour; inner points face along next minus
            // previous, which smooths the heading through bends.
            var forward = i.Equals(0) ? points[i+1] - points[i] : points[i+1] - points[i-1];
            rotations[i] = Quaternion.LookRotation(forward, Vector3.up);
        }    
    }
    
    /// <summary>
    /// Returns the bit index only when the mask has exactly one bit set, e.g. 8 gives 3; 9 or 0
    /// gives -1.
    /// </summary>
    public static int GetIndexFromMask(int mask)
    {
        for (int i = 0; i < 32; i++)
        {
            if ((1 << i).Equals(mask)) return i;
        }

        return -1;
    }

    public static float Pow2(this float value) => Mathf.Pow(value, 2);
    
    public static bool IsPlayerProjectile(this ProjectileType projectileType) => projectileType == ProjectileType.PlayerProjectile;
    
    /// <summary>
    /// Cubic Bezier in Bernstein form; t = 0 gives p0 and t = 1 gives p3, while p1 and p2 only pull
    /// the curve.
    /// </summary>
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        return new Vector3
        {
            x = Mathf.Pow(1f - t,3) * p0.x + Mathf.Pow(1f - t, 2) * 3f * t * p1.x + (1f - t) * 3f * t * t * p2.x + t * t * t * p3.x,
            y = Mathf.Pow(1f - t, 3) * p0.y + Mathf.Pow(1f - t, 2) * 3f * t * p1.y + (1f - t) * 3f * t * t * p2.y + t * t * t * p3.y,
            z = Mathf.Pow(1f - t, 3) * p0.z + Mathf.Pow(1f - t, 2) * 3f * t * p1.z + (1f - t) * 3f * t * t * p2.z + t * t * t * p3.z
        };
    }

    /// <summary>
    /// Clears every trigger and sets every bool parameter to false; float and int parameters keep
    /// their values.
    /// </summary>
    public static void ResetAnimator(this Animator animator)
    {
        foreach (var parameter in animator.parameters)
        {
            if (parameter.type.Equals(AnimatorControllerParameterType.Trigger))
            {
                animator.ResetTrigger(parameter.name);
            }
            if (parameter.type.Equals(AnimatorControllerParameterType.Bool))
            {
                animator.SetBool(parameter.name, false);
            }
        }
    }

    // ReSharper disable once IdentifierTypo
    // ReSharper disable once InconsistentNaming
    public static Vector3 WorldPositionFromRay(this Camera camera, Vector3 targetPosition, float groundPosition = 0f)
    {
        // Casts the screen-space position onto a horizontal plane built with normal up and
        // distance groundPosition.
        Ray ray = camera.ScreenPointToRay(targetPosition);
        Plane plane = new Plane(Vector3.up, groundPosition);

        // When the ray is parallel to the plane or the plane lies behind it, Raycast fails and
        // Vector3.zero is returned.
        if (!plane.Raycast(ray, out float enter)) return Vector3.zero;
        
        return ray.GetPoint(enter);
    }
    

    /// <summary>
    /// Mask covering all three projectile layers.
    /// </summary>
    public static int GetInteractableMask()
    {
        return LayerMask.GetMask(ProjectilePlayerLayer, ProjectileMonsterLayer, ProjectileAllLayer);
    }

    /// <summary>
    /// Maps a projectile layer index to the mask of the other two projectile layers. Any other
    /// layer gives -1, an int with every bit set.
    /// </summary>
    public static int GetLayerMaskForProjectile(this int projectileLayerIndex)
    {
        switch (LayerMask.LayerToName(projectileLayerIndex))
        {
            case ProjectileAllLayer:
                return LayerMask.GetMask(ProjectilePlayerLayer, ProjectileMonsterLayer);
            case ProjectilePlayerLayer:
                return LayerMask.GetMask(ProjectileAllLayer, ProjectileMonsterLayer);
            case ProjectileMonsterLayer:
                return LayerMask.GetMask(ProjectileAllLayer, ProjectilePlayerLayer);
            default:
                return -1;
        }
    }

    public static bool Contains(this LayerMask mask, int layer)
    {
        // Tests the layer's bit in the mask, e.g. layer 3 against RoadMask (8) is true.
        return ((1 << layer) & mask) != 0;
    }

    public static Vector3 Flat(this Vector3 vector)
    {
        // Drops the height component, keeping only x and z.
        return new Vector3(vector.x, 0, vector.z);
    }
    
    /// <summary>
    /// Parses one wave per line from comma-separated columns 0 to 14: name, wait time, time between
    /// spawns, enemy count, path index, base index, three bool flags, enemy name, debuff type and
    /// four loot amounts. Lines must already exclude any header, see RemoveHeader.
    /// </summary>
    public static EnemyWave[] GetWavesFromCSV(this List<string> lines, string fileName = "")
    {
        List<MonsterObject> monsters = new List<MonsterObject>(Resources.LoadAll<MonsterObject>(MonsterConfigsDirectory));

        List<EnemyWave> enemyWavesList = new List<EnemyWave>();
        for (int i = 0; i < lines.Count; i++)
        {
            string[] split = lines[i].Split(',');
            
            // The first line with a blank name column stops parsing, so later lines are ignored.
            if (split[0].Trim() == "") break;

            EnemyWave wave = new EnemyWave
            {
                waveName = split[0].Trim(),
            };
            
            // Numbers are written with a decimal point, whatever the machine's culture.
            if (float.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float waitTime))
            {
                wave.waitTime = waitTime;
            }
            else
            {
                Debug.LogWarning($"ParsingError: {split[0].Trim()}, lines: {split.Length}");
            }

            // Unlike the columns around it, these two use Parse, so malformed text throws instead
            // of being logged.
            wave.timeBetweenSpawns = float.Parse(split[2], CultureInfo.InvariantCulture);
            wave.enemyCount = int.Parse(split[3]);
            // A missing or non-numeric path or base index becomes -1.
            wave.pathIndex = int.TryParse(split[4].Trim(), out int pathIndex) ? pathIndex : -1;
            wave.baseIndex = int.TryParse(split[5].Trim(), out int baseIndex) ? baseIndex : -1;
            if (bool.TryParse(split[6], out bool silent))
            {
                wave.silent = silent;
            }
            else
            {
                Debug.LogWarning(wave.waveName);
            }

            if (bool.TryParse(split[7], out bool boss))
            {
                wave.boss = boss;
            }
            else
            {
                Debug.LogWarning(wave.waveName);
            }
            
            if (bool.TryParse(split[8], out bool movePlayerBase))
            {
                wave.movePlayerBase = movePlayerBase;
            }
            else
            {
                Debug.LogWarning(wave.waveName);
            }
            // The enemy is built from its name and the full list of loaded monster configs.
            wave.enemy = new Enemy(split[9].Trim(), monsters);
            
            if (Enum.TryParse(split[10].Trim(), out DebuffEffectType debuffEffect))
            {
                wave.projectileLoot = debuffEffect;
                
            }
            else
            {
                Debug.LogWarning($"ParsingError: {split[0].Trim()}");
            }
            
            //Container for ResourceLoot files
            List<ResourceLoot> resourceLoots = new List<ResourceLoot>();
            // Loot columns map in fixed order to wood, stone, slime and artifact; each adds an
            // entry only when it is a positive integer.
            AddResourceLootFromCSV(resourceLoots, split[11], ResourceType.Wood);
            AddResourceLootFromCSV(resourceLoots, split[12], ResourceType.Stone);
            AddResourceLootFromCSV(resourceLoots, split[13], ResourceType.Slime);
            AddResourceLootFromCSV(resourceLoots, split[14], ResourceType.Artifact);

            wave.resourceLoots = resourceLoots.ToArray();

            enemyWavesList.Add(wave);
            // Waits under one second are reported unless the wave is marked silent; the wave is
            // still kept.
            if (wave.waitTime < 1f)
            {
                if (!wave.silent) {Debug.Log("File: " + fileName + ", Wave " + wave.waveName + " has wait time issue.");}
            }
        }

        return enemyWavesList.ToArray();
    }

    /// <summary>
    /// Moves each plane along its own normal by the offset at the same index and returns copies
    /// built from the moved normal and distance.
    /// </summary>
    public static Plane[] TranslatePlanes(this Plane[] planes)
    {
        var planesArray = new Plane[planes.Length];
        for (int i = 0; i < planes.Length; i++)
        {
            planes[i].Translate(-planes[i].normal * planesOffsets[i]);
            planesArray[i] = new Plane(planes[i].normal, planes[i].distance);
        }

        return planesArray;
    }

    /// <summary>
    /// Stops the coroutine if one is running and clears the caller's field through ref, so calling
    /// it twice or on null is harmless.
    /// </summary>
    public static void KillCoroutine(this MonoBehaviour monoBehaviour, ref Coroutine coroutine)
    {
        if (coroutine != null)
            monoBehaviour.StopCoroutine(coroutine);
        
        coroutine = null;
    }

    private static void AddResourceLootFromCSV(List<ResourceLoot> resourceLoots, string columnContent, ResourceType resourceType)
    {
        // Blank, non-numeric, zero or negative amounts add nothing, so a wave's loot array can be
        // shorter than four or empty.
        if (!int.TryParse(columnContent.Trim(), out int lootValue))
        {
            return;
        }

        if (lootValue <= 0)
        {
            return;
        }
        
        resourceLoots.Add(new ResourceLoot(resourceType, lootValue)); 
    }

    public static void ForEach<T>(this IEnumerable<T> sequance, Action<T> action)
    {
        foreach (var item in sequance)
        {
            action.Invoke(item);
        }
    }

    /// <summary>
    /// Copies the lines and drops the first one; an empty input yields an empty list.
    /// </summary>
    public static List<string> RemoveHeader(this IEnumerable<string> lines)
    {
        var list = lines.ToList();
        if (list.Count > 0) list.RemoveAt(0);

        return list;
    }

    public static bool Started(this InputActionPhase phase) => phase == InputActionPhase.Started;
    public static bool Canceled(this InputActionPhase phase) => phase == InputActionPhase.Canceled;

    /// <summary>
    /// Converts a linear 0..1 level to decibels: 1 gives 0, 0.5 gives about -6.02, and 0 gives
    /// negative infinity.
    /// </summary>
    public static float ToDecibels(this float normalizedValue) => 20 * Mathf.Log10(normalizedValue);

    /// <summary>
    /// Fills every pixel with one colour and returns the same texture instance so calls can chain.
    /// </summary>
    public static Texture2D Colorize(this Texture2D texture, Color color)
    {
        var colors = new Color[texture.width * texture.height];
        
        for (int i = 0; i < colors.Length; i++) colors[i] = color;
        
        texture.SetPixels(colors);

        return texture;
    }

    public static T RandomElement<T>(this IEnumerable<T> collection, T excludedElement = default(T))
    {
        List<T> list = new List<T>(collection);
        
        // The exclusion is skipped when it equals the default value or when only one element
        // exists, so a single-element collection can return the excluded item; only the first
        // matching occurrence is removed.
        if(!Equals(excludedElement, default(T)) && list.Count > 1) { list.Remove(excludedElement); }

        // An empty collection yields the default value.
        if (list.Count <= 0) return  default(T);
        
        return list[UnityEngine.Random.Range(0, list.Count)];
    }
    
    // Whether SOMETHING in a given collection exists 
    public static bool Any<T> (this IEnumerable<T> collection, Predicate<T> predicate)
    {
        // A null collection counts as having no match; the scan stops at the first match.
        if (collection == null) return false;
        
        foreach (var value in collection)
        {
            if(predicate.Invoke(value)) return true;
        }

        return false;
    }
    
    // Return Item from collection
    public static T Find<T>(this IEnumerable<T> collection, Predicate<T> predicate)
    {
        // Returns the first match, or the default value when the collection is null or nothing
        // matches.
        if (collection == null) return default;
        
        foreach (var value in collection)
        {
            if(predicate.Invoke(value)) return value;
        }
        
        return default;
    }
    
    public static bool IsGamepadButton(this InputControl control, out GamepadButton button)
    {
        return IsGamepadButton(control.path, out button);
    }
    
    public static bool IsGamepadButton(this InputBinding binding, out GamepadButton button)
    {
        return IsGamepadButton(binding.effectivePath, out button);
    }

    /// <summary>
    /// Compares the last lowercase segment of the path with that of each GamepadButton control on
    /// the current gamepad and reports the first match. With no gamepad connected, or no match, it
    /// returns false and button stays 0.
    /// </summary>
    private static bool IsGamepadButton(this string path, out GamepadButton button)
    {
        button = 0;
        if (Gamepad.current == null) return false;
        
        foreach (var item in Gamepad.current.allControls)
        {
            foreach (GamepadButton gpButton in Enum.GetValues(typeof(GamepadButton)))
            {
                if (InputName(Gamepad.current[gpButton]) != InputName(path)) continue;
                button = gpButton;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows or hides the group and switches its input handling together, so a hidden group neither
    /// receives clicks nor blocks raycasts.
    /// </summary>
    public static void SetActive(this CanvasGroup canvasGroup, bool active)
    {
        canvasGroup.alpha = active ? 1 : 0;
        canvasGroup.interactable = active;
        canvasGroup.blocksRaycasts = active;
    }

    public static SceneName ToSceneName(this string sceneString)
    {
        // Parsing ignores case; unknown text falls back to Unspecified, and a numeric string also
        // parses as the enum value.
        if (!Enum.TryParse(sceneString, true, out SceneName sceneName)) return SceneName.Unspecified;
        return sceneName;
    }

    public static string InputName(this InputBinding binding)
    {
        return InputName(binding.effectivePath);
    }

    public static string InputName(this InputControl control)
    {
        return InputName(control.path);
    }

    private static string InputName(this string inputPath)
    {
        // Keeps the text after the last slash, lowercased, e.g. "<Gamepad>/buttonSouth" gives
        // "buttonsouth"; a path without a slash is lowercased whole.
        return inputPath.Substring(inputPath.LastIndexOf('/') + 1).ToLower();
    }

    public static bool IsItem(this EntityType entityType) => entityType == EntityType.Item;
    public static bool IsPlayer(this EntityType entityType) => entityType == EntityType.PawnPlayer;
    public static bool IsMinion(this EntityType entityType) => entityType == EntityType.PawnMinion;
    public static bool IsResource(this EntityType entityType) => entityType == EntityType.IngameResource;
    public static bool IsBuilding(this EntityType entityType) => entityType == EntityType.Building;
    public static bool IsBuildingShadow(this EntityType entityType) => entityType == EntityType.BuildingShadow;
    public static bool IsMonster(this EntityType entityType) => entityType == EntityType.PawnMonster;
    public static bool IsBoss(this EntityType entityType) => entityType == EntityType.PawnBoss;

    public static bool IsTimer(this WaveCardType waveCardType) => waveCardType == WaveCardType.Timer;
}
