/*
 * A powered building that, every rare tick, adds hit points to damaged things in a radius around
 * it, up to their maximum. It gathers the targets first: itself, buildings of its own faction,
 * items on roofed cells, and the weapons, apparel and inventory of same-faction non-prisoner
 * pawns. It then repairs all of them in a second pass. A mod-settings class supplies the repair
 * amount, the radius override and the gear toggles, and is saved through Scribe. A Mod subclass
 * exposes it as a static instance and draws its settings window. Wherever that static is null, the
 * building falls back to 1 point per tick, all gear enabled and the def's radius.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;
using UnityEngine;

namespace NanoHiveReforged
{
    public class Building_NanoHiveReforged : Building
    {
        /// <summary>
        /// Cached in SpawnSetup; null when the def has no power comp, in which case the power check
        /// in TickRare never blocks repair.
        /// </summary>
        private CompPowerTrader compPowerTrader;

        /// <summary>
        /// Uses the settings override when it is enabled; otherwise it uses the def's
        /// specialDisplayRadius.
        /// </summary>
        private float EffectiveRange
        {
            get
            {
                if (NanoHiveReforgedMod.Settings != null && NanoHiveReforgedMod.Settings.useRangeOverride)
                {
                    return NanoHiveReforgedMod.Settings.repairRangeOverride;
                }

                return def.specialDisplayRadius;
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            compPowerTrader = GetComp<CompPowerTrader>();
        }

        public override void TickRare()
        {
            base.TickRare();

            // Also stops when the hive has no faction, since every ownership test below compares
            // against it.
            if ((compPowerTrader != null && !compPowerTrader.PowerOn) || Faction == null || Map == null)
                return;

            // A HashSet, so a thing reached twice is still repaired only once per tick.
            HashSet<Thing> candidates = new HashSet<Thing>();
            List<Pawn> pawnsInRange = new List<Pawn>();

            candidates.Add(this);

            // useCenter is false, so the hive's own cell is not scanned; the hive is added
            // directly above.
            foreach (IntVec3 cell in GenRadial.RadialCellsAround(Position, EffectiveRange, false))
            {
                if (!cell.InBounds(Map))
                    continue;

                List<Thing> thingsHere = Map.thingGrid.ThingsListAt(cell);
                for (int i = 0; i < thingsHere.Count; i++)
                {
                    Thing thing = thingsHere[i];

                    // Pawns are never repaired themselves; same-faction non-prisoners only
                    // contribute their gear further down.
                    if (thing is Pawn pawn)
                    {
                        if (pawn.Faction == Faction && !pawn.IsPrisoner)
                        {
                            pawnsInRange.Add(pawn);
                        }
                        continue;
                    }

                    // Corpses and things with no hit points are dropped before the category
                    // checks.
                    if (thing is Corpse || thing.def == null || !thing.def.useHitPoints)
                        continue;

                    if (thing is Building)
                    {
                        if (thing.Faction == Faction)
                        {
                            candidates.Add(thing);
                        }
                        continue;
                    }

                    // Loose items count only when their cell is roofed; other non-building
                    // categories are ignored.
                    if (thing.def.category == ThingCategory.Item && thing.Position.Roofed(Map))
                    {
                        candidates.Add(thing);
                    }
                }
            }

            // True when settings are missing or either gear toggle is on; GetPawnThingsToRepair
            // applies each toggle separately.
            if ((NanoHiveReforgedMod.Settings == null || NanoHiveReforgedMod.Settings.allowRepairApparelEquipment)
                || (NanoHiveReforgedMod.Settings != null && NanoHiveReforgedMod.Settings.allowRepairInventoryItems))
            {
                for (int i = 0; i < pawnsInRange.Count; i++)
                {
                    foreach (Thing pawnThing in GetPawnThingsToRepair(pawnsInRange[i]))
                    {
                        candidates.Add(pawnThing);
                    }
                }
            }

            // The minimum of 1 is enforced when settings load and by the slider.
            int repairPerTickRare = NanoHiveReforgedMod.Settings != null ? NanoHiveReforgedMod.Settings.repairPerTickRare : 1;

            foreach (Thing candidate in candidates)
            {
                if (candidate == null || candidate.Destroyed || !candidate.def.useHitPoints)
                    continue;

                if (candidate.HitPoints < candidate.MaxHitPoints)
                {
                    candidate.HitPoints += repairPerTickRare;
                    // Clamps overshoot. Example: 98 of 100 hit points with a repair of 5 gives
                    // 103, which is clamped to 100.
                    if (candidate.HitPoints > candidate.MaxHitPoints)
                    {
                        candidate.HitPoints = candidate.MaxHitPoints;
                    }
                }
            }
        }

        /// <summary>
        /// A lazy iterator that yields equipment and worn apparel when the gear toggle is on, and
        /// inventory items when the inventory toggle is on. Only things that use hit points are
        /// yielded.
        /// </summary>
        private static IEnumerable<Thing> GetPawnThingsToRepair(Pawn pawn)
        {
            bool repairGear = NanoHiveReforgedMod.Settings == null || NanoHiveReforgedMod.Settings.allowRepairApparelEquipment;
            bool repairInventory = NanoHiveReforgedMod.Settings == null || NanoHiveReforgedMod.Settings.allowRepairInventoryItems;

            if (repairGear && pawn.equipment != null)
            {
                foreach (ThingWithComps thing in pawn.equipment.AllEquipmentListForReading)
                {
                    if (thing.def != null && thing.def.useHitPoints)
                    {
                        yield return thing;
                    }
                }
            }

            if (repairGear && pawn.apparel != null)
            {
                foreach (Apparel thing in pawn.apparel.WornApparel)
                {
                    if (thing.def != null && thing.def.useHitPoints)
                    {
                        yield return thing;
                    }
                }
            }

            if (repairInventory && pawn.inventory != null)
            {
                foreach (Thing thing in pawn.inventory.innerContainer)
                {
                    if (thing.def != null && thing.def.category == ThingCategory.Item && thing.def.useHitPoints)
                    {
                        yield return thing;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fields are public so the settings window can bind checkboxes to them by ref.
    /// </summary>
    public class NanoHiveSettings : ModSettings
    {
        public int repairPerTickRare = 1;
        public bool allowRepairApparelEquipment = true;
        public bool allowRepairInventoryItems = true;
        public bool useRangeOverride = false;
        public float repairRangeOverride = 12f;

        public override void ExposeData()
        {
            Scribe_Values.Look(ref repairPerTickRare, "repairPerTickRare", 1);
            Scribe_Values.Look(ref allowRepairApparelEquipment, "allowRepairApparelEquipment", true);
            Scribe_Values.Look(ref allowRepairInventoryItems, "allowRepairInventoryItems", true);
            Scribe_Values.Look(ref useRangeOverride, "useRangeOverride", false);
            Scribe_Values.Look(ref repairRangeOverride, "repairRangeOverride", 12f);

            // Runs after both saving and loading, so a stored value below 1 (for example 0)
            // becomes 1.
            repairPerTickRare = repairPerTickRare < 1 ? 1 : repairPerTickRare;
            if (repairRangeOverride < 1f)
            {
                repairRangeOverride = 1f;
            }
        }
    }

    public class NanoHiveReforgedMod : Mod
    {
        /// <summary>
        /// Assigned in the constructor; the building code treats null as "use defaults".
        /// </summary>
        public static NanoHiveSettings Settings;

        public NanoHiveReforgedMod(ModContentPack content)
            : base(content)
        {
            Settings = GetSettings<NanoHiveSettings>();
        }

        public override string SettingsCategory()
        {
            return "NanoHive Reforged";
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);
            listing.Label("Repair points per tick (TickRare): " + Settings.repairPerTickRare);
            // Slider returns a float in the range 1–10, and the int cast truncates it, so 3.7
            // becomes 3.
            Settings.repairPerTickRare = (int)listing.Slider(Settings.repairPerTickRare, 1f, 10f);

            listing.GapLine();
            listing.CheckboxLabeled("Repair colonist apparel + equipment", ref Settings.allowRepairApparelEquipment);
            listing.CheckboxLabeled("Repair colonist inventory items", ref Settings.allowRepairInventoryItems);

            listing.GapLine();
            listing.CheckboxLabeled("Override repair radius", ref Settings.useRangeOverride);
            if (Settings.useRangeOverride)
            {
                listing.Label("Repair radius: " + Settings.repairRangeOverride.ToString("F1"));
                // Only shown while the override is on; when it is off, the stored value is kept
                // but unused.
                Settings.repairRangeOverride = listing.Slider(Settings.repairRangeOverride, 1f, 30f);
            }
            else
            {
                listing.Label("Repair radius uses ThingDef specialDisplayRadius.");
            }

            listing.End();
            // Persists the settings on every draw of the window, so changes are saved without a
            // separate confirm step.
            Settings.Write();
        }
    }
}
