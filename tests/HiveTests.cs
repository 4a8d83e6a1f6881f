/*
 * Checks the hive's rare-tick repair and its settings with xUnit against the stub game types.
 * xUnit builds a fresh class instance per test. The constructor therefore points the config folder
 * at a new temporary directory, builds the mod and prepares an unspawned, powered, colony-owned
 * hive at (10,10) with def radius 5, and Dispose deletes the directory. Repair tests place things
 * and adjust NanoHiveReforgedMod.Settings, then call Tick and compare hit points against the
 * starting 50. Settings tests save or draw the window, then read the file back through a second
 * mod instance.
 */
using System;
using System.IO;
using System.Linq;
using NanoHiveReforged;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

// NanoHiveReforgedMod.Settings is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HiveTests : IDisposable
{
    private readonly string config = Directory.CreateTempSubdirectory().FullName;
    private readonly ModContentPack content = new ModContentPack { RootDir = "NanoHiveReforged" };
    private readonly Faction colony = new Faction();
    private readonly Map map = new Map { Size = new IntVec3(30, 1, 30) };
    private readonly Building_NanoHiveReforged hive = new Building_NanoHiveReforged();

    public HiveTests()
    {
        GenFilePaths.ConfigFolderPath = config;
        // The instance is dropped. The tests below use NanoHiveReforgedMod.Settings without
        // setting it, and the config folder is still empty here.
        new NanoHiveReforgedMod(content);
        hive.AllComps.Add(new CompPowerTrader { PowerOn = true });
        Make(hive).Position = new IntVec3(10, 0, 10);
    }

    public void Dispose()
    {
        Directory.Delete(config, true);
    }

    private T Make<T>(T thing, ThingCategory category = ThingCategory.None) where T : Thing
    {
        // Every thing gets its own def with radius 5 and the default maximum of 100. Only the
        // hive's radius is meant to matter.
        thing.def = new ThingDef { category = category, specialDisplayRadius = 5f };
        thing.HitPoints = 50;
        thing.Faction = colony;
        return thing;
    }

    private T Spawn<T>(T thing, int x, int z, ThingCategory category = ThingCategory.None) where T : Thing
    {
        Make(thing, category).Position = new IntVec3(x, 0, z);
        thing.SpawnSetup(map, false);
        return thing;
    }

    private int[] Tick(params Thing[] things)
    {
        // Spawning here lets each test set up things and settings first. Each test calls Tick
        // once, since a second call would add the hive to its cell list again.
        hive.SpawnSetup(map, false);
        hive.TickRare();
        return things.Select(thing => thing.HitPoints).ToArray();
    }

    // Spawns the pawn in range; returns its weapon, apparel and inventory item.
    private Thing[] Gear(Pawn pawn)
    {
        // These items are never spawned. The pawn at (8,8) is about 2.83 cells from the hive,
        // inside radius 5.
        Thing[] gear = { Make(new ThingWithComps()), Make(new Apparel()), Make(new Thing(), ThingCategory.Item) };
        pawn.equipment.AllEquipmentListForReading.Add((ThingWithComps)gear[0]);
        pawn.apparel.WornApparel.Add((Apparel)gear[1]);
        pawn.inventory.innerContainer.Add(gear[2]);
        Spawn(pawn, 8, 8);
        return gear;
    }

    private (int, bool, bool, bool, float) Reloaded()
    {
        // A new instance has no cached settings, so GetSettings reads
        // Mod_NanoHiveReforged_NanoHiveReforgedMod.xml from the temporary folder.
        NanoHiveSettings s = new NanoHiveReforgedMod(content).GetSettings<NanoHiveSettings>();
        return (s.repairPerTickRare, s.allowRepairApparelEquipment, s.allowRepairInventoryItems, s.useRangeOverride, s.repairRangeOverride);
    }

    [Fact]
    public void TickRareRepairsOwnThingsInRangeAndNothingElse()
    {
        // The roofed cell holds both the item that must be repaired and the corpse that must not,
        // so the corpse is left alone for being a corpse.
        map.roofedCells.Add(new IntVec3(10, 0, 12));
        Pawn colonist = new Pawn();
        Thing[] repaired = Gear(colonist).Append(hive).Append(Spawn(new Building(), 11, 10))
            .Append(Spawn(new Thing(), 10, 12, ThingCategory.Item)).ToArray();
        Pawn prisoner = new Pawn { IsPrisoner = true };
        // The indexes used below follow this order: 0-2 prisoner's gear, 3 prisoner, 4 colonist, 5
        // building at (9,10), 6 building at (11,11), 7 open-sky item, 8 corpse, 9 building six
        // cells away.
        Thing[] untouched = Gear(prisoner).Append(prisoner).Append(colonist).Append(Spawn(new Building(), 9, 10))
            .Append(Spawn(new Building(), 11, 11)).Append(Spawn(new Thing(), 10, 8, ThingCategory.Item))
            .Append(Spawn(new Corpse(), 10, 12, ThingCategory.Item)).Append(Spawn(new Building(), 10, 16)).ToArray();
        untouched[5].Faction = new Faction();
        untouched[6].def.useHitPoints = false;

        Tick();

        // Default settings add 1 point, so 50 becomes 51.
        Assert.All(repaired, thing => Assert.Equal(51, thing.HitPoints));
        Assert.All(untouched, thing => Assert.Equal(50, thing.HitPoints));
    }

    [Fact]
    public void SettingsAmountIsAddedAndClampedAtTheMaximum()
    {
        NanoHiveReforgedMod.Settings.repairPerTickRare = 5;
        Building nearlyWhole = Spawn(new Building(), 11, 10);
        nearlyWhole.HitPoints = 98;

        // The hive goes from 50 to 55. 98 + 5 = 103 is cut to the maximum of 100.
        Assert.Equal(new[] { 55, 100 }, Tick(hive, nearlyWhole));
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void UnpoweredOrFactionlessHiveRepairsNothing(bool powered, bool hasFaction)
    {
        // Each row fails exactly one condition.
        hive.GetComp<CompPowerTrader>().PowerOn = powered;
        hive.Faction = hasFaction ? colony : null;

        Assert.Equal(new[] { 50 }, Tick(hive));
    }

    [Theory]
    [InlineData(true, false, 51, 50)]
    [InlineData(false, true, 50, 51)]
    public void EachGearToggleAppliesOnItsOwn(bool gear, bool inventory, int gearHitPoints, int inventoryHitPoints)
    {
        NanoHiveReforgedMod.Settings.allowRepairApparelEquipment = gear;
        NanoHiveReforgedMod.Settings.allowRepairInventoryItems = inventory;

        // The first two values are the weapon and the apparel, both governed by the gear toggle.
        // The third is the inventory item.
        Assert.Equal(new[] { gearHitPoints, gearHitPoints, inventoryHitPoints }, Tick(Gear(new Pawn())));
    }

    [Theory]
    [InlineData(false, 3f, 51, 50)]
    [InlineData(true, 3f, 50, 50)]
    [InlineData(true, 7f, 51, 51)]
    public void RangeOverrideReplacesTheDefRadiusOnlyWhenOn(bool useOverride, float radius, int atFour, int atSix)
    {
        NanoHiveReforgedMod.Settings.useRangeOverride = useOverride;
        NanoHiveReforgedMod.Settings.repairRangeOverride = radius;

        // The buildings are 4 and 6 cells north of the hive. With the override off, def radius 5
        // reaches only the first despite the stored 3. Radius 3 reaches neither, and 7 reaches
        // both.
        Assert.Equal(new[] { atFour, atSix }, Tick(Spawn(new Building(), 10, 14), Spawn(new Building(), 10, 16)));
    }

    [Fact]
    public void NullSettingsRepairOnePointWithAllGearInTheDefRadius()
    {
        NanoHiveReforgedMod.Settings = null;

        // Without a settings object the hive adds 1 point, repairs gear and inventory and uses def
        // radius 5. Only the building six cells away stays at 50.
        Assert.Equal(new[] { 51, 51, 51, 51, 50 },
            Tick(Gear(new Pawn()).Append(Spawn(new Building(), 10, 14)).Append(Spawn(new Building(), 10, 16)).ToArray()));
    }

    [Fact]
    public void SettingsAreWrittenAndLoadedBackWithValuesBelowOneAsOne()
    {
        NanoHiveSettings settings = NanoHiveReforgedMod.Settings;
        (settings.repairPerTickRare, settings.allowRepairInventoryItems, settings.useRangeOverride, settings.repairRangeOverride) = (4, false, true, 9.5f);
        settings.Write();
        Assert.Equal((4, true, false, true, 9.5f), Reloaded());

        string file = Directory.GetFiles(config).Single();
        // Values are stored as element text, so this sets the amount to 0 and the radius to 0.5.
        // Both load back as 1.
        File.WriteAllText(file, File.ReadAllText(file).Replace(">4<", ">0<").Replace(">9.5<", ">0.5<"));
        Assert.Equal((1, true, false, true, 1f), Reloaded());
    }

    [Fact]
    public void SettingsWindowReadsEachControlAndSavesEveryDraw()
    {
        NanoHiveReforgedMod mod = new NanoHiveReforgedMod(content);
        StringWriter output = new StringWriter();
        Console.SetOut(output);

        // One line per control: 3.7 for the amount, gear box kept, inventory box flipped off,
        // override left off. That is why the output names the ThingDef radius.
        Console.SetIn(new StringReader("3.7\n\ny\n\n20\n"));
        mod.DoSettingsWindowContents(new Rect());
        Assert.Contains("radius uses ThingDef", output.ToString());
        // The first three controls are kept, the override flips on, and the radius reads 20.
        Console.SetIn(new StringReader("\n\n\ny\n20\n"));
        mod.DoSettingsWindowContents(new Rect());

        Assert.Contains("Repair radius: 12.0", output.ToString());
        Assert.Equal("NanoHive Reforged", mod.SettingsCategory());
        // Reading the file back shows that drawing saved the values: 3.7 became 3, inventory stays
        // off, and the radius is 20.
        Assert.Equal((3, true, false, true, 20f), Reloaded());
    }
}
