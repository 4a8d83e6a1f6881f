// Plays the game's part, which is not on this machine, as the README tells.
using System.Globalization;
using System.Xml.Linq;
using NanoHiveReforged;
using RimWorld;
using UnityEngine;
using Verse;

// RootDir is the working directory, so the program must run from the mod's folder, where
// Defs/ThingDefs/NanoHiveReforged.xml is found. Settings go to the stub's relative Config folder
// as Mod_<folder name>_NanoHiveReforgedMod.xml.
ModContentPack content = new ModContentPack { RootDir = Directory.GetCurrentDirectory() };
NanoHiveReforgedMod mod = new NanoHiveReforgedMod(content);
Console.WriteLine(mod.SettingsCategory());
// Each control drawn here reads one console line. An empty line keeps the current value.
mod.DoSettingsWindowContents(new Rect());

XElement def = XElement.Load(Path.Combine(content.RootDir, "Defs/ThingDefs/NanoHiveReforged.xml")).Element("ThingDef");
// thingClass must give a full type name from the mod's assembly, and that type needs a
// parameterless constructor.
Building hive = (Building)Activator.CreateInstance(typeof(NanoHiveReforgedMod).Assembly.GetType(def.Element("thingClass").Value));
// Only the radius and maximum hit points come from the XML. Other def fields keep their defaults,
// such as useHitPoints being true.
hive.def = new ThingDef
{
    specialDisplayRadius = float.Parse(def.Element("specialDisplayRadius").Value, CultureInfo.InvariantCulture),
    BaseMaxHitPoints = int.Parse(def.Element("statBases").Element("MaxHitPoints").Value)
};
// The power comp is attached only when the def lists CompPowerTrader. The ?. skips comp entries
// that have no compClass.
if (def.Element("comps").Elements().Any(comp => comp.Element("compClass")?.Value == nameof(CompPowerTrader)))
{
    hive.AllComps.Add(new CompPowerTrader { PowerOn = true });
}

Faction colony = new Faction();
Map map = new Map { Size = new IntVec3(20, 1, 20) };
// This roofed cell, two cells north of the hive, holds both the roofed item and the roofed corpse.
map.roofedCells.Add(new IntVec3(10, 0, 12));
List<(string Name, Thing Thing)> shown = new();

// Every made thing starts at 50 hit points under the colony. Its place in shown sets the printed
// order.
T Make<T>(string name, ThingCategory category = ThingCategory.None) where T : Thing, new()
{
    T thing = new T { def = new ThingDef { category = category }, HitPoints = 50, Faction = colony };
    shown.Add((name, thing));
    return thing;
}

void Spawn(Thing thing, int x, int z)
{
    thing.Position = new IntVec3(x, 0, z);
    thing.SpawnSetup(map, false);
}

hive.Faction = colony;
hive.HitPoints = 150;
shown.Add(("hive", hive));
Spawn(hive, 10, 10);
Spawn(Make<Building>("own building"), 11, 10);
Building foreign = Make<Building>("other faction's building");
foreign.Faction = new Faction();
Spawn(foreign, 9, 10);
Spawn(Make<Thing>("item, roofed", ThingCategory.Item), 10, 12);
Spawn(Make<Thing>("item, open sky", ThingCategory.Item), 10, 8);
Spawn(Make<Corpse>("corpse, roofed", ThingCategory.Item), 10, 12);
Pawn colonist = Make<Pawn>("colonist");
Spawn(colonist, 8, 8);
// Gear is never spawned. It is reachable only through its pawn.
colonist.equipment.AllEquipmentListForReading.Add(Make<ThingWithComps>("  colonist's weapon"));
colonist.apparel.WornApparel.Add(Make<Apparel>("  colonist's apparel"));
colonist.inventory.innerContainer.Add(Make<Thing>("  colonist's inventory item", ThingCategory.Item));
Pawn prisoner = Make<Pawn>("prisoner");
prisoner.IsPrisoner = true;
Spawn(prisoner, 12, 8);
prisoner.apparel.WornApparel.Add(Make<Apparel>("  prisoner's apparel"));
// With radius 5 this gives z = 16, six cells away. Truncation keeps it outside: 5.5 also gives 16.
Spawn(Make<Building>("own building out of range"), 10, 10 + (int)hive.def.specialDisplayRadius + 1);

int[] before = shown.Select(entry => entry.Thing.HitPoints).ToArray();
// No tick runs unless tickerType is Rare, and then every "after" equals its "before".
for (int tick = 0; tick < 3 && def.Element("tickerType").Value == "Rare"; tick++)
{
    hive.TickRare();
}

Console.WriteLine("Hit points before and after three rare ticks:");
for (int i = 0; i < shown.Count; i++)
{
    // Things made here keep the default maximum of 100, while the hive's maximum comes from the
    // XML.
    Console.WriteLine($"{shown[i].Name,-30} {before[i],3} -> {shown[i].Thing.HitPoints,3} / {shown[i].Thing.MaxHitPoints}");
}
