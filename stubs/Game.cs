/*
 * A plain stand-in for the game's Verse, RimWorld and UnityEngine types, which are not on these
 * machines, with only the members that the mod, the example and the tests call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// Empty in this stub, while UnityEngine.Rect holds a position and a size.
    /// </summary>
    public struct Rect
    {
    }
}

namespace RimWorld
{
    public class Faction
    {
    }

    public class CompPowerTrader : Verse.ThingComp
    {
        public bool PowerOn;
    }

    public class Apparel : Verse.ThingWithComps
    {
    }
}

namespace Verse
{
    public enum ThingCategory
    {
        None,
        Item
    }

    public class ThingDef
    {
        public bool useHitPoints = true;
        public ThingCategory category;
        public float specialDisplayRadius;
        /// <summary>
        /// A plain field defaulting to 100 here. RimWorld's ThingDef derives it from the
        /// MaxHitPoints stat.
        /// </summary>
        public int BaseMaxHitPoints = 100;
    }

    public struct IntVec3
    {
        public int x;
        public int y;
        public int z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool InBounds(Map map)
        {
            return x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;
        }

        public bool Roofed(Map map)
        {
            return map.roofedCells.Contains(this);
        }
    }

    public static class GenRadial
    {
        public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 center, float radius, bool useCenter)
        {
            int reach = (int)radius;
            for (int x = -reach; x <= reach; x++)
            {
                for (int z = -reach; z <= reach; z++)
                {
                    if (x * x + z * z <= radius * radius && (useCenter || x != 0 || z != 0))
                    {
                        yield return new IntVec3(center.x + x, center.y, center.z + z);
                    }
                }
            }
        }
    }

    public class ThingGrid
    {
        private readonly Dictionary<IntVec3, List<Thing>> cells = new Dictionary<IntVec3, List<Thing>>();

        public List<Thing> ThingsListAt(IntVec3 cell)
        {
            if (!cells.TryGetValue(cell, out List<Thing> things))
            {
                cells[cell] = things = new List<Thing>();
            }
            return things;
        }
    }

    public class Map
    {
        public IntVec3 Size;
        public readonly ThingGrid thingGrid = new ThingGrid();
        public readonly HashSet<IntVec3> roofedCells = new HashSet<IntVec3>();
    }

    public class Thing
    {
        public ThingDef def;
        public IntVec3 Position;
        public Faction Faction;
        public int HitPoints;
        public bool Destroyed;

        public Map Map { get; private set; }

        public int MaxHitPoints
        {
            // The def value is read directly here. RimWorld computes MaxHitPoints from the thing's
            // own stat value.
            get { return def.BaseMaxHitPoints; }
        }

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            // Only the map and the grid cell are recorded here. RimWorld's SpawnSetup also
            // registers the thing with the map's other managers.
            Map = map;
            map.thingGrid.ThingsListAt(Position).Add(this);
        }

        public virtual void TickRare()
        {
        }
    }

    public class ThingComp
    {
    }

    public class ThingWithComps : Thing
    {
        public readonly List<ThingComp> AllComps = new List<ThingComp>();

        public T GetComp<T>() where T : ThingComp
        {
            return AllComps.OfType<T>().FirstOrDefault();
        }
    }

    public class Building : ThingWithComps
    {
    }

    public class Corpse : ThingWithComps
    {
    }

    public class Pawn : ThingWithComps
    {
        public bool IsPrisoner;
        public Pawn_EquipmentTracker equipment = new Pawn_EquipmentTracker();
        public Pawn_ApparelTracker apparel = new Pawn_ApparelTracker();
        public Pawn_InventoryTracker inventory = new Pawn_InventoryTracker();
    }

    public class Pawn_EquipmentTracker
    {
        public readonly List<ThingWithComps> AllEquipmentListForReading = new List<ThingWithComps>();
    }

    public class Pawn_ApparelTracker
    {
        public readonly List<Apparel> WornApparel = new List<Apparel>();
    }

    public class Pawn_InventoryTracker
    {
        public readonly List<Thing> innerContainer = new List<Thing>();
    }

    public static class GenFilePaths
    {
        public static string ConfigFolderPath = "Config";
    }

    public class ModContentPack
    {
        public string RootDir;
    }

    public static class Scribe_Values
    {
        internal static XElement node;
        internal static bool saving;

        public static void Look<T>(ref T value, string label, T defaultValue)
        {
            if (saving)
            {
                node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
                return;
            }
            XElement element = node.Element(label);
            value = element == null ? defaultValue : (T)Convert.ChangeType(element.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public abstract class ModSettings
    {
        internal string filePath;

        public abstract void ExposeData();

        public void Write()
        {
            Scribe_Values.node = new XElement("SettingsBlock");
            Scribe_Values.saving = true;
            ExposeData();
            Scribe_Values.saving = false;
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            Scribe_Values.node.Save(filePath);
        }
    }

    public abstract class Mod
    {
        private readonly ModContentPack content;
        private ModSettings settings;

        protected Mod(ModContentPack content)
        {
            this.content = content;
        }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (settings == null)
            {
                string name = "Mod_" + Path.GetFileName(content.RootDir) + "_" + GetType().Name + ".xml";
                settings = new T { filePath = Path.Combine(GenFilePaths.ConfigFolderPath, name) };
                if (File.Exists(settings.filePath))
                {
                    Scribe_Values.node = XElement.Load(settings.filePath);
                    settings.ExposeData();
                }
            }
            return (T)settings;
        }

        public abstract string SettingsCategory();

        public abstract void DoSettingsWindowContents(Rect inRect);
    }

    public class Listing_Standard
    {
        public void Begin(Rect rect)
        {
        }

        public void End()
        {
        }

        public void Label(string label)
        {
            Console.WriteLine(label);
        }

        public void GapLine()
        {
            Console.WriteLine("----");
        }

        /// <summary>
        /// Reads a typed number from the console instead of drawing a slider. The number is clamped
        /// to min..max, and an unparsable or empty line keeps the value.
        /// </summary>
        public float Slider(float value, float min, float max)
        {
            Console.WriteLine("[slider " + min + "-" + max + "] " + value);
            if (float.TryParse(Console.In.ReadLine(), NumberStyles.Float, CultureInfo.InvariantCulture, out float typed))
            {
                value = Math.Min(Math.Max(typed, min), max);
            }
            return value;
        }

        /// <summary>
        /// Toggles only when the console line is exactly "y", where the game toggles on a click.
        /// </summary>
        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            Console.WriteLine((checkOn ? "[x] " : "[ ] ") + label);
            if (Console.In.ReadLine() == "y")
            {
                checkOn = !checkOn;
            }
        }
    }
}
